/*
 * Carries a message whose Type text defaults to empty rather than null, plus an optional payload.
 */
namespace Elsa.Forms.HlinkForm;

public class HlinkExternalLinkMessage
{
    public string Type { get; set; } = string.Empty;
    public HlinkExternalLinkPayload? Payload { get; set; }
}
