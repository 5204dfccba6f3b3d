using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elsa.Forms.Messages
{
    /// <summary>
    /// Payload for the request license key message.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class LicenseKeyMessagePayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyMessagePayload"/> class.
        /// </summary>
        /// <param name="licenseKey">The license key to validate.</param>
        /// <param name="licenseKeyName">The name associated with the license key.</param>
        /// <param name="messageId">The message identifier for WebView correlation.</param>
        public LicenseKeyMessagePayload(string licenseKey, string licenseKeyName, int? messageId = null)
        {
            // MessageId is optional. DataMember keeps the default EmitDefaultValue, so a null id
            // is still written instead of being left out. The key and name are stored unchecked.
            this.LicenseKey = licenseKey;
            this.LicenseKeyName = licenseKeyName;
            this.MessageId = messageId;
        }

        /// <summary>
        /// Gets or sets the license key to validate.
        /// </summary>
        [DataMember]
        public string LicenseKey { get; set; }

        /// <summary>
        /// Gets or sets the license key name.
        /// </summary>
        [DataMember]
        public string LicenseKeyName { get; set; }

        /// <summary>
        /// Gets or sets the message identifier for WebView correlation.
        /// </summary>
        [DataMember]
        public int? MessageId { get; set; }
    }

    /// <summary>
    /// Message for requesting license key validation.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class LicenseKeyMessage : IBaseMessageType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyMessage"/> class.
        /// </summary>
        /// <param name="payload">The license key payload.</param>
        /// <param name="type">The message type.</param>
        public LicenseKeyMessage(LicenseKeyMessagePayload payload, string type)
        {
            // Neither argument is checked; a null payload or type is stored and serialized as
            // null.
            this.Payload = payload;
            this.Type = type;
        }

        /// <summary>
        /// Gets or sets the message payload.
        /// </summary>
        [DataMember]
        public LicenseKeyMessagePayload Payload { get; set; }

        /// <summary>
        /// Gets or sets the message type.
        /// </summary>
        [DataMember]
        public string Type { get; set; }
    }

    /// <summary>
    /// Message containing the result of a license key validation.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class LicenseKeyValidationResultMessage : IBaseMessageType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyValidationResultMessage"/> class.
        /// </summary>
        /// <param name="payload">The validation result payload.</param>
        /// <param name="type">The message type.</param>
        /// <param name="messageId">The message identifier for WebView correlation.</param>
        public LicenseKeyValidationResultMessage(LicenseKeyValidationResultMessagePayload payload, string type, int? messageId = null)
        {
            // Payload is declared as the abstract base. DataContractSerializer accepts the success
            // and error subclasses here only because the base lists them as known types, so a new
            // subclass must be added there too.
            this.Payload = payload;
            this.Type = type;
            // In the reply, the correlation id sits on the message beside Payload, while the
            // request carries it inside its payload.
            this.MessageId = messageId;
        }

        /// <summary>
        /// Gets or sets the validation result payload.
        /// </summary>
        [DataMember]
        public LicenseKeyValidationResultMessagePayload Payload { get; set; }

        /// <summary>
        /// Gets or sets the message identifier for WebView correlation.
        /// </summary>
        [DataMember]
        public int? MessageId { get; set; }

        /// <summary>
        /// Gets or sets the message type.
        /// </summary>
        [DataMember]
        public string Type { get; set; }
    }

    /// <summary>
    /// Base class for license key validation result payloads.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    [KnownType(typeof(LicenseKeyValidationSuccessPayload))]
    [KnownType(typeof(LicenseKeyValidationErrorPayload))]
    public abstract class LicenseKeyValidationResultMessagePayload
    {
    }

    /// <summary>
    /// Payload for successful license key validation.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class LicenseKeyValidationSuccessPayload : LicenseKeyValidationResultMessagePayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyValidationSuccessPayload"/> class.
        /// </summary>
        public LicenseKeyValidationSuccessPayload() : base()
        {
            // Status is always set to the validated constant on construction, while the error
            // payload sets the denied one, so receivers can tell the outcomes apart by Status. The
            // base class has no Status, so code holding the base must cast to read it.
            this.Status = ElsaWebView2Constant.LicenseKeyStatusValidated;
        }

        /// <summary>
        /// Gets or sets the validation status.
        /// </summary>
        [DataMember]
        public string Status { get; set; }
    }

    /// <summary>
    /// Payload for failed license key validation.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class LicenseKeyValidationErrorPayload : LicenseKeyValidationResultMessagePayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeyValidationErrorPayload"/> class.
        /// </summary>
        /// <param name="reason">The reason for validation failure.</param>
        public LicenseKeyValidationErrorPayload(string reason) : base()
        {
            // Reason is stored as given and may be null; only this subclass carries it.
            this.Status = ElsaWebView2Constant.LicenseKeyStatusDenied;
            this.Reason = reason;
        }

        /// <summary>
        /// Gets or sets the validation status.
        /// </summary>
        [DataMember]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the reason for validation failure.
        /// </summary>
        [DataMember]
        public string Reason { get; set; }
    }

    /// <summary>
    /// Payload for license management status updates.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class LicenseManagementDataMessagePayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseManagementDataMessagePayload"/> class.
        /// </summary>
        /// <param name="licenseKeyName">The name associated with the license key.</param>
        /// <param name="expirationEpoch">The Unix timestamp for when the license expires.</param>
        /// <param name="licenseType">The type of license.</param>
        public LicenseManagementDataMessagePayload(string licenseKeyName, long expirationEpoch, string licenseType)
        {
            // ExpirationEpoch is a long, so large timestamps such as milliseconds since the epoch
            // fit without overflow; this class does not fix the unit. LicenseKeyName is declared
            // nullable although the parameter is not.
            this.ExpirationEpoch = expirationEpoch;
            this.LicenseType = licenseType;
            this.LicenseKeyName = licenseKeyName;
        }

        /// <summary>
        /// Gets or sets the Unix timestamp for when the license expires.
        /// </summary>
        [DataMember]
        public long ExpirationEpoch { get; set; }

        /// <summary>
        /// Gets or sets the type of license.
        /// </summary>
        [DataMember]
        public string LicenseType { get; set; }

        /// <summary>
        /// Gets or sets the license key name.
        /// </summary>
        [DataMember]
        public string? LicenseKeyName { get; set; }
    }

    /// <summary>
    /// Message for license management data updates.
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class LicenseManagementDataMessage : IBaseMessageType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseManagementDataMessage"/> class.
        /// </summary>
        /// <param name="payload">The license management data payload.</param>
        /// <param name="type">The message type.</param>
        /// <param name="messageId">The message identifier for WebView correlation.</param>
        public LicenseManagementDataMessage(LicenseManagementDataMessagePayload? payload, string type, int? messageId = null)
        {
            // Payload may be null, in which case the message carries only the type and the
            // optional id.
            this.Payload = payload;
            this.Type = type;
            this.MessageId = messageId;
        }

        /// <summary>
        /// Gets or sets the message payload.
        /// </summary>
        [DataMember]
        public LicenseManagementDataMessagePayload? Payload { get; set; }

        /// <summary>
        /// Gets or sets the message identifier for WebView correlation.
        /// </summary>
        [DataMember]
        public int? MessageId { get; set; }

        /// <summary>
        /// Gets or sets the message type.
        /// </summary>
        [DataMember]
        public string Type { get; set; }
    }
}
