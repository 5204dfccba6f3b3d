/*
 * Converts a feature list between JSON and a Feature array. When reading it accepts names or
 * numbers, and when writing it produces names only.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elsa.Models
{
    public class FeatureArrayConverter : JsonConverter<Feature[]>
    {
        public override Feature[]? ReadJson(JsonReader reader, Type objectType, Feature[]? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null gives a null array, not an empty one.
            if (reader.TokenType == JsonToken.Null) return null;

            var features = new List<Feature>();

            // Any other token, such as a single string or an object, is rejected with an
            // exception.
            if (reader.TokenType != JsonToken.StartArray)
            {
                throw new JsonSerializationException($"Unexpected token {reader.TokenType} when parsing feature array.");
            }

            // Reads entries up to the closing bracket and skips any that cannot be mapped instead
            // of failing, so unknown entries only shrink the result.
            while (reader.Read() && reader.TokenType != JsonToken.EndArray)
            {
                if (reader.TokenType == JsonToken.String)
                {
                    string? featureString = reader.Value?.ToString();
                    // Name matching ignores case.
                    if (featureString != null && Enum.TryParse(featureString, true, out Feature feature))
                    {
                        features.Add(feature);
                    }
                }
                else if (reader.TokenType == JsonToken.Integer)
                {
                    int featureNumber = Convert.ToInt32(reader.Value);
                    // Integers outside the defined Feature values are dropped.
                    if (Enum.IsDefined(typeof(Feature), featureNumber))
                    {
                        features.Add((Feature)featureNumber);
                    }
                }
            }

            return features.ToArray();
        }

        public override void WriteJson(JsonWriter writer, Feature[]? value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartArray();

            foreach (Feature feature in value)
            {
                // Always writes names, so a feature that was read from a number comes back as its
                // name.
                writer.WriteValue(feature.ToString());
            }

            writer.WriteEndArray();
        }
    }
}
