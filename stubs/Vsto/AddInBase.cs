// Stands in for the VSTO runtime's Microsoft.Office.Tools.AddInBase: the base of a Word add-in's ThisAddIn
// (Word's Application, the custom task panes, Startup/Shutdown, the ribbon object), plus the steps the
// VSTO runtime takes when Word loads and unloads the add-in.
using System;
using Microsoft.Office.Tools.Word;

namespace Microsoft.Office.Tools
{
    /// <summary>The base class of an add-in's ThisAddIn.</summary>
    public abstract class AddInBase
    {
        /// <summary>The interface id of Office's IRibbonExtensibility, the service Office asks an add-in for to get its ribbon.</summary>
        private static readonly Guid RibbonExtensibility = new Guid("000C0396-0000-0000-C000-000000000046");

        protected AddInBase()
        {
            Factory = new WordFactory();
        }

        /// <summary>Word, once the runtime has started the add-in.</summary>
        public Microsoft.Office.Interop.Word.Application Application { get; private set; }

        /// <summary>The add-in's task panes, once the runtime has started the add-in.</summary>
        public CustomTaskPaneCollection CustomTaskPanes { get; private set; }

        /// <summary>The factory the generated Globals class keeps.</summary>
        public ApplicationFactory Factory { get; }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>The add-in's ribbon: an object implementing Office's IRibbonExtensibility, or null for none.</summary>
        protected virtual object CreateRibbonExtensibilityObject() => null;

        /// <summary>What Office asks the add-in for by interface id; the ribbon is the one service answered.</summary>
        public object RequestService(Guid serviceGuid) =>
            serviceGuid == RibbonExtensibility ? CreateRibbonExtensibilityObject() : null;

        /// <summary>The runtime's part when Word loads the add-in: hands it Word and raises Startup.</summary>
        public void Start(Microsoft.Office.Interop.Word.Application application)
        {
            if (Application != null) throw new InvalidOperationException("The add-in has already started.");
            Application = application ?? throw new ArgumentNullException(nameof(application));
            CustomTaskPanes = new CustomTaskPaneCollection(application);
            Startup?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The runtime's part when Word unloads the add-in: raises Shutdown, then disposes the task panes.</summary>
        public void Stop()
        {
            if (Application == null) return;
            try
            {
                Shutdown?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                CustomTaskPanes.Dispose();
            }
        }

        private sealed class WordFactory : ApplicationFactory
        {
            private readonly Ribbon.RibbonFactory _ribbonFactory = new RibbonFactoryClass();

            public Ribbon.RibbonFactory GetRibbonFactory() => _ribbonFactory;

            private sealed class RibbonFactoryClass : Ribbon.RibbonFactory
            {
            }
        }
    }
}
