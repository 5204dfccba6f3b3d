/*
 * Wraps diff viewer settings in a message whose constructor stores a payload and Type; the payload
 * holds a single SwapLeftRight flag.
 */
using System;

namespace Elsa.Forms.Messages;

public class DiffViewerSettingsMessage : IBaseMessageType
{
    public DiffViewerSettingsPayload Payload { get; set; }
    public string Type { get; set; }

    public DiffViewerSettingsMessage(DiffViewerSettingsPayload payload,
                                     string type)
    {
        Payload = payload;

        Type = type;
    }
}

public class DiffViewerSettingsPayload
{
    public bool SwapLeftRight { get; set; }

    /// <summary>
    /// With no parameterless constructor, the flag must be given when the payload is created.
    /// </summary>
    public DiffViewerSettingsPayload(bool swapLeftRight)
    {
        SwapLeftRight = swapLeftRight;
    }
}
