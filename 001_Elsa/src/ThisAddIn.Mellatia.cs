using System.Collections.Generic;
using System.Linq;
using Elsa.Configuration;
using Elsa.Logging;
using Elsa.Renderer;
using Elsa.Services;
using Elsa.Services.AlertService;
using Elsa.Services.DocumentChunkService;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.MellatiaSavedContextLoader;
using Elsa.Services.MellatiaSavedContextService;
using Microsoft.Office.Interop.Word;
using R3;

namespace Elsa;

/// <summary>
/// Mellatia mode (FeatureConfiguration.MellatiaAuthentication): the hidden web view that saves
/// documents in Mellatia and chunks them, the trial-ended alert and the saved contexts of the
/// documents that open.
/// </summary>
public partial class ThisAddIn
{
    /// <summary>
    /// In Mellatia mode: the hidden web view service (the save pane's requests and the windows'
    /// chunks go to it), the trial-ended alert following the selected organisation and the active
    /// window, and the saved-context loader run for each document that opens.
    /// </summary>
    private void StartMellatiaMode()
    {
        if (!FeatureConfiguration.MellatiaAuthentication)
            return;
        var tokenProvider = _authenticationService.GetTokenProvider();
        HiddenWebviewService.Instantiate(DocumentContext.GetActiveDocumentOperationService, MellatiaSavedContextService.GetInstance(),
            tokenProvider, _mellatiaUserInfoService);
        _subscriptions.Add(Disposable.Create(() => HiddenWebviewService.TryGetInstance()?.Dispose()));

        var notifier = new TrialEndedAlertNotifier(_settings, FeatureConfiguration.IsDevMode,
            ElsaLogger.Instance.CreateLogger(nameof(TrialEndedAlertNotifier)));
        _subscriptions.Add(_mellatiaUserInfoService.SelectedOrganization.Subscribe(organization => PostToUi(
            nameof(TrialEndedAlertNotifier), () => notifier.OnOrganizationChanged(organization, _appAdaptor.TryGetActiveWindow()))));
        IMellatiaSavedContextLoader loader = new MellatiaSavedContextLoader(tokenProvider);
        var events = (ApplicationEvents4_Event)Application;
        // Word raises DocumentChange when another document window becomes the active one.
        ApplicationEvents4_DocumentChangeEventHandler onWindowActivate = () => _catcher.Run(nameof(notifier.OnWindowActivate), () =>
        {
            if (_appAdaptor.TryGetActiveWindow() is { } window)
                notifier.OnWindowActivate(window);
        });
        ApplicationEvents4_DocumentOpenEventHandler onDocumentOpen = document => _catcher.Run(nameof(MellatiaSavedContextLoader),
            () => loader.LoadMellatiaSavedContextFromCustomXml(document, _mellatiaUserInfoService.CurrentSelectedOrganization?.Projects?.Items?
                .Select(project => project?.Id).ToList() ?? new List<string?>()));
        events.DocumentChange += onWindowActivate;
        events.DocumentOpen += onDocumentOpen;
        _subscriptions.Add(Disposable.Create(() =>
        {
            events.DocumentChange -= onWindowActivate;
            events.DocumentOpen -= onDocumentOpen;
        }));
    }

    /// <summary>
    /// In Mellatia mode, the window's chunk service, fed by the OOXML its renderer reads; null in
    /// the other editions.
    /// </summary>
    private IDocumentChunkService? StartDocumentChunkService(Window window, MellatiaRenderer renderer)
    {
        if (!FeatureConfiguration.MellatiaAuthentication)
            return null;
        var service = new DocumentChunkService(renderer.DocumentDataService.OOXmlService, window.Hwnd);
        service.Start();
        return service;
    }
}
