using System;

namespace Elsa.Services.BoxIntegrationService;

/// <summary>
/// Checks a Box file id from a page and builds the URL of the file on Box's web site, as
/// BoxFileUrlBuilder does.
/// </summary>
public static class BoxWebUrlResolution
{
    /// <summary>
    /// False, with the reason in error, for an empty id, one longer than 20 characters or one with
    /// anything but ASCII digits.
    /// </summary>
    public static bool TryValidate(string? boxFileId, out Uri? url, out string? error)
    {
        var ok = BoxFileUrlBuilder.TryBuildFileUri(boxFileId ?? string.Empty, out var uri, out var reason);
        url = uri;
        error = ok ? null : reason;
        return ok;
    }
}
