namespace Elsa.Forms.Constants;

/// <summary>
/// Names under which the forms' work is traced (ExceptionCatcher.RunAsync).
/// </summary>
public static class TraceEventNumber
{
    public const string InitializeComponent = "InitializeComponent";

    public const string MessageReceived = "MessageReceived";
}
