/*
 * Builds a task pane docked on the right, 480 wide, that embeds a MellatiaSaveForm as a child
 * control. The constructor stores the token and user-info services before creating the form,
 * because the form receives them. The pane is also passed the shared message dispatcher and
 * exception catcher from its base class. The form is disposed together with the pane's own
 * resources.
 */
using Elsa.Forms.BaseTaskPane;
using Elsa.Forms.MellatiaSaveForm;
using Elsa.Forms.Messages;
using Elsa.Authentication.Cognito;
using Elsa.Mellatia;
using Elsa.Lib;
using Elsa.UserId;
using Microsoft.Office.Core;
using System.Windows.Forms;

namespace Elsa.Forms.MellatiaSaveForm
{
    /// <summary>
    /// Right-docked pane, 480 wide, that fills itself with a borderless MellatiaSaveForm.
    /// </summary>
    public class MellatiaSaveTaskPane : BaseTaskPane.BaseTaskPane
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly IMellatiaUserInfoService _mellatiaUserInfoService;
        /// <summary>
        /// Null until InitializeTaskPaneComponent runs.
        /// </summary>
        private MellatiaSaveForm? _subForm;
        private readonly TaskPaneSettings _settings;
        public MellatiaSaveTaskPane(
            UserId.UserId userId,
            ExceptionCatcher exceptionCatcher,
            IMessageDispatcher messageDispatcher,
            ITokenProvider tokenProvider,
            IMellatiaUserInfoService mellatiaUserInfoService
        ) : base(userId, exceptionCatcher, messageDispatcher)
        {
            var width = 480;
            _settings = new TaskPaneSettings(
                dockPosition: MsoCTPDockPosition.msoCTPDockPositionRight,
                width: width
            );
            _tokenProvider = tokenProvider;
            _mellatiaUserInfoService = mellatiaUserInfoService;
            Name = "MellatiaSaveTaskPane";

            // Must run after _tokenProvider and _mellatiaUserInfoService are assigned, because the
            // sub-form's constructor receives them.
            InitializeTaskPaneComponent();
        }


        public override TaskPaneSettings TaskPaneSettings => _settings;

        /// <summary>
        /// The form the pane shows, whose save request the add-in handles.
        /// </summary>
        public MellatiaSaveForm? SaveForm => _subForm;

        protected override void InitializeTaskPaneComponent()
        {
            // TopLevel must be false, because WinForms rejects adding a top-level form to another
            // control's Controls collection.
            _subForm = new MellatiaSaveForm(
                exceptionCatcher: ExceptionCatcher,
                messageDispatcher: MessageDispatcher,
                tokenProvider: _tokenProvider,
                mellatiaUserInfoService: _mellatiaUserInfoService
            )
            {
                TopLevel = false,
                FormBorderStyle = FormBorderStyle.None,
                Dock = DockStyle.Fill,
            };
            Controls.Add(_subForm);
            // A child form is hidden until Show is called, even after it is added to Controls.
            _subForm.Show();
        }

        protected override void DisposeTaskPaneResources()
        {
            // The null check covers the case where the form was never created.
            _subForm?.Dispose();
        }
    }
}
