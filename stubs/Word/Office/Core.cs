// Stands in for the Office core members (Microsoft.Office.Core, office.dll) that Elsa calls and that no
// file of Elsa declares itself: the base interface of its CommandBar, the command bars, and the custom XML
// parts of a document. Elsa declares CommandBar, IRibbonControl, IRibbonUI, IRibbonExtensibility and the
// task-pane dock enums in its own Microsoft/Office/Core folder, so they are not repeated here.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>The base interface of Office's command bar objects (Elsa's CommandBar derives from it).</summary>
    [ComImport, Guid("63F7499D-D242-456D-A938-7BBAA3D7DC99"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface _IMsoOleAccDispObj
    {
    }

    /// <summary>Word's command bars and their controls.</summary>
    [ComImport, Guid("FC797636-4E41-46F3-9455-71036B9797A6"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface CommandBars
    {
        /// <summary>
        /// The bar of this name. Typed dynamic: its type, CommandBar, is declared in Elsa, which this
        /// assembly cannot name.
        /// </summary>
        dynamic this[object Index] { get; }

        /// <summary>The first control that matches the arguments, or null.</summary>
        object FindControl([Optional] object Type, [Optional] object Id, [Optional] object Tag, [Optional] object Visible);
    }

    /// <summary>The custom XML parts of a document.</summary>
    [ComImport, Guid("258AB9D8-B666-4BA3-B456-8C2DC0951339"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface CustomXMLParts
    {
        int Count { get; }
        /// <summary>One-based.</summary>
        CustomXMLPart this[object Index] { get; }
        CustomXMLPart Add(string XML = "");
        CustomXMLParts SelectByNamespace(string NamespaceURI);
    }

    /// <summary>One custom XML part.</summary>
    [ComImport, Guid("4C555BB0-EAC2-4052-8E12-62D0A4779F0C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface CustomXMLPart
    {
        string XML { get; }
        void Delete();
    }
}
