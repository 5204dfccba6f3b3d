using System.Collections.Generic;
using System.Linq;
using Elsa.Forms.VerticalMenu;
using Elsa.Models;
using Elsa.Plugins.LawNamePlugin;
using Elsa.Plugins.NotationUnifyPlugin;
using Elsa.Plugins.YoujiyougoPlugin;
using Xunit;
using WordApp = Microsoft.Office.Interop.Word;

namespace Elsa.Tests.Menus;

/// <summary>
/// The proofreading-assist drop-down of the vertical menu: its entries open the check panes, and
/// which sections it shows follows the licensed and the organisation's features.
/// </summary>
public class ProofreadingAssistMenuTests
{
    [Fact]
    public void ProofreadingAssistMenu_OpensEachChecksPaneOnTheMenusWindow()
    {
        var window = new WordApp.Application().Documents.Add().ActiveWindow;
        var youjiyougo = new YoujiyougoPlugin(null!, null!, null!);
        var notationUnify = new NotationUnifyPlugin(null!, null!, null!);
        var lawName = new LawNamePlugin(null!, null!, null!);
        var manager = new RecordingWebViewManager();
        var menu = new ProofreadingAssistDropdownMenuViewModel(manager, window, null!, null!, null!,
            new Feature[0], youjiyougo, notationUnify, lawName);

        foreach (var command in new[]
                 {
                     menu.DashboardHandler, menu.NotationVariationHandler, menu.CorrectionMissHandler,
                     menu.TerminologyErrorHandler, menu.TypoHandler, menu.LegalNameErrorHandler,
                     menu.DefinedTermsHandler, menu.UnusedDefinitionHandler, menu.ReferenceSectionsHandler,
                 })
        {
            command.Execute(null);
        }

        Assert.Equal(new[]
        {
            "OpenCheckTaskPane", "OpenOrthographicVariationTaskPane", "OpenMissedCorrectionTaskPane",
            "OpenYoujiyougoCheckTaskPane", "OpenNotationUnifyCheckTaskPane", "OpenLawNameCheckTaskPane",
            "OpenDefinitionTaskPane", "OpenUnusedDefinitionTaskPane", "OpenUnlinkedNumberingAnchorsTaskPane",
        }, manager.Calls.Select(c => c.Method));
        Assert.All(manager.Calls, c => Assert.Same(window, c.Arguments[0]));
        // The dashboard gets every plugin; each plugin check gets its own.
        Assert.Equal(new object[] { youjiyougo, notationUnify, lawName }, manager.Calls[0].Arguments.Skip(4));
        Assert.Same(youjiyougo, manager.Calls[3].Arguments[4]);
        Assert.Same(notationUnify, manager.Calls[4].Arguments[4]);
        Assert.Same(lawName, manager.Calls[5].Arguments[4]);
    }

    [Fact]
    public void ProofreadingAssistMenu_ShowsASectionOnlyForALicensedOrOrganisationFeature_AndAPluginCheckOnlyWithItsPlugin()
    {
        var manager = new RecordingWebViewManager();
        var menu = new ProofreadingAssistDropdownMenuViewModel(manager, null!, null!, null!, null!,
            new[] { Feature.DefinedTerm, Feature.Youjiyougo });
        var check = menu.CheckDropdownMenuViewModel;

        Assert.True(menu.IsDefinedTermsVisible);
        Assert.True(menu.IsDefinitionMenuVisible);
        Assert.False(menu.IsUnusedDefinitionVisible);
        Assert.False(menu.IsReferenceSectionsVisible);
        // Youjiyougo is licensed, but this menu has no Youjiyougo plugin: its entry stays hidden
        // and does nothing, and so the check section has nothing to show.
        Assert.False(check.IsTerminologyErrorVisible);
        Assert.False(menu.IsCheckMenuVisible);
        menu.TerminologyErrorHandler.Execute(null);
        Assert.Empty(manager.Calls);

        // An organisation with proofing assist active and reference articles cancelled.
        var announced = new List<string?>();
        menu.PropertyChanged += (_, e) => announced.Add(e.PropertyName);
        menu.SetOrganizationScopedFeatures(new MellatiaOrganization
        {
            Features =
            {
                new OrganizationFeature { Name = FeatureNames.ProofingAssist, Status = MellatiaOrganizationFeatureStatus.Active },
                new OrganizationFeature { Name = FeatureNames.ReferenceArticle, Status = MellatiaOrganizationFeatureStatus.Canceled },
            },
        });
        Assert.Equal(new[] { string.Empty }, announced);
        Assert.True(menu.IsUnusedDefinitionVisible);
        Assert.True(check.IsNotationVariationVisible);
        Assert.True(check.IsCorrectionMissVisible);
        Assert.True(menu.IsCheckMenuVisible);
        Assert.False(menu.IsReferenceSectionsVisible);

        // Leaving the organisation takes its features away again; the licensed ones stay.
        menu.SetOrganizationScopedFeatures(null);
        Assert.False(menu.IsUnusedDefinitionVisible);
        Assert.False(menu.IsCheckMenuVisible);
        Assert.True(menu.IsDefinedTermsVisible);
    }
}
