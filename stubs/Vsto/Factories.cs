// Stands in for the VSTO runtime's Microsoft.Office.Tools.Word and Microsoft.Office.Tools.Ribbon types that
// the add-in's generated Globals class (Globals.Vsto.cs) and WordExtensions name: the Word factory, the
// ribbon factory and ribbon collection base, and the VSTO document host item.
namespace Microsoft.Office.Tools.Word
{
    /// <summary>The factory the runtime gives a Word add-in.</summary>
    public interface ApplicationFactory
    {
        Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory();
    }

    /// <summary>VSTO's extended document: Word's document with the add-in's host-item services.</summary>
    public interface Document : Microsoft.Office.Interop.Word.Document
    {
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>Creates ribbon designer objects (the add-in has none: its ribbon is XML).</summary>
    public interface RibbonFactory
    {
    }

    /// <summary>The base of the generated collection of the add-in's designer ribbons.</summary>
    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        protected RibbonFactory Factory { get; }
    }
}
