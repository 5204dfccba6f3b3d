/*
 * Holds the claims read from a verified license key and decides from them whether the key is still
 * in date. Parse passes the key string and the JSON of the bundled public key set to
 * LicenseKeyCliChecker, which returns the claim object. IsValid then compares the current UTC time
 * with Expiration, which is derived from the Exp seconds. ToString writes the claims back as
 * indented JSON, using org_id and max_version as property names and FeatureArrayConverter for
 * Features.
 */
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Sentry;
using System;
using System.Security.Cryptography;

namespace Elsa.Authentication.LicenseKey
{
    public class LicenseKeyClaimInfo : ILicenseKeyClaimInfo
    {
        public LicenseKeyClaimInfo(string iss, string aud, string sub, string orgId, string email, Feature[] features, LicenseKeyConfig config, string maxVersion, int nbf, int exp, string jti)
        {
            Iss = iss;
            Aud = aud;
            Sub = sub;
            OrgId = orgId;
            Email = email;
            Features = features;
            Config = config;
            MaxVersion = maxVersion;
            Nbf = nbf;
            Exp = exp;
            Jti = jti;
        }

        public string Iss { get; }
        public string Aud { get; }
        public string Sub { get; }
        [JsonProperty("org_id")]
        public string OrgId { get; }
        public string Email { get; }
        [JsonConverter(typeof(FeatureArrayConverter))]
        public Feature[] Features { get; }
        public LicenseKeyConfig Config { get; }
        [JsonProperty("max_version")]
        public string MaxVersion { get; }
        /// <summary>
        /// Nbf and Exp are whole seconds since the Unix epoch, which NotBefore and Expiration turn
        /// into UTC DateTime values.
        /// </summary>
        public int Nbf { get; }
        public int Exp { get; }
        public string Jti { get; }

        /// <summary>
        /// Checks if the license key claim info is valid.
        /// </summary>
        /// <param name="timeProvider">The time provider to get the current time.</param>
        /// <returns>True if valid, otherwise false.</returns>
        public bool IsValid(TimeProvider timeProvider)
        {
            // True only when the current UTC time is strictly before Expiration. For example, Exp
            // = 86400 gives one day after the epoch, and any moment from then on returns false.
            return Expiration is { } expiration && timeProvider.GetUtcNow().DateTime < expiration;
        }

        /// <summary>
        /// Not before time in UTC.
        /// </summary>
        public DateTime NotBefore
        {
            get
            {
                DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return unixEpoch.AddSeconds(Nbf);
            }
        }

        /// <summary>
        /// Expiration time in UTC.
        /// </summary>
        public DateTime Expiration
        {
            get
            {
                DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                return unixEpoch.AddSeconds(Exp);
            }
        }

        private static readonly Microsoft.Extensions.Logging.ILogger? _logger = ElsaLogger.Instance.CreateLogger<LicenseKeyClaimInfo>();
        private static readonly JsonSerializerSettings jsonOption = SharedJsonSerializerSettings.Indented;

        /// <summary>
        /// Parse license string
        /// </summary>
        /// <param name="licenseKeyString">license key string</param>
        public static LicenseKeyClaimInfo Parse(string licenseKeyString)
        {
            try
            {
                var pks = PublicKeySet.GetPublicKeySet();
                // The public key set is passed as its indented JSON text from ToString, not as the
                // object.
                var licenseKeyInfo = LicenseKeyCliChecker.VerifyLicenseKey(licenseKeyString, pks.ToString());
                return licenseKeyInfo;
            }
            catch (Exception e)
            {
                // Logs the failure and rethrows the same exception, so callers still see why
                // verification failed.
                _logger?.LogWarning($"license parse error: {e}");
                throw;
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, jsonOption);
        }
    }
}
