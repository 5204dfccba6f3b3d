/*
 * Resolves an identifier for the current user. A non-blank subject id from the optional token
 * provider comes first. Otherwise a GUID stored under the current user's registry key is used, and
 * it is created on first use. Any failure gives "UnknownUser" and records the error as a tag on
 * the current Activity.
 */
using Elsa.Authentication.Cognito;
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace Elsa.UserId
{
    public class UserId
    {
        private readonly string id;

        public UserId(string id)
        {
            this.id = id;
        }

        private string Id => this.id;

        public override string ToString()
        {
            return this.Id;
        }

        public static UserId GetUnknown()
        {
            return new UserId("UnknownUser");
        }
    }

    public class UserIdRepositoryService
    {
        private static readonly string UserIdValueName = "ElsaUserId";

        private readonly string rootKey;
        private readonly ITokenProvider? tokenProvider;

        public UserIdRepositoryService(string companyName, string addinName, ITokenProvider? tokenProvider = null)
        {
            // For companyName "X" and addinName "Y" this gives "Software\X\Y", relative to
            // HKEY_CURRENT_USER.
            this.rootKey = @"Software\" + companyName + @"\" + addinName;
            this.tokenProvider = tokenProvider;
        }

        public UserId GetOrCreateUserId()
        {
            try
            {
                // When signed in, the subject id wins and the registry is neither read nor
                // written.
                string? cognitoSub = this.TryGetCognitoSub();
                if (!string.IsNullOrEmpty(cognitoSub))
                {
                    return new UserId(cognitoSub!);
                }

                // The key is opened writable so that a missing value can be written through the
                // same handle.
                using (RegistryKey? registryKey = Registry.CurrentUser.OpenSubKey(this.rootKey, true))
                {
                    if (registryKey != null)
                    {
                        // Only null counts as missing, so an existing empty value is returned as
                        // is.
                        string? userId = registryKey.GetValue(UserIdValueName)?.ToString();
                        if (userId != null)
                        {
                            return new UserId(userId!);
                        }

                        Guid guid = Guid.NewGuid();
                        // SetValue stores a Guid as its string form, so the next read returns the
                        // same text that ToString gives here.
                        registryKey.SetValue(UserIdValueName, guid);
                        return new UserId(guid.ToString());
                    }
                    else
                    {
                        Guid guid = Guid.NewGuid();
                        // If CreateSubKey returns null, the GUID is returned without being saved,
                        // and the next call generates a different one.
                        Registry.CurrentUser.CreateSubKey(this.rootKey)?.SetValue(UserIdValueName, guid);
                        return new UserId(guid.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Activity.Current?.SetTag("userid.error", ex.Message + "\n" + ex.StackTrace);
            }

            return UserId.GetUnknown();
        }

        /// <summary>
        /// Whitespace-only ids and any exception from the provider both come back as null, which
        /// sends the caller to the registry path.
        /// </summary>
        private string? TryGetCognitoSub()
        {
            try
            {
                if (this.tokenProvider == null)
                {
                    return null;
                }

                var tokenInfo = this.tokenProvider.GetAuthTokenInfo();
                if (tokenInfo == null)
                {
                    return null;
                }

                var sub = tokenInfo.SubjectId;
                return string.IsNullOrWhiteSpace(sub) ? null : sub;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
