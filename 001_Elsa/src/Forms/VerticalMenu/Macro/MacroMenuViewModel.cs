/*
 * A view model for a vertical menu in a Word window. It exposes a command that asks the web view
 * manager service to open the Zenlalio macro task pane for the window given at construction.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Elsa.Mvvm;
using Elsa.Services.WebViewManager;

namespace Elsa.Forms.VerticalMenu.Macro
{
    public sealed class MacroMenuViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IWebViewManagerService _webViewManagerService;

        private readonly Microsoft.Office.Interop.Word.Window _window;

        private ICommand _openZenlalioMacroCommand = null;

        public MacroMenuViewModel(IWebViewManagerService webViewManagerService, Microsoft.Office.Interop.Word.Window window)
        {
            _webViewManagerService = webViewManagerService;
            // The window is kept so that each run of the command passes this same window to the
            // service.
            _window = window;
        }

        /// <summary>
        /// The value is fixed at true, so no change notification is raised for it.
        /// </summary>
        public bool IsZenlalioMacroVisible => true;

        public void Dispose()
        {
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand OpenZenlalioMacroHandler
        {
            get
            {
                // The command is created on the first get and cached, so later gets return the
                // same instance; the command ignores its parameter.
                return _openZenlalioMacroCommand ?? (_openZenlalioMacroCommand = new RelayCommand(_ =>
                {
                    _webViewManagerService.OpenZenlalioMacroMenuTaskPane(_window);
                }, null));
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
