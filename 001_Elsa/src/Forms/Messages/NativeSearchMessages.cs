/*
 * Defines a toast-display message whose constructor stores a payload of Kind and Message strings,
 * both defaulting to empty, together with the Type string.
 */
using System;

namespace Elsa.Forms.Messages;

public class ShowNativeToastMessage : IBaseMessageType
{
    public ShowNativeToastPayload Payload
    {
        get; set;
    }
    public string Type
    {
        get; set;
    }

    public ShowNativeToastMessage(ShowNativeToastPayload payload,
                                string type)
    {
        Payload = payload;

        Type = type;
    }
}

public class ShowNativeToastPayload
{
    public string Kind { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
