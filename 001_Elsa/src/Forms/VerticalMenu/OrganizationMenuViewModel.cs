/*
 * Backs the organization section of a vertical menu: it lists the user's organizations as
 * clickable items, marks the selected one, and exposes logout and settings commands. When the
 * switcher is shown and binding is enabled, the constructor subscribes to the user-info service's
 * current-user and selected-organization streams, queues each update on the UI dispatcher, then
 * seeds state directly from the cached values. Otherwise loading is switched off at once, and
 * callers supply data through SetOrganizations and SetSelectedOrganizationId. Item clicks are
 * forwarded to subscribers through OrganizationSelected. Dispose ends the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Elsa.Mellatia;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Mvvm;
using Microsoft.Extensions.Logging;
using R3;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Application = System.Windows.Application;
using Disposable = R3.Disposable;
using Dispatcher = System.Windows.Threading.Dispatcher;
using Elsa.Analytics;
using Elsa.Forms.Settings;

namespace Elsa.Forms.VerticalMenu;

public sealed class OrganizationMenuViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Holds the service subscriptions so Dispose can end them; it stays empty when the constructor
    /// returns early.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();
    private readonly Action _logout;
    private readonly Action? _openSettings;
    private readonly bool _isSettingsAvailable;
    private readonly IMellatiaUserInfoService _mellatiaUserInfoService;
    private readonly bool _showOrganizationSwitcher;
    private ILogger? _logger;
    private string? _selectedOrganizationId;
    private ICommand? _logoutCommand;
    private ICommand? _openSettingsCommand;
    /// <summary>
    /// Starts true so the view shows the loading message until data arrives or the constructor
    /// clears the flag.
    /// </summary>
    private bool _isLoading = true;
    private string _loadingMessage = LocalizationResources.GlobalResources.Msg_LoadingPleaseWait;
    private ObservableCollection<OrganizationItemViewModel> _organizations = new();

    public OrganizationMenuViewModel(
        IMellatiaUserInfoService mellatiaUserInfoService,
        Action logout,
        bool showOrganizationSwitcher = true,
        bool bindToMellatiaUserInfoService = true,
        Action? openSettings = null,
        bool isSettingsAvailable = true)
    {
        _mellatiaUserInfoService = mellatiaUserInfoService;
        _logout = logout;
        _openSettings = openSettings;
        _isSettingsAvailable = isSettingsAvailable;
        _showOrganizationSwitcher = showOrganizationSwitcher;

        Logger.LogInformation(
            "OrganizationMenuViewModel initialized: OpenSettings={0}, IsSettingsAvailable={1}",
            _openSettings != null,
            _isSettingsAvailable);

        if (!_showOrganizationSwitcher)
        {
            IsLoading = false;
            return;
        }

        if (!bindToMellatiaUserInfoService)
        {
            IsLoading = false;
            return;
        }

        // Subscribe to account updates from MellatiaUserInfoService.
        var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        // InvokeAsync queues the handler instead of running it inline, so updates from any thread
        // reach the bound collection on the dispatcher's thread.
        _mellatiaUserInfoService.CurrentUser
            .Subscribe(viewer => dispatcher.InvokeAsync(() => OnCurrentUserChanged(viewer)))
            .AddTo(_disposables);

        _mellatiaUserInfoService.SelectedOrganization
            .Subscribe(org => dispatcher.InvokeAsync(() => OnSelectedOrganizationChanged(org)))
            .AddTo(_disposables);

        // Initial state from current cached account
        OnCurrentUserChanged(_mellatiaUserInfoService.CurrentUser.Value);
        // Runs after OnCurrentUserChanged, which built the items while the selected id was still
        // null; this call sets the id and then corrects each item's IsSelected flag.
        OnSelectedOrganizationChanged(_mellatiaUserInfoService.CurrentSelectedOrganization);
    }

    /// <summary>
    /// Created lazily; the first use is the log call in the constructor.
    /// </summary>
    private ILogger Logger => _logger ??= ElsaLogger.Instance.CreateLogger(nameof(OrganizationMenuViewModel));

    #region Properties

    public ObservableCollection<OrganizationItemViewModel> Organizations
    {
        get => _organizations;
        private set
        {
            _organizations = value;
            OnPropertyChanged();
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        private set
        {
            _isLoading = value;
            OnPropertyChanged();
            // IsNotLoading is computed, so its change has to be raised together with IsLoading.
            OnPropertyChanged(nameof(IsNotLoading));
        }
    }

    public bool IsNotLoading => !IsLoading;

    public string LoadingMessage
    {
        get => _loadingMessage;
        private set
        {
            _loadingMessage = value;
            OnPropertyChanged();
        }
    }

    public string? SelectedOrganizationId
    {
        get => _selectedOrganizationId;
        private set
        {
            _selectedOrganizationId = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Without the switcher, the header shows the legal team title instead of the switcher title.
    /// </summary>
    public string HeaderTitle =>
        !_showOrganizationSwitcher
            ? LocalizationResources.GlobalStrings.VerticalMenu_LegalTeam_Title
            : LocalizationResources.GlobalStrings.VerticalMenu_OrganizationSwitcher_Title;

    public string HeaderHelpText =>
        !_showOrganizationSwitcher
            ? LocalizationResources.GlobalStrings.VerticalMenu_LegalTeam_HelpText
            : LocalizationResources.GlobalStrings.VerticalMenu_OrganizationSwitcher_HelpText;

    public ICommand LogoutHandler =>
        _logoutCommand ??= new RelayCommand(_ => { _logout(); });

    public ICommand OpenSettingsHandler =>
        _openSettingsCommand ??= new RelayCommand(_ =>
        {
            Logger.LogInformation("Settings menu item clicked. OpenSettingsPresent={OpenSettingsPresent}, IsSettingsAvailable={IsSettingsAvailable}",
                _openSettings != null,
                _isSettingsAvailable);
            _openSettings?.Invoke();
        });

    /// <summary>
    /// Unlike the license menu, isSettingsAvailable defaults to true here, so by default visibility
    /// depends only on whether a callback was given.
    /// </summary>
    public Visibility OpenSettingsVisibility =>
        _openSettings != null && _isSettingsAvailable ? Visibility.Visible : Visibility.Collapsed;

    #endregion

    /// <summary>
    /// Event raised when user selects an organization.
    /// </summary>
    public event Action<MellatiaOrganization>? OrganizationSelected;

    public void Dispose()
    {
        _disposables.Dispose();
    }

    /// <summary>
    /// Updates the organization list.
    /// </summary>
    public void SetOrganizations(IReadOnlyList<MellatiaOrganization>? organizations, string? selectedOrganizationId)
    {
        // The id is set before rebuilding, so ApplyOrganizations marks the matching item as
        // selected when it is created.
        SelectedOrganizationId = selectedOrganizationId;
        ApplyOrganizations(organizations);
        IsLoading = false;
    }

    public void SetSelectedOrganizationId(string? selectedOrganizationId)
    {
        SelectedOrganizationId = selectedOrganizationId;
        // Only flips IsSelected on the existing items; the list is not rebuilt.
        UpdateSelectionStates();
    }

    #region Private

    private void OnCurrentUserChanged(MellatiaViewer? viewer)
    {
        try
        {
            // Loading is cleared before the list is built, even when the viewer is null.
            IsLoading = false;
            // A null viewer or a missing organization list leaves the menu empty.
            ApplyOrganizations(viewer?.Organizations?.Items);
        }
        catch (Exception)
        {
        }
    }

    private void OnSelectedOrganizationChanged(MellatiaOrganization? selectedOrg)
    {
        SelectedOrganizationId = selectedOrg?.Id;
        UpdateSelectionStates();
    }

    private void OnOrganizationClicked(MellatiaOrganization organization)
    {
        OrganizationSelected?.Invoke(organization);
    }

    private void ApplyOrganizations(IReadOnlyList<MellatiaOrganization>? organizations)
    {
        // Clears the existing collection in place rather than replacing it, so views bound to this
        // instance keep working; each Clear and Add raises its own collection-changed
        // notification.
        Organizations.Clear();
        if (organizations == null)
        {
            // The extra PropertyChanged for Organizations makes bindings re-read the property,
            // even though the instance is the same.
            OnPropertyChanged(nameof(Organizations));
            return;
        }

        foreach (var org in organizations)
        {
            // Null entries and entries with empty names are skipped, so the list can be shorter
            // than the input.
            if (org == null || string.IsNullOrEmpty(org.Name)) continue;

            Organizations.Add(new OrganizationItemViewModel(
                org,
                isSelected: org.Id == _selectedOrganizationId,
                onClicked: OnOrganizationClicked));
        }

        OnPropertyChanged(nameof(Organizations));
    }

    private void UpdateSelectionStates()
    {
        // Compares against the item's Id, which turns a null organization id into an empty string,
        // so a null selected id leaves every item unselected.
        foreach (var org in Organizations)
            org.IsSelected = org.Id == _selectedOrganizationId;
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion
}

/// <summary>
/// Wraps one organization for a menu row: its name and id, with nulls shown as empty strings, a
/// changeable selection flag, and a command that passes the wrapped organization to the owner's
/// click callback.
/// </summary>
public class OrganizationItemViewModel : INotifyPropertyChanged
{
    private readonly MellatiaOrganization _organization;
    private bool _isSelected;

    public OrganizationItemViewModel(MellatiaOrganization organization, bool isSelected, Action<MellatiaOrganization> onClicked)
    {
        _organization = organization;
        _isSelected = isSelected;
        // The lambda captures the organization passed in, so a click reports that same instance to
        // the callback.
        ClickCommand = new RelayCommand(_ => { onClicked(organization); });
    }

    #region Properties

    public string Name => _organization.Name ?? "";
    public string Id => _organization.Id ?? "";
    public ICommand ClickCommand { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Raises a change on every set, even when the value is unchanged, so each
            // UpdateSelectionStates pass notifies for every item.
            _isSelected = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Private

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion
}
