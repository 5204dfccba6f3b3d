namespace Elsa.Forms.Messages;

/// <summary>
/// A message to the diff viewer page: its type (e.g. "SetData") and the data for its sides.
/// Serialized in camel case as { type, payload }.
/// </summary>
public class LeftRightDataRequest<TType, TPayload>
{
    public TType Type { get; set; }
    public TPayload Payload { get; set; }

    public LeftRightDataRequest( TType type, TPayload payload )
    {
        Type = type;
        Payload = payload;
    }
}

/// <summary>
/// Data for the right-hand side of the diff viewer only; the page keeps its left side.
/// </summary>
public class RequestRight<TRight>
{
    public TRight Right { get; set; }

    public RequestRight( TRight right )
    {
        Right = right;
    }
}

/// <summary>
/// A document sent to the diff viewer: its content (the OOXML) and its name (the file name
/// without extension).
/// </summary>
public class DocumentData<TData, TName>
{
    public TData Data { get; set; }
    public TName Name { get; set; }

    public DocumentData( TData data, TName name )
    {
        Data = data;
        Name = name;
    }
}
