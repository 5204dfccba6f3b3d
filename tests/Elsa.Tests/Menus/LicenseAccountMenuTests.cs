using System;
using System.Collections.Generic;
using Elsa.Forms.Settings;
using Elsa.Forms.VerticalMenu;
using Xunit;

namespace Elsa.Tests.Menus;

/// <summary>
/// The licence entry of the vertical menu (licence-key mode).
/// </summary>
public class LicenseAccountMenuTests
{
    [Fact]
    public void LicenceMenu_ShowsNoExpiryUntilALicenceIsRead_AndTheNewExpiryAfterRefresh()
    {
        DateTime? expiration = null;
        // The lambda captures the local, so assigning expiration below changes what Refresh reads.
        var viewModel = new LicenseAccountMenuViewModel(() => expiration, () => { });
        var prefix = LocalizationResources.GlobalStrings.VerticalMenu_License_ExpirationPrefix;
        Assert.Equal(prefix + LocalizationResources.GlobalResources.Na, viewModel.ExpirationText);

        var changed = new List<string?>();
        viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        expiration = new DateTime(2027, 1, 5);
        viewModel.Refresh();

        // The expected text uses the same format string; 5 Jan 2027 reads "Jan 05, 2027" in an
        // English culture.
        Assert.Equal(prefix + expiration.Value.ToString("MMM dd, yyyy"), viewModel.ExpirationText);
        // Exactly one notification, and only for ExpirationText.
        Assert.Equal(new[] { nameof(LicenseAccountMenuViewModel.ExpirationText) }, changed);

        // An unchanged expiry announces nothing.
        viewModel.Refresh();
        // Still one entry: the second Refresh raised nothing.
        Assert.Single(changed);
    }
}
