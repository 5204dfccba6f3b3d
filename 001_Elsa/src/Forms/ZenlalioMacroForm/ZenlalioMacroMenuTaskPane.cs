using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Services.ZenlalioMacroService;
using System;
using System.Windows.Forms;

namespace Elsa.Forms.ZenlalioMacroForm
{
    /// <summary>
    /// The macro task pane: it fills itself with a borderless <see cref="ZenlalioMacroMenuForm"/>.
    /// </summary>
    public sealed class ZenlalioMacroMenuTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly IZenlalioMacroService _service;
        private readonly FormSettings _settings;
        private readonly Action<string> _openForm;
        /// <summary>
        /// This is the pane's fixed width, and the same instance is returned on every read.
        /// </summary>
        private readonly TaskPaneSettings _taskPaneSettings = new(width: 320);
        private ZenlalioMacroMenuForm? _menuForm;

        public ZenlalioMacroMenuTaskPane(
            UserId.UserId userId,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            IZenlalioMacroService service,
            FormSettings settings,
            Action<string> openForm) : base(userId, exceptionCatcher, messageDispatcher)
        {
            _service = service;
            _settings = settings;
            _openForm = openForm;
            Name = "マクロ";
            // This is called last so _service, _settings and _openForm are set before the menu
            // form is built from them.
            InitializeTaskPaneComponent();
        }

        public override TaskPaneSettings TaskPaneSettings => _taskPaneSettings;

        protected override void InitializeTaskPaneComponent()
        {
            // A top-level form cannot be added to another control's Controls; the dialogs' minimum
            // size would keep the menu wider than the pane.
            _menuForm = new ZenlalioMacroMenuForm(UserId, _service, _settings, ExceptionCatcher, _openForm)
            {
                TopLevel = false,
                FormBorderStyle = FormBorderStyle.None,
                Dock = DockStyle.Fill,
                MinimumSize = System.Drawing.Size.Empty,
            };
            // A form with TopLevel false is not shown with its parent, so Show is needed after
            // adding it.
            Controls.Add(_menuForm);
            _menuForm.Show();
        }

        protected override void DisposeTaskPaneResources()
        {
            // _menuForm is null when initialisation never completed.
            _menuForm?.Dispose();
        }
    }
}
