/*
 * Models one search hit: RgoSearchResult names a file and optionally its first matching lines and
 * a timestamp, while RgoSearchErrorItem reports a path that failed.
 */
using Newtonsoft.Json;

namespace Elsa.Services
{
    public class RgoSearchMatchResult
    {
        /// <summary>
        /// Used only by this class's own ToString; when the object is serialized inside an
        /// RgoSearchResult, the outer call's settings apply instead.
        /// </summary>
        private static readonly JsonSerializerSettings
            JsonSettings = Lib.SharedJsonSerializerSettings.Indented;

        public RgoSearchMatchResult(string[] lines)
        {
            Lines = lines;
        }

        public string[] Lines { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, JsonSettings);
        }
    }

    public class RgoSearchResult
    {
        private static readonly JsonSerializerSettings JsonSettings = Lib.SharedJsonSerializerSettings.CamelCasePropertyNamesIndented;

        public RgoSearchResult(
            string filePath,
            RgoSearchMatchResult? firstMatch = null,
            long? modifiedAt = null)
        {
            FilePath = filePath;
            FirstMatch = firstMatch;
            ModifiedAt = modifiedAt;
        }

        public string FilePath { get; set; }

        public RgoSearchMatchResult? FirstMatch { get; set; }

        public long? ModifiedAt { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, JsonSettings);
        }
    }

    public class RgoSearchErrorItem
    {
        public string Path { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Returns plain text, not JSON; with no constructor either property can be null, and
        /// string concatenation then renders it as empty.
        /// </summary>
        public override string ToString()
        {
            return Path + ": " + Message;
        }
    }
}
