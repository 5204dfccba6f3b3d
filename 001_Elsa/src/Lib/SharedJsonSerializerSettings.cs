/*
 * Shared Json.NET settings that combine naming styles with indented or compact output and null
 * omission; each resolver is built once and reused by every settings object that names it.
 */
#nullable enable

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Elsa.Lib;

public static class SharedJsonSerializerSettings
{
    private static readonly UpperCaseContractResolver _upperCaseContractResolver = new();
    /// <summary>
    /// Renames properties only, whereas the CamelCasePropertyNames resolver below also camel-cases
    /// dictionary keys.
    /// </summary>
    private static readonly DefaultContractResolver _camelCaseContractResolver = new() { NamingStrategy = new CamelCaseNamingStrategy() };
    private static readonly CamelCasePropertyNamesContractResolver _camelCasePropertyNamesContractResolver = new();
    private static readonly DefaultContractResolver _snakeCaseContractResolver = new() { NamingStrategy = new SnakeCaseNamingStrategy() };

    /// <summary>
    /// Both upper-case settings share one resolver and differ only in indentation.
    /// </summary>
    public static readonly JsonSerializerSettings UpperCaseIndented = new() { ContractResolver = _upperCaseContractResolver, Formatting = Formatting.Indented };
    public static readonly JsonSerializerSettings UpperCase = new() { ContractResolver = _upperCaseContractResolver };

    public static readonly JsonSerializerSettings CamelCaseIndented = new() { ContractResolver = _camelCaseContractResolver, Formatting = Formatting.Indented };
    public static readonly JsonSerializerSettings CamelCase = new() { ContractResolver = _camelCaseContractResolver };

    public static readonly JsonSerializerSettings CamelCasePropertyNamesIndented = new() { ContractResolver = _camelCasePropertyNamesContractResolver, Formatting = Formatting.Indented };
    public static readonly JsonSerializerSettings CamelCasePropertyNames = new() { ContractResolver = _camelCasePropertyNamesContractResolver };
    /// <summary>
    /// Compact camel-case output that drops null-valued members entirely rather than writing null.
    /// </summary>
    public static readonly JsonSerializerSettings CamelCasePropertyNamesIgnoreNull = new()
    {
        ContractResolver = _camelCasePropertyNamesContractResolver,
        Formatting = Formatting.None,
        NullValueHandling = NullValueHandling.Ignore
    };

    public static readonly JsonSerializerSettings SnakeCaseIndented = new() { ContractResolver = _snakeCaseContractResolver, Formatting = Formatting.Indented };

    /// <summary>
    /// No contract resolver is set here or in IgnoreNull, so member names keep their default form.
    /// </summary>
    public static readonly JsonSerializerSettings Indented = new() { Formatting = Formatting.Indented };

    public static readonly JsonSerializerSettings IgnoreNull = new() { NullValueHandling = NullValueHandling.Ignore };
}
