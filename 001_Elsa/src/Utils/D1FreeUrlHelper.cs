namespace Elsa.Utils;

/// <summary>
/// Builds the link that opens a statute article on d1-free.net.
/// </summary>
public static class D1FreeUrlHelper
{
    /// <summary>
    /// Base of the article link: the d1-free.net site.
    /// </summary>
    private const string BaseUrl = "https://d1-free.net/";

    /// <summary>
    /// Builds the link to the article ichiKey of the statute houCd, carrying the user's e-mail
    /// (empty when unknown). Throws D1FreeUrlException when the statute or the article is blank.
    /// </summary>
    public static string? CreateUrl(string houCd, string ichiKey, string email)
    {
        if (string.IsNullOrWhiteSpace(houCd))
        {
            throw new D1FreeUrlException("The statute code is empty.");
        }

        if (string.IsNullOrWhiteSpace(ichiKey))
        {
            throw new D1FreeUrlException("The article key is empty.");
        }

        return BaseUrl
               + "?houCd=" + Uri.EscapeDataString(houCd)
               + "&ichiKey=" + Uri.EscapeDataString(ichiKey)
               + "&email=" + Uri.EscapeDataString(email ?? string.Empty);
    }

    /// <summary>
    /// Thrown when no link can be built from the given values.
    /// </summary>
    public class D1FreeUrlException(string message) : Exception(message);
}
