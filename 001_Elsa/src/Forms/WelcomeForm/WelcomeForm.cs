/*
 * Shows the add-in's welcome page in a DPI-aware WebView window with 8-pixel rounded corners,
 * centred on screen. Construction stores the settings and starts an async load that picks the page
 * by the authentication feature flag, registers a start script with an unknown user id, and
 * navigates. The form closes itself when the page posts a message of type src.en.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Elsa.Configuration;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.Messages;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.UserId;
using Newtonsoft.Json;

namespace Elsa.Forms.WelcomeForm
{
    public class WelcomeForm : DpiAwareWebViewForm
    {
        private readonly FormSettings settings;
        private readonly IContainer components;

        /// <summary>
        /// Sizes are given at 96 DPI and handed to the base class through the two overrides below.
        /// </summary>
        private static readonly Size DesignClientSize = new Size(840, 546);
        private static readonly Size DesignMinSize = new Size(400, 300);

        protected override Size DesignClientSize96 => DesignClientSize;
        protected override Size DesignMinSize96 => DesignMinSize;

        public WelcomeForm(FormSettings settings, ExceptionCatcher exceptionCatcher)
            : base(exceptionCatcher, cornerRadius: 8)
        {
            this.settings = settings;
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void InitializeThis()
        {
            InitializeDpiBase();
            Name = "WelcomeForm";
            Text = "src";
            StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void InitializeWebView()
        {
            baseWebView.AllowExternalDrop = false;
            baseWebView.CreationProperties = null;
            baseWebView.DefaultBackgroundColor = Color.White;
            baseWebView.Location = new System.Drawing.Point(1, 1);
            baseWebView.Name = "webView21";
            baseWebView.TabIndex = 0;
            baseWebView.Dock = DockStyle.Fill;
            baseWebView.ZoomFactor = 1D;
            // With the WebView docked to fill, the one-pixel padding insets it and leaves a thin
            // band of the white form background around the page.
            Padding = new Padding(1);
        }

        /// <summary>
        /// Called from the constructor as async void, so failures never reach the caller; any
        /// exception is caught below and only breaks into an attached debugger.
        /// </summary>
        private async void InitializeComponent()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(InitializeComponent));
                    return;
                }

                var path = FeatureConfiguration.MellatiaAuthentication
                    ? src.ei
                    : src.ej;

                var fullPath = path;

                // If running in the debugger, load the HTML file from disk for development
                if (Debugger.IsAttached)
                {
                    fullPath = Path.Combine(@"C:\Users\Developer\Projects\elsa-web\apps\wordaddin\WordAddin\src", path);
                }

                // Now initialize the WebView2
                RegisterDocumentStartScript(BuildInitScript(UserId.UserId.GetUnknown(), settings));
                await NavigateTo(NavigationType.Path, fullPath).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        public override void MessageReceived(string jsonString)
        {
            try
            {
                var jsonSettings = SharedJsonSerializerSettings.CamelCasePropertyNames;
                // Only the type field is read; a JSON null deserializes to null, which matches no
                // type and leaves the form open.
                var action = JsonConvert.DeserializeObject<BaseMessageType>(jsonString, jsonSettings)?.Type;
                if (action == src.en)
                {
                    // Thread safe UI update
                    if (InvokeRequired)
                    {
                        Invoke(new Action(Close));
                    }
                    else
                    {
                        Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Silently fail - WelcomeForm should never crash the Word Add-in
            }
        }
    }
}
