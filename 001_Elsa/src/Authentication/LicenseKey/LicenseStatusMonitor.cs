using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using R3;

namespace Elsa.Authentication.LicenseKey;

/// <summary>
/// Background service which monitors the license key and updates the status.
/// </summary>
public class LicenseStatusMonitor : IAsyncDisposable
{
    private readonly ILogger? _logger = Logging.ElsaLogger.Instance.CreateLogger<LicenseStatusMonitor>();
    /// <summary>
    /// Window before expiry that counts as near-expired. With expiry on day 100, the status is
    /// NearExpired from day 70 on and Expired after day 100.
    /// </summary>
    private static readonly TimeSpan s_nearExpirationDays = TimeSpan.FromDays(30);
    private readonly ILicenseKeyProvider _licenseKeyProvider;
    private CancellationTokenSource _cancellationTokenSource;
    private Task? _task;

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseStatusMonitor"/> class.
    /// </summary>
    public LicenseStatusMonitor(
        ILicenseKeyProvider licenseKeyProvider, Observable<bool> licenseKeyStoredEvent)
    {
        _licenseKeyProvider = licenseKeyProvider;
        _cancellationTokenSource = new CancellationTokenSource();
        _task = null;
        // Seeded with the status at construction, so a subscriber gets a value as soon as it
        // subscribes.
        LicenseStatusSubject = new BehaviorSubject<LicenseStatus>(ComputeCurrentStatus());
        licenseKeyStoredEvent.SubscribeAwait(async (isStored, token) =>
        {
            // Cancel any currently running monitoring task.
            _cancellationTokenSource.Cancel();
            // Wait until it's done.
            if (_task != null)
                await _task;
            // Update the current status.
            LicenseStatusSubject.OnNext(ComputeCurrentStatus());

            // In case the license key was stored, monitor the license expiration.
            if (isStored)
            {
                // The previous source has been cancelled and a cancelled token cannot be reset, so
                // each new monitoring run needs a fresh source.
                _cancellationTokenSource = new CancellationTokenSource();
                StartMonitorAsync(_cancellationTokenSource.Token);
            }
        });
        // Push the initial status.
        LicenseStatusSubject.OnNext(ComputeCurrentStatus());
        // Monitor the license expiration if the license key is stored.
        StartMonitorAsync(_cancellationTokenSource.Token);
    }

    /// <summary>
    /// Gets the observable which emits the current license status.
    /// </summary>
    public BehaviorSubject<LicenseStatus> LicenseStatusSubject { get; }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // Cancel the monitoring task.
        _cancellationTokenSource.Cancel();
        // The task is awaited before it is disposed, and the token source is disposed only after
        // the task stops using its token.
        if (_task != null)
        {
            await _task;
            await DisposeIfNeed(_task);
        }
        await DisposeIfNeed(_cancellationTokenSource);
        await DisposeIfNeed(LicenseStatusSubject);
    }

    /// <summary>
    /// Expired is tested before near-expiry because an expired licence also falls inside the 30-day
    /// window.
    /// </summary>
    private LicenseStatus ComputeCurrentStatus()
    {
        var claimInfo = _licenseKeyProvider.GetLicenseKeyInfo()?.GetLicenseKeyClaimInfo();
        // No license key is stored.
        if (claimInfo == null)
            return LicenseStatus.NotAvailable;
        var currentTime = DateTime.UtcNow;
        // Already expired?
        if (currentTime > claimInfo.Expiration)
            return LicenseStatus.Expired;
        // Near expiration?
        if (currentTime > claimInfo.Expiration - s_nearExpirationDays)
            return LicenseStatus.NearExpired;
        return LicenseStatus.Valid;
    }

    /// <summary>
    /// Starts monitoring license expiration in background.
    /// </summary>
    public void StartMonitorAsync(CancellationToken token)
    {
        // Kept in _task so the key-stored handler and DisposeAsync can cancel this run and await
        // it before the next step.
        _task = Task.Run(async () =>
        {
            // A cancelled Task.Delay ends the run quietly. Other errors are only logged, so the
            // run never sets a status after a failure.
            try
            {
                var claimInfo = _licenseKeyProvider.GetLicenseKeyInfo()?.GetLicenseKeyClaimInfo();
                // No license key is stored.
                if (claimInfo == null)
                {
                    LicenseStatusSubject.OnNext(LicenseStatus.NotAvailable);
                    return;
                }
                // Wait until the license key expires soon.
                if (LicenseStatusSubject.Value == LicenseStatus.Valid)
                {
                    var currentTime = DateTime.UtcNow;
                    // With expiry 40 days away this waits 10 days. With expiry 20 days away the
                    // value is negative, so NearExpired is emitted at once.
                    var remainingUntilNearExpiration = claimInfo.Expiration - s_nearExpirationDays - currentTime;
                    // Wait only if the remaining time is positive.
                    if (remainingUntilNearExpiration > TimeSpan.Zero)
                        await Task.Delay(remainingUntilNearExpiration, token);
                    // Now the license key is near to the expiration.
                    LicenseStatusSubject.OnNext(LicenseStatus.NearExpired);
                }
                // Wait until the license key expires.
                if (LicenseStatusSubject.Value == LicenseStatus.NearExpired)
                {
                    // Also reached straight after the NearExpired emitted above, so a Valid
                    // licence goes through both waits in one run.
                    var currentTime = DateTime.UtcNow;
                    var remainingUntilExpiration = claimInfo.Expiration - currentTime;
                    // Wait only if the remaining time is positive.
                    if (remainingUntilExpiration > TimeSpan.Zero)
                        await Task.Delay(remainingUntilExpiration, token);
                    // Now the license key has expired.
                    LicenseStatusSubject.OnNext(LicenseStatus.Expired);
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore.
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to monitor the license status");
            }
        }, token);
    }

    /// <summary>
    /// Disposes the resource asynchronously if it supports it, otherwise synchronously.
    /// </summary>
    internal static async ValueTask DisposeIfNeed(IDisposable resource)
    {
        if (resource is IAsyncDisposable asyncDisposable)
            await asyncDisposable.DisposeAsync();
        else
            resource.Dispose();
    }
}
