/*
 * Holds the inputs of a search as plain data: RgoSearchOptions carries the filters, and
 * RgoSearchArgs pairs a pattern and a list of paths with one options object. Both ToString
 * overrides return indented JSON built with the shared camel-case settings, so logging the args
 * prints the nested options as a JSON object rather than a type name.
 */
using System;
using Newtonsoft.Json;

namespace Elsa.Services
{
    public class RgoSearchOptions
    {
        private static readonly JsonSerializerSettings JsonSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;

        public RgoSearchOptions(bool caseSensitive, int maxDepth, string[] extensions, long? modifiedAfter = null, string[]? excludeKeywords = null, string[]? excludeFolders = null, bool skipHidden = true)
        {
            CaseSensitive = caseSensitive;
            MaxDepth = maxDepth;
            Extensions = extensions;
            ModifiedAfter = modifiedAfter;
            // Missing exclusion lists become empty arrays so readers can loop over them without
            // null checks; Extensions gets no such default and is stored as passed.
            ExcludeKeywords = excludeKeywords ?? Array.Empty<string>();
            ExcludeFolders = excludeFolders ?? Array.Empty<string>();
            SkipHidden = skipHidden;
        }

        public bool CaseSensitive { get; set; }

        public int MaxDepth { get; set; }

        public string[] Extensions { get; set; }

        public long? ModifiedAfter { get; set; }

        public string[] ExcludeKeywords { get; set; }

        public string[] ExcludeFolders { get; set; }

        public bool SkipHidden { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, JsonSettings);
        }
    }

    public class RgoSearchArgs
    {
        private static readonly JsonSerializerSettings JsonSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;

        public RgoSearchArgs(string pattern, string[] paths, RgoSearchOptions options)
        {
            Pattern = pattern;
            Paths = paths;
            Options = options;
        }

        public string Pattern { get; set; }

        public string[] Paths { get; set; }

        public RgoSearchOptions Options { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, JsonSettings);
        }
    }
}
