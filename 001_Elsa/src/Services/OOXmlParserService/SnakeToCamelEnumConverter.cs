using System.Text;
using Newtonsoft.Json;

namespace Elsa.Services.OOXmlParserService;

/// <summary>
/// Reads and writes enum values as the snake_case strings of the parser's JSON: "tb_rl_v" is
/// TbRlV. Reading ignores underscores and case, so "paragraph_level_1" and "paragraph_level1"
/// both give ParagraphLevel1; a number is read as the enum's value. Writing gives snake_case.
/// </summary>
public class SnakeToCamelEnumConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;

        switch (reader.TokenType)
        {
            case JsonToken.Null when enumType != objectType:
                return null;
            case JsonToken.Integer:
                return Enum.ToObject(enumType, Convert.ToInt64(reader.Value));
            case JsonToken.String:
                var key = ((string)reader.Value!).Replace("_", string.Empty);
                foreach (var name in Enum.GetNames(enumType))
                {
                    if (string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return Enum.Parse(enumType, name);
                    }
                }

                throw new JsonSerializationException($"'{reader.Value}' is not a value of {enumType.Name}.");
            default:
                throw new JsonSerializationException($"Unexpected token {reader.TokenType} for {enumType.Name}.");
        }
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteValue(ToSnakeCase(value.ToString()));
    }

    /// <summary>
    /// "TbRlV" gives "tb_rl_v": an underscore goes before each upper-case letter but the first.
    /// </summary>
    private static string ToSnakeCase(string name)
    {
        var builder = new StringBuilder(name.Length + 4);
        for (var i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]))
            {
                builder.Append('_');
            }

            builder.Append(char.ToLowerInvariant(name[i]));
        }

        return builder.ToString();
    }
}
