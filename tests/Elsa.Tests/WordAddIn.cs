using Microsoft.Office.Tools;

namespace Elsa.Tests;

/// <summary>The add-in base as the VSTO runtime starts it, for tests that need the add-in's task panes.</summary>
internal sealed class WordAddIn : AddInBase
{
}
