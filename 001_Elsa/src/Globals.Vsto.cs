namespace Elsa
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using Microsoft.Office.Tools;
    using Microsoft.Office.Tools.Ribbon;
    using Microsoft.Office.Tools.Word;
    
    
    /// <summary>
    /// Global access to the add-in, its factory and its ribbons
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
    internal sealed partial class Globals
    {
        
        private static Elsa.ThisAddIn _thisAddIn;

        private static ApplicationFactory _factory;
        
        /// <summary>
        /// Gets the add-in instance
        /// </summary>

        internal static Elsa.ThisAddIn Instance
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            get
            {
                return _thisAddIn;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            set
            {
                if ((_thisAddIn == null))
                {
                    _thisAddIn = value;
                    return;
                }
                throw new System.NotSupportedException();
            }
        }
        
        /// <summary>
        /// Gets the application factory
        /// </summary>

        internal static ApplicationFactory @Factory
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            get
            {
                return _factory;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            set
            {
                if ((_factory == null))
                {
                    _factory = value;
                    return;
                }
                throw new System.NotSupportedException();
            }
        }

        private static ThisRibbonCollection _Ribbon;

        internal static ThisRibbonCollection Ribbon
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            get
            {
                if ((_Ribbon == null))
                {
                    _Ribbon = new ThisRibbonCollection(Factory.GetRibbonFactory());
                }
                return _Ribbon;
            }
        }
        
        private Globals()
        {
        }
    }
    
    /// <summary>
    /// Wrapper for all Ribbons
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "17.0.0.0")]
    internal sealed class ThisRibbonCollection : RibbonCollectionBase
    {
        
        internal ThisRibbonCollection(RibbonFactory factory) : 
                base(factory)
        {
        }
    }
}
