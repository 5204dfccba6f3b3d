/*
 * Turns a file id into a Box file URI, accepting only non-empty ids of at most MaxFileIdLength
 * ASCII digits and giving a reason string when it refuses.
 */
using System;
using System.Net.Http;

namespace Elsa.Services.BoxIntegrationService
{
    internal static class BoxFileUrlBuilder
    {
        private const string BoxFileUrlPrefix = "https://app.box.com/file/";
        
        private const int MaxFileIdLength = 20;
        
        public static bool TryBuildFileUri(string fileId, out Uri uri, out string reason)
        {
            uri = null;
            reason = string.Empty;

            if (string.IsNullOrEmpty(fileId))
            {
                reason = asu.cfx.dQ();
                return false;
            }
            if (fileId.Length > MaxFileIdLength)
            {
                reason = asu.cfx.dq();
                return false;
            }
            // Allowing only the characters '0' to '9' means the id cannot bring path, query or
            // fragment characters into the URI, and other Unicode digits are refused.
            foreach (char digit in fileId)
            {
                if (digit < '0' || digit > '9')
                {
                    reason = asu.cfx.dR();
                    return false;
                }
            }

            uri = new Uri(asu.cfx.dr() + fileId);
            return true;
        }
    }
}
