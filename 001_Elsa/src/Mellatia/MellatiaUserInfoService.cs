/*
 * Holds the signed-in viewer and the selected organization as R3 subjects and keeps the chosen
 * organization id in step with settings. Construction reads the stored id, starts a refresh at
 * once, and derives SelectedOrganization from the latest viewer and id. In auth mode the refresh
 * asks the GraphQL service up to three times and then tries the optional fallback fetcher;
 * otherwise it uses only the fallback fetcher. Any failure other than cancellation publishes a
 * null viewer. DisposeAsync cancels the lifetime token and awaits the pending refresh before it
 * disposes subscriptions and subjects, and it disposes the GraphQL service only when this class
 * created it.
 */
using Elsa.Authentication.Cognito;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Settings;
using Elsa.Settings.Services;
using Microsoft.Extensions.Logging;
using R3;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Mellatia
{
  public class MellatiaUserInfoService : IMellatiaUserInfoService, IAsyncDisposable
  {
    public MellatiaUserInfoService(bool isMellatiaAuthMode, ITokenProvider tokenProvider, IMellatiaUserGraphqlService? mellatiaUserGraphqlService = null, Func<System.Threading.CancellationToken, Task<bool>>? tryRefreshTokenAsync = null, Func<System.Threading.CancellationToken, Task<MellatiaViewer?>>? fallbackViewerFetcher = null)
    {
      this.isMellatiaAuthMode = isMellatiaAuthMode;
      this.mellatiaUserGraphqlService = mellatiaUserGraphqlService ?? new MellatiaUserGraphqlService(tokenProvider, tryRefreshTokenAsync: tryRefreshTokenAsync);
      this.fallbackViewerFetcher = fallbackViewerFetcher;
      // Records whether the service was created here, so that DisposeAsync disposes only an
      // instance it owns and leaves an injected one to its caller.
      this.ownsUserGraphqlService = mellatiaUserGraphqlService == null;

            this.selectedOrganizationId = new BehaviorSubject<string?>(this.ReadSelectedOrganizationFromSettings());
            // The refresh runs synchronously up to its first await, so it may already push onto
            // CurrentUser here; the BehaviorSubject keeps that latest value, so the combination
            // built below still sees it.
            this.backgroundRefreshTask = this.RefreshCurrentUserAsync(lifetimeCts.Token);

            // Both sources are BehaviorSubjects, so the combination emits as soon as it is
            // subscribed. A stored id that matches an item picks that organization, while an
            // unknown or null id picks the first item. A null viewer yields null.
            this.SelectedOrganization = this.CurrentUser
        .CombineLatest(this.selectedOrganizationId, (viewer, orgId) =>
            {
                if (orgId != null)
                {
                    var org = viewer?.Organizations?.Items?.Find(o => o.Id == orgId);
                    if (org != null) return org;
                }
                return viewer?.Organizations?.Items?.FirstOrDefault();
            });

        // Subscribe to the selected organization to keep the property in sync
        var orgSubscription = this.SelectedOrganization.Subscribe(this.OnOrganizationChanged);
        disposables.Add(orgSubscription);

        // Auto-save selected organization to settings
        var saveSubscription = this.selectedOrganizationId.Subscribe(id => 
        {
            SettingsService.Instance.SelectedOrganization = id;
        });
        disposables.Add(saveSubscription);
    }

    public async ValueTask DisposeAsync()
    {
      // Cancelling before the await lets the in-flight refresh stop its delays and fetches through
      // the linked token, and the subjects are disposed only after that refresh has finished
      // pushing.
      lifetimeCts.Cancel();
      if (this.backgroundRefreshTask is not null)
      {
        try
        {
          await this.backgroundRefreshTask.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
          // Expected during disposal.
        }
        catch (Exception ex)
        {
          Logger?.LogError(ex, MellatiaUserInfoService_DisposeAsync_Error);
        }
      }

      this.disposables.Dispose();
      this.CurrentUser.Dispose();
      this.selectedOrganizationId.Dispose();
      lifetimeCts.Dispose();

      if (this.ownsUserGraphqlService)
      {
        this.mellatiaUserGraphqlService.Dispose();
      }
    }

    public Task RefreshCurrentUserAsync(System.Threading.CancellationToken cancellationToken)
    {
      // Each call replaces the stored task, so DisposeAsync awaits only the most recent refresh.
      this.backgroundRefreshTask = this.RefreshCurrentUserInternalAsync(cancellationToken);
      return this.backgroundRefreshTask;
    }

    public void ResetCurrentUser()
    {
      this.LogInformation("Resetting current user.");
      // Clears the id first, which also saves null to settings, and then clears the viewer, so the
      // combined selection ends at null.
      this.SelectedOrganizationId.OnNext(null);
      this.CurrentSelectedOrganization = null;
      this.CurrentUser.OnNext(null);
    }
    
    /// <summary>
    /// Sets the selected organization ID.
    /// </summary>
    public void SetSelectedOrganizationId(string? id)
    {
      this.selectedOrganizationId.OnNext(id);
    }

    /// <summary>
    /// A null result is retried after a 500 ms pause, and there is no pause after the third
    /// attempt. For example, null, null, then a viewer returns on attempt 3 after 1 s of delays.
    /// Exceptions from the service and a cancelled delay are not caught here.
    /// </summary>
    private Task<MellatiaViewer?> FetchCurrentUserWithRetryAsync(System.Threading.CancellationToken cancellationToken)
    {
      const int MaxAttempts = 3;
      const int RetryDelayMilliseconds = 500;

      return FetchCurrentUserLogic();

      async Task<MellatiaViewer?> FetchCurrentUserLogic()
      {
        for (int attempt = 1; attempt <= MaxAttempts; attempt++)
        {
          Logger?.LogInformation(string.Format(MellatiaUserInfoService_FetchCurrentUserWithRetryAsync_RequestCurrentUserAttempt,
            attempt, MaxAttempts));
          var viewer = await this.mellatiaUserGraphqlService.RequestCurrentUserAsync(cancellationToken).ConfigureAwait(false);
          if (viewer is not null)
          {
            return viewer;
          }

          // Leaving the loop here skips a useless delay after the final attempt.
          if (attempt >= MaxAttempts)
          {
            break;
          }

          Logger?.LogWarning(string.Format(MellatiaUserInfoService_FetchCurrentUserWithRetryAsync_RequestCurrentUserNullRetrying, attempt));
          await Task.Delay(TimeSpan.FromMilliseconds(RetryDelayMilliseconds), cancellationToken).ConfigureAwait(false);
        }

        return null;
      }
    }

    private async Task RefreshCurrentUserInternalAsync(System.Threading.CancellationToken cancellationToken)
    {
      // Either disposal or the caller's token cancels the work; the linked source is disposed when
      // the method exits.
      using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(this.lifetimeCts.Token, cancellationToken);
      var ct = linkedCts.Token;

      try
      {
        // Outside auth mode only the fallback fetcher is used, with a single attempt and no
        // retries.
        if (!this.isMellatiaAuthMode)
        {
          if (this.fallbackViewerFetcher is null)
          {
            this.LogWarning(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_NoFallbackViewerFetcherAvailable);
            this.CurrentUser.OnNext(null);
            return;
          }

          this.LogInformation(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_Skipped_RequestCurrentUser);
          var fallbackViewer = await this.fallbackViewerFetcher(ct).ConfigureAwait(false);
          if (fallbackViewer is null)
          {
            this.LogWarning(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_FallbackViewerNull);
            this.CurrentUser.OnNext(null);
            return;
          }

          // A missing organization list counts as 0; the count is used only for logging.
          var orgCount = fallbackViewer.Organizations?.Items?.Count ?? 0;
          this.LogInformation(string.Format(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_FallbackViewerReceived, fallbackViewer.Id, orgCount));
          this.CurrentUser.OnNext(fallbackViewer);
          return;
        }

        this.LogInformation(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_Refreshing_Started);

        var viewer = await this.FetchCurrentUserWithRetryAsync(ct).ConfigureAwait(false);
        if (viewer is null)
        {
          this.LogWarning(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_ViewerNull);
          // In auth mode the fallback fetcher is tried once, and only after all three GraphQL
          // attempts have returned null.
          if (this.fallbackViewerFetcher is not null)
          {
            this.LogInformation(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_TryingFallbackViewerFetcher_Mellatia);
            var fallbackViewer = await this.fallbackViewerFetcher(ct).ConfigureAwait(false);
            if (fallbackViewer is null)
            {
              this.LogWarning(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_FallbackViewerFetcherNull);
              this.CurrentUser.OnNext(null);
              return;
            }

            var fallbackOrgCount = fallbackViewer.Organizations?.Items?.Count ?? 0;
            this.LogInformation(string.Format(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_FallbackViewerFetcherReceived, fallbackViewer.Id, fallbackOrgCount));
            viewer = fallbackViewer;
          }
          else
          {
            this.LogWarning(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_NoFallbackViewerFetcherAvailable);
            this.CurrentUser.OnNext(null);
            return;
          }
        }

        var orgCount2 = viewer.Organizations?.Items?.Count ?? 0;
        this.LogInformation(string.Format(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_ViewerReceived, viewer.Id, orgCount2));
        this.CurrentUser.OnNext(viewer);
      }
      catch (OperationCanceledException)
      {
        // Cancellation leaves CurrentUser unchanged, unlike other errors, which publish null.
        this.LogInformation(MellatiaUserInfoService_RefreshCurrentUserInternalAsync_Refreshing_Canceled);
      }
      catch (Exception ex)
      {
        this.LogWarning(ex, MellatiaUserInfoService_RefreshCurrentUserInternalAsync_Refreshing_Error);
        // we stop sign-in user flow when user info request getting error
        this.CurrentUser.OnNext(null);
      }
    }

    private void OnOrganizationChanged(MellatiaOrganization? organization)
    {
      this.CurrentSelectedOrganization = organization;
    }

    private string? ReadSelectedOrganizationFromSettings()
    {
      return SettingsService.Instance.SelectedOrganization;
    }

    private void LogInformation(string message)
    {
      this.Logger?.LogInformation(message);
    }

    private void LogWarning(string message)
    {
      this.Logger?.LogWarning(message);
    }

    private void LogWarning(Exception ex, string message)
    {
      this.Logger?.LogWarning(ex, message);
    }

    private void LogError(Exception ex, string message)
    {
      this.Logger?.LogError(ex, message);
    }

    private readonly CancellationTokenSource lifetimeCts = new();
    private readonly CompositeDisposable disposables = new();
    private readonly Func<System.Threading.CancellationToken, Task<MellatiaViewer?>>? fallbackViewerFetcher;
    private readonly bool isMellatiaAuthMode;
    private readonly IMellatiaUserGraphqlService mellatiaUserGraphqlService;
    private readonly bool ownsUserGraphqlService;

    private Microsoft.Extensions.Logging.ILogger? logger;

    /// <summary>
    /// The logger is created on first use and then cached in the field.
    /// </summary>
    private Microsoft.Extensions.Logging.ILogger? Logger => this.logger ??= ElsaLogger.Instance.CreateLogger(nameof(MellatiaUserInfoService));

    private Task? backgroundRefreshTask;

        private readonly BehaviorSubject<string?> selectedOrganizationId;
        public BehaviorSubject<string?> SelectedOrganizationId => selectedOrganizationId;
        
        /// <summary>
        /// Starts at null, so subscribers see no user until a refresh publishes one.
        /// </summary>
        private readonly BehaviorSubject<MellatiaViewer?> currentUser = new(null);
    public BehaviorSubject<MellatiaViewer?> CurrentUser => currentUser;
    public Observable<MellatiaOrganization?> SelectedOrganization { get; }

    /// <summary>
    /// Updated by the constructor's subscription on each combined emission and cleared directly by
    /// ResetCurrentUser.
    /// </summary>
    public MellatiaOrganization? CurrentSelectedOrganization { get; private set; }
  }
}
