using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Elsa.Forms.Messages
{
    /// <summary>
    /// Message for applying indent settings to ListView items
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class ApplyIndentSettingsMessage : IBaseMessageType
    {
        /// <summary>
        /// Neither argument is checked; a null payload or type is stored and serialized as null.
        /// </summary>
        public ApplyIndentSettingsMessage(ApplyIndentSettingsPayload payload, string type)
        {
            this.Payload = payload;
            this.Type = type;
        }

        /// <summary>
        /// Each item pairs a number with a separate unit string, so IndentLeft or
        /// OriginalIndentLeft is only meaningful together with its unit.
        /// </summary>
        [DataMember]
        public ApplyIndentSettingsPayload Payload { get; set; }

        [DataMember]
        public string Type { get; set; }
    }

    /// <summary>
    /// Payload for applying indent settings to ListView items
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class ApplyIndentSettingsPayload
    {
        /// <summary>
        /// Starts empty, so callers can add items without a null check. DataContractSerializer
        /// skips this initializer, so a payload read that way without Items yields null.
        /// </summary>
        [DataMember]
        public List<ApplyIndentSettingsItem> Items { get; set; } = new List<ApplyIndentSettingsItem>();
    }

    /// <summary>
    /// Individual indent setting item for a ListView paragraph
    /// </summary>
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class ApplyIndentSettingsItem
    {
        /// <summary>
        /// Numbering type
        /// </summary>
        [DataMember]
        public string NumberingType { get; set; } = string.Empty;

        /// <summary>
        /// Left indent value (can be null to leave unchanged)
        /// </summary>
        [DataMember]
        public float? IndentLeft { get; set; }

        /// <summary>
        /// Measurement unit for left indent
        /// </summary>
        [DataMember]
        public string IndentUnit { get; set; } = string.Empty;

        /// <summary>
        /// Original left indent value captured before applying new settings
        /// </summary>
        [DataMember]
        public float? OriginalIndentLeft { get; set; }

        /// <summary>
        /// Original indent unit captured before applying new settings
        /// </summary>
        [DataMember]
        public string? OriginalIndentUnit { get; set; }

        /// <summary>
        /// Special indent value (can be null to leave unchanged)
        /// </summary>
        [DataMember]
        public float? SpecialIndent { get; set; }

        /// <summary>
        /// Special indent type
        /// </summary>
        [DataMember]
        public string? SpecialIndentType { get; set; }
    }
}
