/*
 * Frames the search exchange: SearchRequest is the outgoing message with an id, pattern, paths and
 * options, SearchResponse is built from a JSON reply, and RgoSearchResultResponse bundles results
 * and errors. Outgoing types become JSON through ToString; incoming text becomes an object only
 * through Parse, and its Status string decides which of the three flags is true.
 */
using System;
using Newtonsoft.Json;

namespace Elsa.Services
{
    public class SearchResponse
    {
        public string Status { get; set; }

        public RgoSearchResult[]? Results { get; set; }

        public RgoSearchErrorItem[]? Errors { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Each flag is a string equality test against a status constant, so a status that matches
        /// none of them, or is null, leaves all three false.
        /// </summary>
        public bool IsSuccess => Status == RgoStatusCodes.Success;
        public bool IsCancelled => Status == RgoStatusCodes.Cancelled;
        public bool IsError => Status == RgoStatusCodes.Error;

        private static readonly JsonSerializerSettings JsonSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;

        public static SearchResponse? Parse(string resultString)
        {
            // Malformed JSON or a null string throws and is caught, so callers get null instead of
            // an exception; the JSON literal null also yields null, and absent Results or Errors
            // stay null.
            try
            {
                return JsonConvert.DeserializeObject<SearchResponse>(resultString, JsonSettings);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class SearchRequest
    {
        private static readonly JsonSerializerSettings JsonSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;

        public string SearchId { get; set; }

        public string Pattern { get; set; }

        public string[] Paths { get; set; }

        public RgoSearchOptions Options { get; set; }

        public SearchRequest(
            string searchId,
            string pattern,
            string[] paths,
            RgoSearchOptions options)
        {
            SearchId = searchId;
            Pattern = pattern;
            Paths = paths;
            Options = options;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, JsonSettings);
        }
    }

    public class RgoSearchResultResponse
    {
        private static readonly JsonSerializerSettings JsonSettings =
            Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;

        public RgoSearchResult[]? Results { get; set; }

        public RgoSearchErrorItem[]? Errors { get; set; }

        public RgoSearchResultResponse(RgoSearchResult[]? results = null, RgoSearchErrorItem[]? errors = null)
        {
            Results = results;
            Errors = errors;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, JsonSettings);
        }
    }
}
