using System;
using System.IO;

namespace Elsa;

/// <summary>
/// Pages and message types of the passive voice form (Forms/PassiveVoiceForm).
/// </summary>
internal static partial class Strings
{
    /// <summary>
    /// Page of the passive voice form, relative to the add-in's folder.
    /// </summary>
    public const string StyleProofreadingStartPath = "StyleProofreadingForm/StyleProofreadingFormWeb/index.html";

    /// <summary>
    /// The solution folder, four levels above the built add-in (bin/&lt;configuration&gt;/&lt;framework&gt;/
    /// in the project folder); with a debugger attached the pages are taken from its web folder.
    /// </summary>
    public static readonly string SolutionFullPath =
        Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

    /// <summary>
    /// The pages' folder in the solution.
    /// </summary>
    public const string WebRootRelativePath = "web";

    /// <summary>
    /// The page asks for the document's body to be checked for passive voice.
    /// </summary>
    public const string JsGetDocumentBodyForPassiveVoiceMessageType = "JsGetDocumentBodyForPassiveVoice";

    /// <summary>
    /// The passive voice findings sent back to the page.
    /// </summary>
    public const string HostPassiveVoiceBodyMessageType = "HostPassiveVoiceBody";
}
