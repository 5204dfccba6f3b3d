/*
 * Message classes for uploading, toggling, deleting, renaming and requesting a CSV of rule files,
 * each implementing IBaseMessageType. Each message class has only a two-argument constructor, so
 * building one means supplying both the payload and the Type string. Payload strings default to
 * empty, so a field that is never set reads as an empty string rather than null. Only the upload
 * and CSV-request payloads carry a MessageId.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Elsa.Forms.Messages;

public class UploadNotationUnifyRuleFileMessage : IBaseMessageType
{
    public UploadNotationUnifyRuleFilePayload Payload { get; set; }
    public string Type { get; set; }

    /// <summary>
    /// Stores both arguments as given, with no null check, so a null payload stays null.
    /// </summary>
    public UploadNotationUnifyRuleFileMessage(UploadNotationUnifyRuleFilePayload payload,
                                              string type)
    {
        Payload = payload;
        Type = type;
    }
}

public class UploadNotationUnifyRuleFilePayload
{
    public int MessageId { get; set; }
    public string FileName { get; set; } = string.Empty;
    /// <summary>
    /// The file body travels as Base64 text and is an empty string until set.
    /// </summary>
    public string ContentBase64 { get; set; } = string.Empty;
}


public class ToggleNotationUnifyRuleFileMessage : IBaseMessageType
{
    public ToggleNotationUnifyRuleFilePayload Payload { get; set; }
    public string Type { get; set; }

    public ToggleNotationUnifyRuleFileMessage(ToggleNotationUnifyRuleFilePayload payload,
                                              string type)
    {
        Payload = payload;
        Type = type;
    }
}

public class ToggleNotationUnifyRuleFilePayload
{
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Active is a bool, so it reads as false unless set.
    /// </summary>
    public bool Active { get; set; }
}

public class DeleteNotationUnifyRuleFileMessage : IBaseMessageType
{
    public DeleteNotationUnifyRuleFilePayload Payload { get; set; }
    public string Type { get; set; }

    public DeleteNotationUnifyRuleFileMessage(DeleteNotationUnifyRuleFilePayload payload,
                                              string type)
    {
        Payload = payload;
        Type = type;
    }
}

public class DeleteNotationUnifyRuleFilePayload
{
    /// <summary>
    /// Id names the rule file to remove and defaults to an empty string.
    /// </summary>
    public string Id
    {
        get; set;
    } = string.Empty;
}

public class RenameNotationUnifyRuleFileMessage : IBaseMessageType
{
    public RenameNotationUnifyRuleFilePayload Payload { get; set; }
    public string Type { get; set; }

    public RenameNotationUnifyRuleFileMessage(RenameNotationUnifyRuleFilePayload payload,
                                              string type)
    {
        Payload = payload;
        Type = type;
    }
}

public class RenameNotationUnifyRuleFilePayload
{
    public string Id
    {
        get; set;
    } = string.Empty;
    public string Name
    {
        get; set;
    } = string.Empty;
}

public class RequestNotationUnifyRuleFileCsvMessage : IBaseMessageType
{
    public RequestNotationUnifyRuleFileCsvPayload Payload { get; set; }
    public string Type { get; set; }

    public RequestNotationUnifyRuleFileCsvMessage(RequestNotationUnifyRuleFileCsvPayload payload,
                                              string type)
    {
        Payload = payload;
        Type = type;
    }
}

public class RequestNotationUnifyRuleFileCsvPayload
{
    public int MessageId { get; set; }
    /// <summary>
    /// Pairs the requested file Id with a MessageId; both default to an empty string or zero when
    /// unset.
    /// </summary>
    public string Id { get; set; } = string.Empty;
}
