/*
 * Shows a license key form and returns the key the user enters, while tracking at most one form at
 * a time in _form. ActivationAsync creates a form only when none is open, awaits its
 * GetLicenseKeyAsync result, and logs any exception and returns null. A call made while a form is
 * still open brings that form forward and returns null without waiting.
 */
using Elsa.Authentication.LicenseKey;
using Elsa.Forms.LicenceKeyForm;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Elsa.Authentication.LicenseKey
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Keep going for any exception")]
    public class ActivationService : IActivationService
    {
        private readonly ILogger? _logger = ElsaLogger.Instance.CreateLogger<ActivationService>();
        private readonly ExceptionCatcher _exceptionCatcher;
        /// <summary>
        /// Holds the open form between calls; null or disposed means a new form may be created.
        /// </summary>
        private LicenseKeyForm? _form;

        public ActivationService(ExceptionCatcher exceptionCatcher)
        {
            _exceptionCatcher = exceptionCatcher;
        }

        /// <summary>
        /// Shows the license key form and waits for the user to enter a license key.
        /// </summary>
        public async Task<LicenseKeyInfo?> ActivationAsync(CancellationToken cancellationToken)
        {
            if (_form == null || _form.IsDisposed)
            {
                try
                {
                    // The per-monitor DPI scope covers both creating the form and the awaited
                    // entry, and it ends when the await completes or throws.
                    using (_ = new DpiAwarenessContextScope(Win32.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE))
                    {
                        _form = new LicenseKeyForm(_exceptionCatcher);
                        // Disposes the form and clears the field when the user closes it, so a
                        // later call creates a fresh form.
                        _form.FormClosed += (sender, e) =>
                        {
                            try
                            {
                                _form?.Dispose();
                            }
                            catch { }
                            finally
                            {
                                _form = null;
                            }
                        };

                        return await _form.GetLicenseKeyAsync(cancellationToken);
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError("Error occurred: {Message}", ex);
                    return null;
                }
                finally
                {
                    // Clears the field once the await ends, whatever the outcome.
                    _form = null;
                }
            }

            _form?.BringToFront();
            return null;
        }
    }
}
