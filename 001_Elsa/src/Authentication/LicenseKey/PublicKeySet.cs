using Elsa.Configuration;
using Elsa.Lib;
using Elsa.Properties;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;

namespace Elsa.Authentication.LicenseKey
{
    /// <summary>
    /// Use Json Web Key Set for publickeys
    /// </summary>
    public class PublicKeySet
    {
        private static readonly JsonSerializerSettings jsonOption = SharedJsonSerializerSettings.Indented;

        /// <summary>
        /// Initializes a new instance of the <see cref="PublicKeySet"/> class.
        /// </summary>
        public PublicKeySet(PublicKey[] keys, string version, uint validFrom)
        {
            Keys = keys;
            Version = version;
            ValidFrom = validFrom;
        }

        /// <summary>
        /// Get PublicKeySet
        /// </summary>
        /// <returns>Deserialization converted from Jwks</returns>
        public static PublicKeySet GetPublicKeySet()
        {
            // Dev mode selects the development key set. Both resources are UTF-8 JSON, built
            // through the constructor, whose parameter names must match Keys, Version and
            // ValidFrom.
            var result = JsonConvert.DeserializeObject<PublicKeySet>(FeatureConfiguration.IsDevMode ? Encoding.UTF8.GetString(Resources.ignedJwksDev) : Encoding.UTF8.GetString(Resources.ignedJwks));
            // Empty or literal null JSON deserializes to null. That becomes an exception rather
            // than an empty key set.
            if (result == null)
                throw new Exception($"fail to get public key set");
            return result;
        }

        public PublicKey[] Keys { get; }

        public string Version { get; }

        public uint ValidFrom { get; }

        public override string ToString()
        {
            // LicenseKeyClaimInfo.Parse hands this text to the verifier, so the serialized shape
            // is what verification reads.
            return JsonConvert.SerializeObject(this, jsonOption);
        }
    }
}
