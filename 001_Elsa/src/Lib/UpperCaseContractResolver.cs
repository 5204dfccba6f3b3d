#nullable enable

using Newtonsoft.Json.Serialization;

namespace Elsa.Lib;

/// <summary>
/// Names JSON properties with an upper-case first letter ("type" becomes "Type"), the
/// counterpart of the camel-case resolvers in SharedJsonSerializerSettings.
/// </summary>
public class UpperCaseContractResolver : DefaultContractResolver
{
    protected override string ResolvePropertyName(string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName) || char.IsUpper(propertyName[0]))
        {
            return propertyName;
        }

        return char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1);
    }
}
