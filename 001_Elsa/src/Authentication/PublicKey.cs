/*
 * Holds four key fields as read-only strings and renders them as indented JSON using shared
 * Newtonsoft.Json settings.
 */
using System.Diagnostics.CodeAnalysis;
using Elsa.Lib;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Elsa.Authentication;

[PublicAPI]
public class PublicKey
{
    private static readonly JsonSerializerSettings jsonOption = SharedJsonSerializerSettings.Indented;
#pragma warning disable CS8618, CS9264
    public PublicKey(string kty, string kid, string crv, string x)
#pragma warning restore CS8618, CS9264
    {
        Kty = kty;
        Kid = kid;
        Crv = crv;
        X = x;
    }

    public string Kty { get; }
    public string Kid { get; }
    public string Crv { get; }
    public string X { get; }

    /// <summary>
    /// Serializes the public properties with the shared indented settings, so the text is meant for
    /// display.
    /// </summary>
    public override string ToString()
    {
        return JsonConvert.SerializeObject(this, jsonOption);
    }
}
