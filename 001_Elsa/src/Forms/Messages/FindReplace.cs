/*
 * Plain data shapes for request messages, each pairing a Type string with a payload whose fields
 * have public setters so Newtonsoft.Json can fill them. Most payloads carry an integer MessageId;
 * the open-in-app and open-in-Box payloads carry only a path or file id. None of the strings has
 * an initializer, so any field missing from the input stays null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elsa.Forms.Messages;

public class SearchRequest
{
    public string Type { get; set; }
    public SearchPayload Payload { get; set; }
}

public class SearchPayload
{
    public int MessageId { get; set; }
    public string Query { get; set; }
    /// <summary>
    /// Limit is a plain int, so it reads as zero when the sender leaves it out.
    /// </summary>
    public int Limit { get; set; }
}

public class OpenInAppRequest
{
    public string Type { get; set; }
    public OpenInAppPayload Payload { get; set; }
}

public class OpenInAppPayload
{
    public string SourcePath { get; set; }
}

public class IdEnvelope
{
    public string Type { get; set; }
    public IdPayload Payload { get; set; }
}

public class IdPayload
{
    public int MessageId { get; set; }
}

public class SaveConfigRequest
{
    public string Type { get; set; }
    public SaveConfigPayload Payload { get; set; }
}

public class SaveConfigPayload
{
    public int MessageId { get; set; }
    /// <summary>
    /// Config is kept as a raw JObject, so its keys and values are not checked against any fixed
    /// type here.
    /// </summary>
    public JObject Config { get; set; }
}

public class PollJobRequest
{
    public string Type { get; set; }
    public PollJobPayload Payload { get; set; }
}

public class PollJobPayload
{
    public int MessageId { get; set; }
    /// <summary>
    /// JobId is a string and is null when the payload omits it.
    /// </summary>
    public string JobId { get; set; }
}

public class FindSimilarDocsRequest
{
    public string Type { get; set; }
    public FindSimilarDocsPayload Payload { get; set; }
}

public class FindSimilarDocsPayload
{
    public int MessageId { get; set; }
    public int Limit { get; set; }
}

public class WipeIndexRequest
{
    public string Type { get; set; }
    public WipeIndexPayload Payload { get; set; }
}

public class WipeIndexPayload
{
    public int MessageId { get; set; }
    /// <summary>
    /// Scope is free text; no set of allowed values is enforced in this class.
    /// </summary>
    public string Scope { get; set; }
}

public class BoxListFolderRequest
{
    public string Type { get; set; }
    public BoxListFolderPayload Payload { get; set; }
}

public class BoxListFolderPayload
{
    public int MessageId { get; set; }
    public string FolderId { get; set; }
}

public class OpenInBoxRequest
{
    public string Type { get; set; }
    public OpenInBoxPayload Payload { get; set; }
}

public class OpenInBoxPayload
{
    public string BoxFileId { get; set; }
}
