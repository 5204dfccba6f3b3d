namespace Elsa;

/// <summary>
/// The add-in's global accessor, as the VSTO designer offers it to the add-in's code
/// (<c>Globals.ThisAddIn</c>): the add-in that is running. The generated part (Globals.Vsto.cs) records
/// the add-in and its factory on the first start.
/// </summary>
internal sealed partial class Globals
{
    internal static ThisAddIn ThisAddIn => ThisAddIn.Instance!;
}
