/*
 * Holds two reactive flags for auto-update. IsFeatureEnabled says whether the feature is allowed
 * at all, based on a force-disable switch and the licence features. IsEnabled says whether
 * auto-update is actually on, based on the saved setting. IsFeatureEnabled is computed at
 * construction and, when licence-key authentication is in use, computed again on each licence
 * status change. Later changes to it derive IsEnabled again through GetAutoUpdateValue, which may
 * write the setting and which only asks the user during construction.
 */
using Elsa.Authentication.LicenseKey;
using Elsa.Configuration;
using Elsa.Logging;
using Elsa.Models;
using Elsa.Settings.Services;
using Microsoft.Extensions.Logging;
using R3;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Elsa.AutoUpdate
{
   public class AutoUpdateSettingService : IDisposable
   {
      private readonly CompositeDisposable _subscription = new();
      private readonly BehaviorSubject<bool> _isEnabled;
      private readonly ILicenseKeyAuthenticationService _licenseKeyAuthenticationService;

      public BehaviorSubject<bool> IsFeatureEnabled;

      public AutoUpdateSettingService(bool forceDisabled, ILicenseKeyAuthenticationService licenseKeyAuthenticationService)
      {
         _licenseKeyAuthenticationService = licenseKeyAuthenticationService;
         // Without licence-key authentication the feature is allowed unless it is forced off; with
         // it, the licence features must also include EnableAutoUpdate.
         var isFeatureEnabled = !forceDisabled &&
                          (!licenseKeyAuthenticationService.IsLicenceKeyAuthenticationEnabled ||
                           _licenseKeyAuthenticationService.GetEnabledFeatures().Contains(Feature.EnableAutoUpdate));
         
         var isFeatureEnabledString = isFeatureEnabled ? "Enabled" : "Disabled";
         Logger?.LogInformation("Au Feature switch is " + isFeatureEnabledString);
         IsFeatureEnabled = new BehaviorSubject<bool>(isFeatureEnabled);

         if (!forceDisabled && licenseKeyAuthenticationService.IsLicenceKeyAuthenticationEnabled)
         {
            // Monitor LicenseKeyStatus
            var subscription = licenseKeyAuthenticationService.LicenseStatusSubject.Subscribe(state =>
            {
               // Only the Valid and NearExpired statuses keep the feature; any other status turns
               // it off whatever the feature list holds.
               var newState = state is LicenseStatus.Valid or LicenseStatus.NearExpired
                  ? licenseKeyAuthenticationService.GetEnabledFeatures().Contains(Feature.EnableAutoUpdate)
                  : false;
               Logger?.LogInformation($"Au Feature switch is {newState}");
               IsFeatureEnabled.OnNext(newState);
            });
            _subscription.Add(subscription);
         }

         // This is created after IsFeatureEnabled already holds its value, and this first
         // evaluation is the only one that can prompt the user.
         _isEnabled = new BehaviorSubject<bool>(GetAutoUpdateValue(true));
         // The subject replays its current value on subscribe, and Skip(1) drops that value, so
         // only later changes trigger a new evaluation. DistinctUntilChanged stops repeated
         // identical values from triggering it. Those later evaluations pass false, so they never
         // prompt.
         _subscription.Add(IsFeatureEnabled
            .DistinctUntilChanged()
            .Skip(1)
            .Subscribe(_ => { IsEnabled = GetAutoUpdateValue(false); }));
      }

      public Observable<bool> IsEnabledObservable => _isEnabled;

      private ILogger Logger => ElsaLogger.Instance.CreateLogger<AutoUpdateSettingService>();

      public bool IsEnabled
      {
         get                                                                                                                                             {
            return _isEnabled.Value;
         }
         // The private setter pushes to the subject, so IsEnabledObservable subscribers see every
         // assignment, repeated values included.
         private set => _isEnabled.OnNext(value);
      }

      public void Dispose()
      {
         _isEnabled.Dispose();
         IsFeatureEnabled.Dispose();
         _subscription.Dispose();
      }

      private bool GetAutoUpdateValue(bool firstTime)
      {
         // Order matters: a disallowed feature gives false, then the configuration override gives
         // true, then the saved setting is used. Asking the user or using a default happens only
         // when no value has been saved. Example: feature allowed, no override, setting null,
         // firstTime true gives the user's answer, which is also saved.
         if (!IsFeatureEnabled.Value) return false;
         if (FeatureConfiguration.AlwaysEnableAutoUpdate) return true;
         
         var result = GetAutoUpdateSettingValue();
         if (result.HasValue)
         {
            return result.Value;
         }

         if (firstTime)
         {
            bool wantsAutoUpdate = AskUserIfEnable();
            // The answer is saved so later runs read it from the setting and skip the prompt.
            SaveAutoUpdateEnabled(wantsAutoUpdate);
            return wantsAutoUpdate;
         }

         // When the feature changes and no value has been saved, auto-update is turned on and
         // saved without asking.
         SaveAutoUpdateEnabled(true);
         return true;
      }

      private void SaveAutoUpdateEnabled(bool enabled)
      {
         try
         {
            // A failed save is only logged, and the in-memory value stays as set even though it
            // was not stored.
            SettingsService.Instance.AutoUpdateEnabled = enabled;
         }
         catch (Exception e)
         {
            Logger?.LogWarning(e, "Failed to save auto update setting");
         }
      }

      /// <summary>
      /// Gets the autoUpdateEnabled setting
      /// </summary>
      /// <returns>Returns the setting value.</returns>
      private bool? GetAutoUpdateSettingValue()
      {
         
         return SettingsService.Instance.AutoUpdateEnabled;

      }

      private bool AskUserIfEnable()
      {
         // A blocking Yes/No dialog on the calling thread; any answer other than Yes counts as no.
         var result = MessageBox.Show("電子六法の自動更新機能が有効ではありません。新機能である自動更新を有効にしますか？", "自動更新機能を有効にしますか？",
            MessageBoxButtons.YesNo, MessageBoxIcon.Question);
         return result == DialogResult.Yes;
      }

      public void ToggleAutoUpdateEnabled()
      {
         // Toggling is refused while the feature is disallowed, so this path cannot turn IsEnabled
         // on then.
         if (IsFeatureEnabled.Value)
         {
            IsEnabled = !IsEnabled;
            SaveAutoUpdateEnabled(IsEnabled);
         }
         else
         {
            Logger?.LogError("Could not toggle auto update, is not enabled");
         }
      }

      public void DisableAutoUpdate()
      {
         // While the feature is disallowed, GetAutoUpdateValue has already set IsEnabled to false,
         // so there is nothing to change.
         if (!IsFeatureEnabled.Value)
         {
            return;
         }

         IsEnabled = false;
         SaveAutoUpdateEnabled(false);
      }
   }
}
