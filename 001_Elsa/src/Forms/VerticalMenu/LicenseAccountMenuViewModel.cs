/*
 * Backs a license menu panel that shows when the license expires and offers commands to manage the
 * license key and, optionally, to open settings. The expiration text is built once in the
 * constructor from the supplied callback. It is rebuilt only when Refresh is called, which raises
 * PropertyChanged only if the text actually changed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Elsa.Forms.Settings;
using Elsa.Mvvm;

namespace Elsa.Forms.VerticalMenu;

public sealed class LicenseAccountMenuViewModel : INotifyPropertyChanged
{
    private readonly Func<DateTime?> _getExpiration;
    private readonly bool _isSettingsAvailable;
    private readonly Action? _openSettings;
    private readonly Action _showLicenseKeyManagement;
    private ICommand? _licenseManagementCommand;
    private ICommand? _openSettingsCommand;

    public LicenseAccountMenuViewModel(
        Func<DateTime?> getExpiration,
        Action showLicenseKeyManagement,
        Action? openSettings = null,
        bool isSettingsAvailable = false)
    {
        _getExpiration = getExpiration;
        _showLicenseKeyManagement = showLicenseKeyManagement;
        _openSettings = openSettings;
        _isSettingsAvailable = isSettingsAvailable;
        // Assigns the backing field directly rather than the property, so no change notification
        // is raised during construction.
        _expirationText = BuildExpirationText();
    }

    public string HeaderTitle => LocalizationResources.GlobalStrings.VerticalMenu_License_Title;

    public string ExpirationText
    {
        get => _expirationText;
        private set
        {
            // Skipping equal values means Refresh raises no event when the expiration date has not
            // changed.
            if (_expirationText == value)
                return;
            _expirationText = value;
            OnPropertyChanged();
        }
    }

    private string _expirationText = string.Empty;

    public ICommand LicenseManagementCommand =>
        _licenseManagementCommand ??= new RelayCommand(_ => { _showLicenseKeyManagement(); });

    public ICommand OpenSettingsCommand =>
        _openSettingsCommand ??= new RelayCommand(_ => { _openSettings?.Invoke(); });

    /// <summary>
    /// Visible only when a settings callback was supplied and isSettingsAvailable is true; the
    /// constructor default of false keeps it collapsed.
    /// </summary>
    public Visibility OpenSettingsVisibility =>
        _openSettings != null && _isSettingsAvailable ? Visibility.Visible : Visibility.Collapsed;

    public event PropertyChangedEventHandler? PropertyChanged;

    public void Refresh()
    {
        ExpirationText = BuildExpirationText();
    }

    private string BuildExpirationText()
    {
        var licenseExpiration = _getExpiration();
        // A null date falls back to the localized not-available text; otherwise the date is
        // formatted as abbreviated month, two-digit day and four-digit year using the current
        // culture.
        var formatted = licenseExpiration?.ToString("MMM dd, yyyy") ?? LocalizationResources.GlobalResources.Na;

        return LocalizationResources.GlobalStrings.VerticalMenu_License_ExpirationPrefix + formatted;
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
