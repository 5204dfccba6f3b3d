/*
 * Serves as the COM-visible callback target for this add-in's Office ribbon: GetCustomUI hands
 * Office the ribbon XML read from an embedded resource, Ribbon_Load keeps the IRibbonUI handle,
 * and Office then calls the public getters and handlers by name. Getters build labels, images,
 * visibility and enabled states from ThisAddIn.Instance, FeatureConfiguration flags and a few
 * fields held here: the last license status, whether the auto-update feature is on, and the time
 * of the last accepted add-in toggle. Most click handlers report the control through TrackMenu and
 * do their work inside the shared ExceptionCatcher, usually by finding the active window and
 * asking the WebViewManagerService to open a form or task pane. Whenever state that a getter reads
 * changes, the matching control id is invalidated so Office calls that getter again; before
 * Ribbon_Load has run, every invalidation is skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Elsa.Analytics;
using Elsa.Authentication.LicenseKey;
using Elsa.Configuration;
using Elsa.Core.Resources;
using Elsa.Forms.BaseWebViewForm;
using Elsa.Forms.WelcomeForm;
using Elsa.Lib;
using Elsa.Logging;
using Elsa.Plugins.Hlink;
using Elsa.Plugins.NumberingPlugin;
using Elsa.Properties;
using Elsa.Renderer;
using Elsa.Services.AddinServices;
using Elsa.Services.DocumentOperationService;
using Elsa.Services.ElsaServer;
using Elsa.Services.LintService;
using Elsa.Services.SelectionHistoryService;
using Elsa.Services.SharePointIntegrationService;
using Elsa.Services.VirtualDocumentService;
using Elsa.Services.WebViewManager;
using Elsa.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using stdole;
using Resources = Elsa.Core.Resources.Resources;

namespace Elsa;

/// <summary>
/// Office reaches this object and its callbacks through COM, so the class has to stay COM-visible.
/// Its public callback signatures (IRibbonControl first, plus bool isPressed for toggles) must keep
/// matching what Office passes.
/// </summary>
[ComVisible(true)]
public class Ribbon : IRibbonExtensibility
{
    /// <summary>
    /// Set only in Ribbon_Load and never disposed here. Every InvalidateControl in the class goes
    /// through ?., so calls made before the load callback do nothing.
    /// </summary>
    [SuppressMessage("Usage", "CA2213:Disposable fields should be disposed")]
    private IRibbonUI _ribbon;

    /// <summary>
    /// Debounce window in seconds for OnCheckBoxAddinStatusAction, compared against the time since
    /// the last accepted toggle.
    /// </summary>
    private const double InvokeGuardSeconds = 1.0;

    // 例外集約ユーティリティ
    private readonly Lib.ExceptionCatcher _catcher;

    // 自動更新フィーチャーのトグル状態
    private bool _autoUpdatedFeatureEnabled;

    // アドインの有効化/無効化トグルの連打防止用タイムスタンプ
    private DateTime _lastToggleTimeUtc;

    // LicenseStatus
    private LicenseStatus? _licenseStatus;

    /// <summary>
    /// Construction runs ThisAddIn.GetAppSettings for its effect and discards the result, then
    /// creates the exception catcher that all callbacks share. The license status starts null and
    /// the auto-update feature flag starts false, so the license alert and the auto-update checkbox
    /// both begin hidden.
    /// </summary>
    public Ribbon()
    {
        // MinValue makes the first interval measured in OnCheckBoxAddinStatusAction enormous, so
        // the very first toggle is never debounced.
        _lastToggleTimeUtc = DateTime.MinValue;
        ThisAddIn.GetAppSettings();
        _catcher = new Lib.ExceptionCatcher();
    }

    /// <summary>
    /// CreateLogger is called again on every access rather than being stored in a field. Callers
    /// still use ?. on the result.
    /// </summary>
    private ILogger Logger => ElsaLogger.Instance.CreateLogger(nameof(Ribbon));

    /// <summary>
    /// WebViewManagerServiceのインスタンスを取得
    /// </summary>
    private IWebViewManagerService? WebViewManagerService => ThisAddIn.Instance?.GetAddinServices()?.WebViewManagerService;

    /// <summary>
    /// ribbonID is ignored: the same XML is returned for every request, or null when no embedded
    /// resource matches the configured name.
    /// </summary>
    public string GetCustomUI(string ribbonID)
    {
        // ビルドタイムに書き込まれたリソース名を取得する
        return GetResource(Resources.RibbonResourceName);
    }

    /// <summary>
    /// Scans the assembly's manifest resource names in order and returns the full text of the first
    /// one that matches, or null if none does.
    /// </summary>
    private static string GetResource(string resourceName)
    {
        // アセンブリ参照を取得する
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var asm_resources = assembly.GetManifestResourceNames();
        // OrdinalIgnoreCase means the configured name and the embedded name only have to agree up
        // to letter case.
        for (var i = 0; i < asm_resources.Length; ++i)
            // リソース名が一致しているかを判定し、一致している場合はリソースデータを返して終了
            if (string.Compare(resourceName, asm_resources[i], StringComparison.OrdinalIgnoreCase) == 0)
                using (var resourceReader = new StreamReader(assembly.GetManifestResourceStream(asm_resources[i])!))
                {
                    if (resourceReader != null)
                        return resourceReader.ReadToEnd();
                }

        // Reached when no resource name matched. GetCustomUI passes this null straight on to
        // Office.
        return null;
    }

    /// <summary>
    /// Office invokes this once the custom UI is loaded. From then on the stored handle lets the
    /// methods below force Office to re-query any getter by control id.
    /// </summary>
    public void Ribbon_Load(IRibbonUI ribbonUI)
    {
        _ribbon = ribbonUI;
    }

    /// <summary>
    ///     リボンの部品の状態を更新する
    /// </summary>
    public void InvalidateControl(string controlId)
    {
        // Public hook for other code to refresh one control after it changes state that the
        // control's getter reads.
        _ribbon?.InvalidateControl(controlId);
    }

    /// <summary>
    ///     アドインを有効化 / 無効化したとき
    /// </summary>
    public void OnAddinEnabledChanged()
    {
        // Each of these ids has an image, enabled state or label that depends on AddinActive. A
        // newly added control gated on activation needs its id listed here, or it keeps its old
        // state until Office re-queries it for some other reason.
        _ribbon?.InvalidateControl("btnBackstageActivate");
        _ribbon?.InvalidateControl("button1");
        _ribbon?.InvalidateControl("btnRefresh");
        _ribbon?.InvalidateControl("btnSupportSite");
        _ribbon?.InvalidateControl("btnPrivacyPolicy");
        _ribbon?.InvalidateControl("btnOpenZenlalioMacro");
        _ribbon?.InvalidateControl("btnOpenHlinkTaskPane");
        _ribbon?.InvalidateControl("btnOpenSharePointTaskPane");
        _ribbon?.InvalidateControl("btnOpenEldaTaskPane");
        _ribbon?.InvalidateControl("btnOpenD31LawTaskPane");
        _ribbon?.InvalidateControl("btnOpenPassiveVoiceTaskPane");
        _ribbon?.InvalidateControl("btnOpenStyleProofreadingTaskPane");
        _ribbon?.InvalidateControl("btnOpenPasswordListForm");
        _ribbon?.InvalidateControl("btnOpenNumberingSequenceCheckTaskPane");
        _ribbon?.InvalidateControl("btnOpenTeamCommentTaskPane");
        _ribbon?.InvalidateControl("btnOpenBoxTaskPane");
        _ribbon?.InvalidateControl("btnOpenManual");
        _ribbon?.InvalidateControl("btnOpenNotebookTaskPane");

        var service = ThisAddIn.Instance;
        // The != true test treats a missing add-in instance the same as an inactive one. In both
        // cases every open form and task pane is closed after the controls are invalidated.
        if (service?.AddinActive != true) CloseAllForms();
    }

    /// <summary>
    /// 開いているフォーム・タスクペインをすべて閉じる
    /// </summary>
    private void CloseAllForms()
    {
        // Returns early without closing anything when either the add-in instance or its
        // WebViewManagerService is unavailable.
        _catcher.Run(nameof(CloseAllForms), () =>
        {
            var addIn = ThisAddIn.Instance;
            var webViewManagerService = addIn?.GetAddinServices()?.WebViewManagerService;
            if (addIn == null || webViewManagerService == null) return;

            try
            {
                // TryGetActiveWindow can return null, and that null is passed on to CloseAllForms
                // unchanged.
                var window = addIn.GetAppAdaptor()?.TryGetActiveWindow();
                webViewManagerService.CloseAllForms(window);
            }
            catch (COMException)
            {
                // If reading the active window throws a COMException, the close is retried with no
                // window, so the forms are still closed.
                webViewManagerService.CloseAllForms(null);
            }
        });
    }

    public void InvalidateAutoUpdate()
    {
        // Forces Office to call GetAutoUpdateEnabled and GetCheckBoxAutoUpdateVisible again for
        // the auto-update toggle.
        _ribbon?.InvalidateControl("autoUpdateToggleButton");
    }

    /// <summary>
    /// リボン操作の使用状況を送信します。
    /// </summary>
    private static void TrackMenu(IRibbonControl control, string? attributes = null)
    {
        // The bare catch swallows every exception, so a telemetry failure can never stop the click
        // handler that called TrackMenu.
        try
        {
            // A null Id becomes an empty string, which then counts as the ELDA tab because it does
            // not start with "b".
            var controlId = control.Id ?? string.Empty;
            // The tab is chosen only by a case-sensitive leading "b". For example, "btnRefresh" is
            // reported as ELSA, while "checkBoxOfflineMode" and "autoUpdateToggleButton" are
            // reported as ELDA.
            var tabKind = controlId.StartsWith("b", StringComparison.Ordinal) ? "ELSA" : "ELDA";
            var feature = ResolveFeature(controlId);
            // attributes is passed through unchanged. The toggle handlers use it to send the
            // pressed state.
            GaUiEventTracker.TrackMenuClick(tabKind, feature, controlId, attributes);
        }
        catch
        {
            // リボン操作の計測で業務処理を止めない。
        }
    }

    /// <summary>
    /// Maps a control id to the feature or command name sent to analytics.
    /// </summary>
    private static string ResolveFeature(string controlId)
    {
        // The two prefix checks run before the switch, so any id beginning with "btnOpenD31Law" or
        // "btnOpenSharePoint" is reported under its feature name.
        if (controlId.StartsWith("btnOpenD31Law", StringComparison.Ordinal)) return GaFeatureNames.D1Law;
        if (controlId.StartsWith("btnOpenSharePoint", StringComparison.Ordinal)) return GaFeatureNames.SharePoint;
        // Unlisted ids fall through to the default arm and are reported under their raw id. A new
        // control is still tracked before it gets an entry here.
        return controlId switch
        {
            "btnBackstageActivate" or "button1" => GaCommandNames.ToggleAddin,
            "btnBetaFeatureGuide" => GaCommandNames.OpenBetaFeatureGuide,
            "btnHelpSupport" => GaCommandNames.OpenHelpSupport,
            "btnOpenManualPdf" => GaCommandNames.OpenManualPdf,
            "btnMarketplace" => GaCommandNames.OpenMarketplace,
            "btnRefresh" => GaCommandNames.RefreshToken,
            "autoUpdateToggleButton" => GaCommandNames.ToggleAutoUpdate,
            "btnUpdateAvailable" => GaCommandNames.OpenUpdate,
            "btnPrivacyPolicy" => GaCommandNames.OpenPrivacyPolicy,
            "btnOpenNotebookTaskPane" => GaCommandNames.OpenNotebook,
            "btnOpenManual" => GaCommandNames.OpenManual,
            "btnSupportSite" => GaCommandNames.OpenSupportSite,
            "btnLicenseKeyInput" => GaCommandNames.OpenLicenseKeyInput,
            "btnLogout" => GaCommandNames.Logout,
            "btnOpenZenlalioMacro" => GaCommandNames.OpenZenlalioMacro,
            "buttonMonitoringSettings" => GaCommandNames.OpenMonitoringSettings,
            "btnOpenHlinkTaskPane" => GaCommandNames.OpenHlink,
            "btnOpenStyleProofreadingTaskPane" => GaCommandNames.OpenStyleProofreading,
            "btnOpenSharePointTaskPane" => GaCommandNames.OpenSharePoint,
            "btnOpenPasswordListForm" => GaCommandNames.OpenPasswordList,
            "btnOpenNumberingSequenceCheckTaskPane" => GaCommandNames.OpenNumberingSequenceCheck,
            "btnOpenEldaTaskPane" => GaCommandNames.OpenElda,
            "btnOpenD31LawTaskPane" => GaCommandNames.OpenD31Law,
            "btnOpenPassiveVoiceTaskPane" => GaCommandNames.OpenPassiveVoice,
            "btnLicenseKeyManagement" => GaCommandNames.OpenLicenseKeyManagement,
            "checkBoxOfflineMode" => GaCommandNames.ToggleOfflineMode,
            "checkBoxAutoRenumberReferences" => GaCommandNames.ToggleAutoRenumberReferences,
            "btnOpenBoxTaskPane" => GaCommandNames.OpenBox,
            "btnSimilaritySearchSmoke" => GaCommandNames.OpenSimilaritySearch,
            "btnShowWelcomePage" => GaCommandNames.ShowWelcomePage,
            "displayOverlayToggleButton" => GaCommandNames.ToggleOverlay,
            _ => controlId
        };
    }

    /// <summary>
    /// ライセンス状態更新
    /// </summary>
    /// <param name="status">ライセンス状態</param>
    public void OnLicenseKeyStatusUpdate(LicenseStatus status)
    {
        // The status is stored before the invalidation so that GetLicenseAlert and
        // GetLicenseAlertVisible read the new value when Office re-queries.
        _licenseStatus = status;
        // The refresh itself only invalidates "stateLbl01"; the label's text and visibility are
        // worked out later in the getters.
        _catcher.Run(nameof(OnLicenseKeyStatusUpdate), RefleshLicenseStatus);
    }

    /// <summary>
    /// バックステージメニュー表示時の処理
    /// </summary>
    public void OnBackstageMenuShow(object contextObject)
    {
        // Forwards straight to ThisAddIn with no null check and without the catcher. The context
        // object Office passes is not used.
        ThisAddIn.Instance.OnBackstageMenuShow();
    }

    /// <summary>
    /// バックステージメニュー非表示時の処理
    /// </summary>
    public void OnBackstageMenuHide(object contextObject)
    {
        // Mirrors OnBackstageMenuShow for the hide event.
        ThisAddIn.Instance.OnBackstageMenuHide();
    }

    /// <summary>
    /// 実験機能グループの表示/非表示を制御するメソッド
    /// </summary>
    public bool GetIsExperimentalVisible(IRibbonControl control)
    {
        // The experimental group is always hidden, whatever the configuration.
        return false;
    }

    /// <summary>
    /// ローグ認証URLを開くボタンの表示/非表示を制御するメソッド
    /// </summary>
    public bool GetMellatiaAuthenticationVisible(IRibbonControl control)
    {
        // The Mellatia sign-in button needs Mellatia mode and dev mode together.
        return FeatureConfiguration.MellatiaAuthentication && FeatureConfiguration.IsDevMode;
    }

    /// <summary>
    ///     アドイン表示名を制御
    /// </summary>
    /// <param name="control">IRibbonControl必須引数（内部的に必須であるため）</param>
    /// <returns></returns>
    public string GetTabLabel(IRibbonControl control)
    {
        // TabLabelを返却
        return FeatureConfiguration.TabLabel;
    }

    /// <summary>
    ///     アドインアイコンを制御
    /// </summary>
    /// <param name="control">IRibbonControl必須引数（内部的に必須であるため）</param>
    /// <returns></returns>
    public IPictureDisp? GetImage(IRibbonControl control)
    {
        // Stays null for any control that none of the branches below matches, so Office shows no
        // custom image for it. It is also null if the lambda throws.
        IPictureDisp? returnValue = null;
        // The branches are tested in order: id lists come before the Tag check, so an activation
        // button that also carries the license tag still gets the active or disabled icon.
        _catcher.Run(nameof(GetImage), () =>
        {
            // These four buttons open external pages and share the external-link icon.
            if (control.Id is "btnHelpSupport" or "btnBetaFeatureGuide" or "btnOpenManualPdf" or "btnMarketplace")
            {
                var pImage =
                    Properties.Resources.iconExternal_Image;
                returnValue = PictureConverter.ToPictureDisp(pImage);
            }
            else if (control.Id is "btnBackstageActivate" or "button1")
            {
                // Goes through GetAddinActive, which has its own catcher. If reading the add-in
                // state fails, the button shows the disabled icon.
                var isActive = GetAddinActive(control);
                Bitmap b;
                // Two flags pick one of four icons. The authentication mode selects the Mellatia
                // or the Melsanix pair, and activity selects the normal or the disabled member of
                // that pair.
                if (FeatureConfiguration.MellatiaAuthentication)
                {
                    // mellatia: light icon
                    b = isActive ? Properties.Resources.iconMellatia_Image : Properties.Resources.iconMellatiaDisabled_Image;
                }
                else
                {
                    // eld: light icon
                    b = isActive ? Properties.Resources.iconMelsanix_Image : Properties.Resources.iconMelsanixDisabled_Image;
                }

                // Office needs an IPictureDisp rather than a Bitmap, so every branch converts
                // through PictureConverter.
                returnValue = PictureConverter.ToPictureDisp(b);
            }
            else if (string.Equals(control.Tag, LicenseTags.MenuGroup, StringComparison.Ordinal))
            {
                // LICENSE タブ用アイコン（ライセンス方式）: ローグ構成の light 版を流用
                returnValue = PictureConverter.ToPictureDisp(Properties.Resources.iconMellatia_Image);
            }
            else if (control.Id == "btnRefresh")
            {
                // 再読込ボタン用アイコン（常に light 版）
                var bmp = Properties.Resources.iconRefresh_Image;
                returnValue = PictureConverter.ToPictureDisp(bmp);
            }
            else if (control.Id == "btnOpenManual")
            {
                // マニュアルボタン用アイコン（常に light 版）
                var bmp = Properties.Resources.iconHelpCircle_Image;
                returnValue = PictureConverter.ToPictureDisp(bmp);
            }
        });

        // Returned after Run so that a failed conversion still yields null and not an exception.
        return returnValue;
    }

    /// <summary>
    ///     アドアイン起動ボタンのスタイルを制御
    /// </summary>
    /// <param name="control">IRibbonControl必須引数（内部的に必須であるため）</param>
    /// <returns></returns>
    public string GetButtonStyle(IRibbonControl control)
    {
        // Normal is kept if the lambda fails before it assigns anything.
        var style = RibbonButtonStyles.Normal;
        _catcher.Run(nameof(GetButtonStyle), () =>
        {
            // Only btnBackstageActivate switches between Toggle and ToggleOff. button1 shares its
            // image logic in GetImage but always gets Normal here.
            if (control.Id == "btnBackstageActivate")
            {
                // アドインが有効化されているか確認
                if (GetAddinActive(control))
                    style = RibbonButtonStyles.Toggle;
                else
                    style = RibbonButtonStyles.ToggleOff;
            }
            else
            {
                style = RibbonButtonStyles.Normal;
            }
        });

        // The style value comes from RibbonButtonStyles and is returned to Office as a string.
        return style;
    }

    /// <summary>
    /// TrackMenu runs before and outside the catcher. Opening the support URL is the only work done
    /// inside Run.
    /// </summary>
    public void OnBtnSupportSiteClick(IRibbonControl control)
    {
        TrackMenu(control);
        _catcher.Run(nameof(OnBtnSupportSiteClick),
            () => Process.Start(Properties.Resources.urlSupportSite));
    }

    /// <summary>
    /// プライバシーポリシー（OCA 表示確認機能）の案内ページを開く。
    /// </summary>
    public void OnBtnPrivacyPolicyClick(IRibbonControl control)
    {
        TrackMenu(control);
        // Same pattern as the support-site button, with the privacy-policy URL resource.
        _catcher.Run(nameof(OnBtnPrivacyPolicyClick),
            () => Process.Start(Properties.Resources.urlPrivacyPolicy));
    }

    /// <summary>
    /// Most handlers wrap their work in the catcher; this one runs without it, so a missing PDF
    /// resource raises FileNotFoundException to Office.
    /// </summary>
    public void OnBtnOpenManualClick(IRibbonControl control)
    {
        TrackMenu(control);

        // Outside both Mellatia and licence-key modes, the manual button opens the support site
        // instead of the embedded PDF.
        if (!FeatureConfiguration.MellatiaAuthentication && !FeatureConfiguration.UseLicenseKey)
        {
            // UseShellExecute hands the URL to the shell, which opens it in the user's default
            // browser.
            Process.Start(new ProcessStartInfo(Properties.Resources.urlSupportSite) { UseShellExecute = true });
        }
        else
        {
            // Whenever either authentication flag is set, the manual comes from the embedded PDF
            // whose resource name is Resources.PdfFileName. It is written to a temp file named
            // with a new GUID, so each click creates a separate file.
            var resourceName = Resources.PdfFileName;

            // 一時フォルダにPDFファイルを作成
            var tempFilePath = Path.Combine(Path.GetTempPath(), $"Elsa_Manual_{Guid.NewGuid()}.pdf");

            // リソースからPDFファイルを読み込んで一時フォルダに保存
            using (var resourceStream =
                System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // GetManifestResourceStream returns null when no resource has that exact name, and
                // that case is turned into an explicit exception.
                if (resourceStream == null)
                {
                    throw new FileNotFoundException("Embedded resource not found: " + resourceName);
                }

                // The using declaration closes the file stream when this block ends, before the
                // outer resource stream and before the viewer is started, so the PDF is fully
                // written when it is opened.
                using var fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write);
                resourceStream.CopyTo(fileStream);
            }

            // 作成したPDFファイルを開く
            Process.Start(new ProcessStartInfo(tempFilePath) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// Visible only when neither Mellatia authentication nor license-key mode is on.
    /// </summary>
    public bool GetBtnMarketplaceVisible(IRibbonControl control)
    {
        // Hidden in Mellatia and licence-key modes, matching the beta group's visibility rule below.
        if (FeatureConfiguration.MellatiaAuthentication || FeatureConfiguration.UseLicenseKey)
            return false;

        return true;
    }

    /// <summary>
    /// Here TrackMenu runs inside the catcher, together with opening the marketplace URL.
    /// </summary>
    public void OnBtnMarketplaceClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnMarketplaceClick), () =>
        {
            TrackMenu(control);
            Process.Start(Resources.urlAiLegalMarketplace);
        });
    }

    public bool GetBetaFeatureGroupVisible(IRibbonControl control)
    {
        // Same rule as GetBtnMarketplaceVisible: hidden in both Mellatia and license-key modes.
        return !FeatureConfiguration.MellatiaAuthentication && !FeatureConfiguration.UseLicenseKey;
    }

    public void OnBtnBetaFeatureGuideClick(IRibbonControl control)
    {
        // The window-based open handlers below follow one shape: record the click, get the active
        // window, log a warning and stop if there is none, otherwise ask the WebViewManagerService
        // to open a form, and log COMExceptions as warnings.
        _catcher.Run(nameof(OnBtnBetaFeatureGuideClick), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用して改良版を呼び出し
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                // A null active window is logged with the same message as a COM failure, so the
                // log does not tell the two causes apart.
                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogBetaFormActivationFailed);
                    return;
                }

                // The form is opened against the active window, and does nothing if the
                // WebViewManagerService is unavailable.
                WebViewManagerService?.OpenBetaFeatureForm(window);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogBetaFormActivationFailed);
            }
        });
    }

    /// <summary>
    /// マクロ起動ボタンの有効/無効を制御するメソッド
    /// アドイン有効化 かつ チーム組織が選択済み の場合のみ有効
    /// </summary>
    public bool GetZenlalioMacroButtonEnabled(IRibbonControl control)
    {
        var enabled = false;
        _catcher.Run(nameof(GetZenlalioMacroButtonEnabled), () =>
        {
            var addin = ThisAddIn.Instance;
            // The property pattern gives false when Instance is null. Both AddinActive and
            // IsTeamOrganizationSelected must be true to enable the button.
            enabled = addin is { AddinActive: true, IsTeamOrganizationSelected: true };
        });

        // Stays false if reading the add-in state throws inside the catcher.
        return enabled;
    }

    /// <summary>
    /// マクロメニューを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenZenlalioMacroClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenZenlalioMacroClick), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogZenlalioMacroOpenFailed);
                    return;
                }

                // Opens the macro menu task pane for the active window. The enabled rule in
                // GetZenlalioMacroButtonEnabled is not re-checked here.
                WebViewManagerService?.OpenZenlalioMacroMenuTaskPane(window);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogZenlalioMacroOpenFailed);
            }
        });
    }

    /// <summary>
    /// アクティブウィンドウの状態を強制的に再読込する
    /// </summary>
    public void OnBtnForceReloadClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnForceReloadClick), () =>
        {
            TrackMenu(control);
            try
            {
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                // Without an active window the click is tracked but nothing is reloaded, and
                // nothing is logged.
                if (window != null)
                {
                    // ReloadState receives the window itself, so only that window's state is
                    // reloaded.
                    ThisAddIn.Instance.ReloadState(window);
                    // The Document property is read and its value discarded. Any COMException from
                    // the reload or this read is swallowed without logging by the empty catch
                    // below.
                    _ = window.Document;
                }
            }
            catch (COMException)
            {
            }
        });
    }

    /// <summary>
    /// RibbonAboutGroupラベルに表示するテキストを取得するメソッド
    /// </summary>
    public string GetAboutLabel(IRibbonControl control)
    {
        // Concatenates the add-in name, one space, the version from ThisAddIn.GetAppVersion and a
        // suffix resource. For example, a name "A", a version "1.2.0" and a suffix " info" give "A
        // 1.2.0 info".
        return $"{ResourceStrings.AddinName} {ThisAddIn.GetAppVersion()}{ResourceStrings.GroupLabelSuffix}";
    }

    /// <summary>
    /// ハイパーリンクタスクペインを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenHlinkTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenHlinkTaskPane), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogHlinkOpenFailed);
                    return;
                }

                // ハイパーリンクタスクペインの開始
                var webViewManagerService = WebViewManagerService;
                // The plugin and the document service both come from the renderer of the active
                // window. While no renderer exists, both stay null.
                var renderer = ThisAddIn.Instance.GetAddinServices()?.ActiveWindowRenderer;
                var hlinkPlugin = renderer?.HlinkPlugin;
                var documentOperationService = renderer?.DocumentOperationService;

                // If any of the three dependencies is missing, no pane opens and no warning is
                // logged, unlike the null-window case above.
                if (hlinkPlugin != null && documentOperationService != null && webViewManagerService != null)
                {
                    webViewManagerService.OpenHlinkTaskPane(window, hlinkPlugin, documentOperationService);
                }
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogHlinkOpenFailed);
            }
        });
    }

    /// <summary>
    /// SharePoint統合タスクペインを開く
    /// </summary>
    /// <param name="control">リボンコントロール</param>
    public void OnBtnOpenSharePointTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenSharePointTaskPane), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogSharePointOpenFailed);
                    return;
                }

                // SharePointIntegrationServiceを取得
                var sharePointService = ThisAddIn.Instance.GetAddinServices()?.SharePointIntegrationService;
                // A missing SharePoint integration service gets its own warning, separate from the
                // window failure message.
                if (sharePointService == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogNoSharePointService);
                    return;
                }

                // SharePointタスクペインの開始
                var webViewManagerService = WebViewManagerService;
                if (webViewManagerService != null)
                {
                    // The SharePoint service is passed into the pane together with the window.
                    webViewManagerService.OpenSharePointTaskPane(window, sharePointService);
                }
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogSharePointOpenFailed);
            }
        });
    }

    /// <summary>
    /// elda専用タスクペインを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenEldaTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenEldaTaskPane), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogEldaOpenFailed);
                    return;
                }

                // Needs only the window. The Elda pane takes no renderer services.
                WebViewManagerService?.OpenEldaTaskPane(window);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogEldaOpenFailed);
            }
        });
    }

    /// <summary>
    /// D1-LAW APIを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenD1LawTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenD1LawTaskPane), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogD1LawOpenFailed);
                    return;
                }

                // Same shape as the Elda handler, opening the D1Law pane instead.
                WebViewManagerService?.OpenD1LawTaskPane(window);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogD1LawOpenFailed);
            }
        });
    }
    
    /// <summary>
    /// 受動態タスクペインを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenPassiveVoiceTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenPassiveVoiceTaskPane), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogPassiveVoiceOpenFailed);
                    return;
                }

                // 受動態チェックタスクペインを開始
                var webViewManagerService = WebViewManagerService;
                // The passive-voice pane needs three services from the active window's renderer,
                // plus the manager service.
                var renderer = ThisAddIn.Instance.GetAddinServices()?.ActiveWindowRenderer;
                var linterService = renderer?.LinterService;
                var documentDataService = renderer?.DocumentDataService;
                var documentOperationService = renderer?.DocumentOperationService;

                // All four must be present; otherwise the click does nothing beyond TrackMenu.
                if (linterService != null && documentDataService != null && documentOperationService != null &&
                    webViewManagerService != null)
                {
                    webViewManagerService.OpenPassiveVoiceTaskPane(window, linterService, documentDataService,
                        documentOperationService);
                }
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogPassiveVoiceOpenFailed);
            }
        });
    }

    /// <summary>
    /// 条項番号スタイルチェックタスクペインを開くボタンのクリックイベントハンドラー
    /// 開発者向けモードの時のみ
    /// </summary>
    public void OnBtnOpenStyleProofreadingTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenStyleProofreadingTaskPane), () =>
        {
            TrackMenu(control);
            // TrackMenu has already run, so clicks are recorded even outside dev mode, but the
            // pane only opens in dev mode.
            if (!FeatureConfiguration.IsDevMode) return;
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogStyleProofreadingOpenFailed);
                    return;
                }

                // 条項番号チェックタスクペインを開始
                var webViewManagerService = WebViewManagerService;
                var renderer = ThisAddIn.Instance.GetAddinServices()?.ActiveWindowRenderer;
                var documentOperationService = renderer?.DocumentOperationService;
                var documentDataService = renderer?.DocumentDataService;
                var selectionHistoryService = renderer?.SelectionHistoryService;

                // The manager service is not part of this check; it is called through ?. instead,
                // so a missing manager also leaves the click without effect.
                if (documentOperationService != null && documentDataService != null && selectionHistoryService != null)
                {
                    webViewManagerService?.OpenStyleProofreadingTaskPane(window, documentDataService, documentOperationService,
                        selectionHistoryService);
                }
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogStyleProofreadingOpenFailed);
            }
        });
    }


    /// <summary>
    /// 番号順序チェックWebフォームを開くボタンのクリックイベントハンドラー
    /// 開発者向けモードの時のみ
    /// </summary>
    public void OnBtnOpenNumberingSequenceCheckTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenNumberingSequenceCheckTaskPane), () =>
        {
            // Outside dev mode this returns before any window lookup.
            if (!FeatureConfiguration.IsDevMode) return;
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogNumberingCheckOpenFailed);
                    return;
                }

                // 番号順序チェックタスクペインを開始
                var webViewManagerService = WebViewManagerService;
                var renderer = ThisAddIn.Instance.GetAddinServices()?.ActiveWindowRenderer;
                var documentDataService = renderer?.DocumentDataService;
                var documentOperationService = renderer?.DocumentOperationService;
                var selectionHistoryService = renderer?.SelectionHistoryService;

                // Needs the same three renderer services as the style proofreading pane.
                if (documentDataService != null && documentOperationService != null && selectionHistoryService != null)
                {
                    webViewManagerService?.OpenNumberingSequenceCheckTaskPane(window, documentDataService, documentOperationService,
                        selectionHistoryService);
                }
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogNumberingCheckOpenFailed);
            }
        });
    }
    
    /// <summary>
    /// パスワードリストを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenPasswordListForm(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenPasswordListForm), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogPasswordListOpenFailed);
                    return;
                }

                // Opens the password list form for the active window, with no renderer services.
                WebViewManagerService?.OpenPasswordListForm(window);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogPasswordListOpenFailed);
            }
        });
    }

    /// <summary>
    /// チームコメントWebフォームを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenTeamCommentTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenTeamCommentTaskPane), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogTeamCommentFormOpenFailed);
                    return;
                }

                // Opens the team comment pane for the active window. The matching context-menu
                // entry is handled separately in OnTeamCommentContextMenuAction.
                WebViewManagerService?.OpenTeamCommentTaskPane(window);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogTeamCommentFormOpenFailed);
            }
        });
    }

    /// <summary>
    /// ボックスタスクペインを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenBoxTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenBoxTaskPane), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogBoxFormOpenFailed);
                    return;
                }

                // Same window-only pattern as the Elda and password-list handlers.
                WebViewManagerService?.OpenBoxTaskPane(window);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogBoxFormOpenFailed);
            }
        });
    }

    /// <summary>
    /// ノートブックタスクペインを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOpenNotebookTaskPane(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOpenNotebookTaskPane), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogNotebookOpenFailed);
                    return;
                }

                // ElsaServerServiceを取得
                var elsaServerService = ThisAddIn.Instance.GetElsaServerService();
                // The result of GetElsaServerService is passed as it is, with no null check in
                // this handler.
                WebViewManagerService?.OpenNotebookTaskPane(window, elsaServerService);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogNotebookOpenFailed);
            }
        });
    }

    /// <summary>
    /// ライセンスアラートラベルのテキストを取得するメソッド
    /// </summary>
    public string GetLicenseAlert(IRibbonControl control)
    {
        // This value is returned if the catcher swallows an exception.
        var alertMessage = ResourceStrings.RibbonLicenseNotEntered;
        _catcher.Run(nameof(GetLicenseAlert), () =>
        {
            // A null status, or any status other than Expired or NearExpired, falls to the default
            // arm and gives the not-entered text.
            alertMessage = _licenseStatus switch
            {
                LicenseStatus.Expired => ResourceStrings.RibbonLicenseExpired,
                LicenseStatus.NearExpired => ResourceStrings.RibbonLicenseNearExpired,
                _ => ResourceStrings.RibbonLicenseNotEntered
            };
        });

        return alertMessage;
    }

    /// <summary>
    /// ライセンスアラートラベルの表示/非表示を制御するメソッド
    /// </summary>
    public bool GetLicenseAlertVisible(IRibbonControl control)
    {
        var visible = false;
        _catcher.Run(nameof(GetLicenseAlertVisible), () =>
        {
            // Only Expired and NearExpired make the alert visible. A null status keeps it hidden
            // even though GetLicenseAlert would return the not-entered text.
            visible = _licenseStatus is LicenseStatus.Expired or LicenseStatus.NearExpired;
        });

        return visible;
    }

    /// <summary>
    /// 自動更新チェックボックスの状態が変更されたときの処理
    /// </summary>
    public void OnCheckBoxAutoUpdateAction(IRibbonControl control, bool isPressed)
    {
        // bool.ToString gives "True" or "False", so it is lower-cased. For example, pressing the
        // checkbox on sends the prefix followed by "true".
        TrackMenu(control, ResourceStrings.TelemetryValuePrefix + isPressed.ToString().ToLowerInvariant());
        _catcher.Run(nameof(OnCheckBoxAutoUpdateAction),
            () => ThisAddIn.Instance.OnAutoUpdateEnabledToggled());
        // Runs outside the catcher, so the checkbox is re-queried through GetAutoUpdateEnabled
        // even if the toggle threw.
        _ribbon?.InvalidateControl(control.Id);
    }

    public void OnBtnUpdateAvailableClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnUpdateAvailableClick), () =>
        {
            TrackMenu(control);
            var addIn = ThisAddIn.Instance;
            // After the update action, the button is invalidated so GetUpdateAvailableVisible is
            // asked again and can hide it.
            addIn.OnUpdateButtonClicked();
            _ribbon?.InvalidateControl("btnUpdateAvailable");
        });
    }

    /// <summary>
    /// 自動更新チェックボックスの状態を取得するメソッド
    /// </summary>
    public bool GetAutoUpdateEnabled(IRibbonControl control)
    {
        var enabled = false;
        // Stays false if reading the flag throws.
        _catcher.Run(nameof(GetAutoUpdateEnabled), () => { enabled = ThisAddIn.Instance.AutoUpdateEnabled; });

        return enabled;
    }

    public bool GetCheckBoxAutoUpdateVisible(IRibbonControl control)
    {
        // Visible only when the auto-update feature is on and updates are not forced on by
        // configuration.
        return _autoUpdatedFeatureEnabled && !FeatureConfiguration.AlwaysEnableAutoUpdate;
    }

    public void OnAutoUpdateFeatureEnableChanged(bool enabled)
    {
        // The field is set before the invalidation so that GetCheckBoxAutoUpdateVisible sees the
        // new value.
        _autoUpdatedFeatureEnabled = enabled;
        _ribbon?.InvalidateControl("autoUpdateToggleButton");
    }

    public bool GetUpdateAvailableVisible(IRibbonControl control)
    {
        // Read without the catcher, so a failure here propagates to Office.
        var updateAvailable = ThisAddIn.Instance.IsUpdateAvailable;

        // trueのときはボタンを可視化、falseのときは不可視化
        return updateAvailable;
    }

    /// <summary>
    /// アドイン有効化エディットボックスの状態を取得するメソッド
    /// </summary>
    public bool GetAddinActive(IRibbonControl control)
    {
        // GetImage, GetButtonStyle and GetAddinStatusLabel call this too, so all of them fall back
        // to "inactive" when the add-in state cannot be read.
        var enabled = false;
        _catcher.Run(nameof(GetAddinActive), () => { enabled = ThisAddIn.Instance.AddinActive; });

        return enabled;
    }

    /// <summary>
    /// ボタンの状態制御するメソッド
    /// </summary>
    public bool GetButtonEnabled(IRibbonControl control)
    {
        var enabled = false;
        // Same computation as GetAddinActive: any control bound to this getter is enabled only
        // while the add-in is active.
        _catcher.Run(nameof(GetButtonEnabled), () => { enabled = ThisAddIn.Instance.AddinActive; });

        return enabled;
    }

    /// <summary>
    /// 類似条文コンテキストメニューボタンの表示/非表示を制御するメソッド
    /// </summary>
    public bool GetSimilarArticleContextMenuVisible(IRibbonControl control)
    {
        var visible = false;
        _catcher.Run(nameof(GetSimilarArticleContextMenuVisible), () =>
        {
            // The similar-article entry needs both Mellatia mode and an active add-in. Either one
            // false hides it.
            visible = FeatureConfiguration.MellatiaAuthentication && ThisAddIn.Instance.AddinActive;
        });

        return visible;
    }

    /// <summary>
    /// チームコメントコンテキストメニューボタンの表示/非表示を制御するメソッド
    /// 開発者モードのみ表示
    /// </summary>
    public bool GetTeamCommentContextMenuVisible(IRibbonControl control)
    {
        var visible = false;
        _catcher.Run(nameof(GetTeamCommentContextMenuVisible), () =>
        {
            // Shown only when dev mode and the active add-in state are both true.
            visible = FeatureConfiguration.IsDevMode && ThisAddIn.Instance.AddinActive;
        });

        return visible;
    }

    /// <summary>
    /// 類似条文コンテキストメニューボタンのEnabled状態を制御するメソッド
    /// 非同期実行状態管理のみを担当
    /// </summary>
    public bool GetSimilarArticleContextMenuEnabled(IRibbonControl control)
    {
        var enabled = false;
        _catcher.Run(nameof(GetSimilarArticleContextMenuEnabled), () =>
        {
            var addInServices = ThisAddIn.Instance.GetAddinServices();
            // Missing services give false, which disables the entry.
            enabled = addInServices?.GetSimilarArticleContextMenuEnabled() ?? false;
        });

        return enabled;
    }

    /// <summary>
    /// 目次作成フォームを開くボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnOutlineClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnOutlineClick), () =>
        {
            TrackMenu(control);
            try
            {
                // ネイティブのメインウィンドウハンドルを使用
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogOutlineFormOpenFailed);
                    return;
                }

                // 目次作成機能タスクペインを開く
                var webViewManagerService = WebViewManagerService;
                var renderer = ThisAddIn.Instance.GetAddinServices()?.ActiveWindowRenderer;
                var numberingPlugin = renderer?.NumberingPlugin;
                var documentOperationService = renderer?.DocumentOperationService;

                // The outline form needs the active renderer's numbering plugin and document
                // service. The manager is called through ?. rather than checked.
                if (numberingPlugin != null && documentOperationService != null)
                {
                    webViewManagerService?.OpenOutlineForm(window, numberingPlugin, documentOperationService);
                }
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogOutlineFormOpenFailed);
            }
        });
    }

    /// <summary>
    /// 類似条文コンテキストメニューボタンクリック時の処理
    /// 実際のビジネスロジック（文書解析・DB照合実行）
    /// 処理はCOM APIが動くアドイン側で実行してください
    /// </summary>
    public void OnSimilarArticleContextMenuAction(IRibbonControl control)
    {
        _catcher.Run(nameof(OnSimilarArticleContextMenuAction), () =>
        {
            TrackMenu(control);
            // No window lookup here. The services object runs the action and does nothing when it
            // is missing.
            ThisAddIn.Instance.GetAddinServices()?.OnSimilarArticleContextMenuAction();
        });
    }

    /// <summary>
    /// チームコメントコンテキストメニューボタンクリック時の処理
    /// </summary>
    public void OnTeamCommentContextMenuAction(IRibbonControl control)
    {
        _catcher.Run(nameof(OnTeamCommentContextMenuAction), () =>
        {
            TrackMenu(control);
            // Same delegation as the similar-article action, for team comments.
            ThisAddIn.Instance.GetAddinServices()?.OnTeamCommentContextMenuAction();
        });
    }

    /// <summary>
    /// アドイン状態ボタンのEnabled状態を制御するメソッド
    /// StartupFailed時のみ無効化
    /// </summary>
    public bool GetAddinStatusButtonEnabled(IRibbonControl control)
    {
        var enabled = true;
        // Defaults to true, so the button is disabled only when StartupFailed is read successfully
        // as true.
        _catcher.Run(nameof(GetAddinStatusButtonEnabled), () => { enabled = !ThisAddIn.Instance.StartupFailed; });

        return enabled;
    }

    /// <summary>
    /// アドイン状態ボタンの表示テキストを制御するメソッド
    /// AddinActiveがtrueの場合は「有効化中」、falseの場合は「停止中」を表示
    /// </summary>
    public string GetAddinStatusLabel(IRibbonControl control)
    {
        var label = ResourceStrings.StateLabelStopped; // デフォルトは停止中
        _catcher.Run(nameof(GetAddinStatusLabel), () =>
        {
            // GetAddinActive has its own catcher, so this usually cannot throw. A failed read
            // there leaves the label at Stopped.
            label = GetAddinActive(control)
                ? ResourceStrings.StateLabelActivating
                : ResourceStrings.StateLabelStopped;
        });

        return label;
    }

    /// <summary>
    /// アドイン状態ボタン押下時の処理
    /// AddinActiveフラグの値に基づいて、アドインの処理を分岐実行
    /// </summary>
    public void OnCheckBoxAddinStatusAction(IRibbonControl control)
    {
        // The click is tracked before the debounce check, so clicks that the guard ignores are
        // still reported.
        TrackMenu(control);
        _catcher.Run(nameof(OnCheckBoxAddinStatusAction), () =>
        {
            var currentActive = ThisAddIn.Instance.AddinActive;
            var isBusy = ThisAddIn.Instance.ActivationInProgress;
            var now = DateTime.Now;
            // The time since the last accepted toggle, in seconds. It is measured against the
            // timestamp stored below and starts huge because that timestamp starts at MinValue.
            var interval = (now - _lastToggleTimeUtc).TotalSeconds;
            Logger?.LogInformation(ResourceStrings.LogToggleDebug,
                control.Id,
                currentActive, isBusy, interval);
            // アクティブ中の連打はガード（クラッシュ回避・安定性優先）
            if (currentActive && !isBusy && interval < InvokeGuardSeconds)
            {
                // The guard only drops clicks while the add-in is active and no activation is
                // running. For example, with the last accepted toggle 0.4 s ago, 0.4 < 1.0 and the
                // click is ignored; a click 1.1 s after it goes through. Activating and clicking
                // during an activation are never debounced.
                Logger?.LogInformation(ResourceStrings.LogDebounceGuard);
                return;
            }

            // The timestamp changes only when a toggle is accepted, so repeated ignored clicks do
            // not extend the window.
            _lastToggleTimeUtc = now;
            ThisAddIn.Instance.OnAddinEnabledToggled();
        });

        // Outside the catcher, so both toggle controls are re-queried after a success, a debounce
        // or an exception.
        _ribbon?.InvalidateControl("btnBackstageActivate");
        _ribbon?.InvalidateControl("button1");
    }

    /// <summary>
    /// 表示オーバーレイのチェックボックスアクション（トグル）
    /// </summary>
    public void OnToggleOverlayAction(IRibbonControl control, bool isPressed)
    {
        TrackMenu(control, ResourceStrings.TelemetryValuePrefix + isPressed.ToString().ToLowerInvariant());

        // isPressed is used only for telemetry. The service toggles its own state, which
        // GetOverlayVisible then reads back.
        _catcher.Run(nameof(OnToggleOverlayAction), () => { ThisAddIn.Instance.OverlayVisibilityService.Toggle(); });

        // The invalidation lies outside the catcher and refreshes the overlay toggle in every
        // case.
        _ribbon?.InvalidateControl(control.Id);
    }

    public bool GetOverlayVisible(IRibbonControl control)
    {
        // Defaults to true, so the toggle shows as pressed if the overlay service cannot be read.
        var visible = true;
        _catcher.Run(nameof(GetOverlayVisible),
            () => { visible = ThisAddIn.Instance.OverlayVisibilityService.IsVisible; });

        return visible;
    }

    /// <summary>
    /// ログアウトボタンクリック時の処理
    /// </summary>
    public void OnBtnLogoutClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnLogoutClick), () =>
        {
            TrackMenu(control);
            // After logout, only the logout button itself is invalidated, so GetBtnLogoutVisible
            // is asked again.
            ThisAddIn.Instance.Logout();
            _ribbon?.InvalidateControl(control.Id);
        });
    }

    /// <summary>
    /// ログアウトボタンの表示/非表示を制御
    /// </summary>
    public bool GetBtnLogoutVisible(IRibbonControl control)
    {
        var visible = false;
        // Falls back to hidden if the check throws.
        _catcher.Run(nameof(GetBtnLogoutVisible), () => { visible = ThisAddIn.Instance.IsLogoutButtonVisible(); });

        return visible;
    }

    /// <summary>
    /// 開発者モードの表示/非表示を制御するメソッド
    /// </summary>
    /// <param name="control">IRibbonControl必須引数（内部的に必須であるため）</param>
    /// <returns></returns>
    public bool GetIsDebugVisible(IRibbonControl control)
    {
        // Ties the debug controls to the dev-mode flag alone, independent of the add-in state.
        return FeatureConfiguration.IsDevMode;
    }

    /// <summary>
    /// セットアップナビゲーターの表示/非表示を制御するメソッド
    /// </summary>
    public bool GetBtnShowWelcomePageVisible(IRibbonControl control)
    {
        // OnBtnShowWelcomePageClick repeats this check, so the welcome page is never opened in
        // Mellatia mode.
        return !FeatureConfiguration.MellatiaAuthentication;
    }

    /// <summary>
    /// 監視パラメータ設定ボタンクリック時の処理
    /// </summary>
    public void OnBtnMonitoringSettingsClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnMonitoringSettingsClick), () =>
        {
            TrackMenu(control);
            // Tracks the click, then lets ThisAddIn show the monitoring parameter settings.
            ThisAddIn.Instance.ShowMonitoringParameterSettings();
        });
    }

    /// <summary>
    /// トークン更新ボタンクリック時の処理
    /// </summary>
    public void OnBtnRefreshTokenClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnRefreshTokenClick), () =>
        {
            TrackMenu(control);
            // After refreshing the token, the activation button is invalidated so its image and
            // style reflect the add-in state again.
            ThisAddIn.Instance.RefreshToken();
            _ribbon?.InvalidateControl("btnBackstageActivate");
        });
    }

    /// <summary>
    /// オフラインモードのチェックボックスアクション
    /// </summary>
    /// <param name="control">リボンコントロール</param>
    /// <param name="isPressed">チェック状態</param>
    public void OnCheckBoxOfflineModeAction(IRibbonControl control, bool isPressed)
    {
        _catcher.Run(nameof(OnCheckBoxOfflineModeAction), () =>
        {
            TrackMenu(control, ResourceStrings.TelemetryValuePrefix + isPressed.ToString().ToLowerInvariant());
            // Flips the current flag instead of storing isPressed, which is used only for
            // telemetry.
            ThisAddIn.Instance.IsOfflineMode = !ThisAddIn.Instance.IsOfflineMode;
            _ribbon?.InvalidateControl(control.Id);
        });
    }

    /// <summary>
    /// 自動番号更新のチェックボックスアクション
    /// </summary>
    /// <param name="control">リボンコントロール</param>
    /// <param name="isPressed">チェック状態</param>
    public void OnCheckBoxAutoRenumberReferencesAction(IRibbonControl control, bool isPressed)
    {
        _catcher.Run(nameof(OnCheckBoxAutoRenumberReferencesAction), () =>
        {
            TrackMenu(control, ResourceStrings.TelemetryValuePrefix + isPressed.ToString().ToLowerInvariant());

            // 番号付けプラグインを取得
            var numberingPlugin = GetNumberingPlugin();
            // With no active numbering plugin the setting is not stored anywhere, and the re-query
            // after invalidation shows the checkbox unchecked.
            if (numberingPlugin != null)
            {
                // Unlike the offline toggle, this stores isPressed directly.
                numberingPlugin.AutoRenumberReferencesEnabled = isPressed;
            }

            _ribbon?.InvalidateControl(control.Id);
        });
    }

    /// <summary>
    /// 自動番号更新の有効状態を取得
    /// </summary>
    /// <param name="control">リボンコントロール</param>
    /// <returns>有効状態</returns>
    public bool GetAutoRenumberReferencesEnabled(IRibbonControl control)
    {
        var enabled = false;
        _catcher.Run(nameof(GetAutoRenumberReferencesEnabled), () =>
        {
            // 番号付けプラグインを取得
            var numberingPlugin = GetNumberingPlugin();
            // No plugin gives false, so the checkbox reads unchecked until a numbering plugin is
            // active.
            enabled = numberingPlugin != null && numberingPlugin.AutoRenumberReferencesEnabled;
        });

        return enabled;
    }

    /// <summary>
    /// 番号付けプラグインを取得するヘルパーメソッド
    /// </summary>
    /// <returns>番号付けプラグインのインスタンス、見つからない場合はnull</returns>
    private static NumberingPlugin? GetNumberingPlugin()
    {
        // アクティブなプラグインから番号付けプラグインを取得
        var plugins = ThisAddIn.Instance.GetActivePlugins();
        // A null plugin list gives null; otherwise the first NumberingPlugin in the list is
        // returned, or null if there is none.
        return plugins?.OfType<NumberingPlugin>().FirstOrDefault();
    }

    /// <summary>
    /// ラインセンキー入力フォームを表示するボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnLicenseKeyInputForm(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnLicenseKeyInputForm), () =>
        {
            TrackMenu(control);
            // Activation by license key is delegated to ThisAddIn; afterwards the clicked control
            // is refreshed.
            ThisAddIn.Instance.ActivateFromLicenseKey();
            _ribbon?.InvalidateControl(control.Id);
        });
    }

    /// <summary>
    /// ライセンス情報表示ボタン
    /// ライセンスキー入力フォームと同じ動作に委譲する
    /// </summary>
    public void OnBtnShowLicenseKeyInputForm(IRibbonControl control)
    {
        // Delegates with the same control, so telemetry records this button's own id rather than
        // the input button's.
        OnBtnLicenseKeyInputForm(control);
    }

    /// <summary>
    /// ライセンスキー管理フォームを表示するボタンのクリックイベントハンドラー
    /// </summary>
    public void OnBtnLicenseKeyManagementFormClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnLicenseKeyManagementFormClick), () =>
        {
            TrackMenu(control);
            // Shows the management form, then invalidates the clicked control.
            ThisAddIn.Instance.ShowLicenseKeyManagementForm();
            _ribbon?.InvalidateControl(control.Id);
        });
    }

    /// <summary>
    /// ライセンスキー管理フォームボタンの表示/非表示制御
    /// </summary>
    public bool GetBtnLicenseKeyManagementFormVisible(IRibbonControl control)
    {
        // ライセンスキー認証モードではライセンス管理フォームを表示
        return FeatureConfiguration.UseLicenseKey;
    }

    /// <summary>
    /// 類似条文チェック機能のスモークテスト
    /// </summary>
    public void OnBtnSimilaritySearchSmokeClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnSimilaritySearchSmokeClick), () =>
        {
            TrackMenu(control);
            // ネイティブのメインウィンドウハンドルを使用
            try
            {
                var window = ThisAddIn.Instance.GetAppAdaptor()?.TryGetActiveWindow();

                if (window == null)
                {
                    Logger?.LogWarning(ResourceStrings.LogSimilarityCheckOpenFailed);
                    return;
                }

                // 類似条文チェック機能タスクペインを開く
                var webViewManagerService = WebViewManagerService;
                var elsaServerService = ThisAddIn.Instance.GetElsaServerService();
                // No third argument is passed; only the window and the server service reach the
                // pane.
                webViewManagerService?.OpenSimilaritySearchTaskPane(window, elsaServerService, null);
            }
            catch (COMException e)
            {
                Logger?.LogWarning(e, ResourceStrings.LogSimilarityCheckOpenFailed);
            }

            // Runs after a successful open or a logged COMException, but not after the early
            // return for a missing window.
            _ribbon?.InvalidateControl(control.Id);
        });
    }

    public void OnBtnShowWelcomePageClick(IRibbonControl control)
    {
        _catcher.Run(nameof(OnBtnShowWelcomePageClick), () => {
            TrackMenu(control);

            // Matches GetBtnShowWelcomePageVisible: in Mellatia mode the welcome page is never
            // shown, even if the callback is reached.
            if (FeatureConfiguration.MellatiaAuthentication)
                return;

            // Building the form is wrapped in an action so that it can run either on an existing
            // form's UI thread or directly.
            Action showDialogAction = () =>
            {
                // The per-monitor DPI awareness scope covers creating and showing the form and
                // ends when the action returns.
                using var dpiScope = new DpiAwarenessContextScope(Win32.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE);
                var welcomeForm = new WelcomeForm(new FormSettings
                {
                    IsOtelEnabled = ThisAddIn.Instance.IsOtelEnabled,
                    IsSentryEnabled = ThisAddIn.Instance.IsSentryEnabled,
                    Version = ThisAddIn.GetAppVersion()
                }, _catcher);
                // Word's active window handle becomes the owner, so the welcome form opens over
                // the current document window.
                var activeWindow = new IntPtr(ThisAddIn.Instance.Application.ActiveWindow.Hwnd);
                welcomeForm.Show(new WordWindowHandle(activeWindow));
            };

            // When any WinForms form is open, the action is queued with BeginInvoke on the first
            // one's thread. It then runs after this Run call has returned, outside the catcher.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
            {
                System.Windows.Forms.Application.OpenForms[0].BeginInvoke(showDialogAction);
            }
            else
            {
                // With no open forms, the action runs at once on the current thread, inside the
                // catcher.
                showDialogAction();
            }

        });
    }

    /// <summary>
    /// オフラインモードの状態を取得
    /// </summary>
    /// <param name="control">リボンコントロール</param>
    /// <returns>オフラインモードの状態</returns>
    public bool GetIsOfflineMode(IRibbonControl control)
    {
        var isOfflineMode = false;
        // Falls back to false if reading the flag throws.
        _catcher.Run(nameof(GetIsOfflineMode), () => { isOfflineMode = ThisAddIn.Instance.IsOfflineMode; });

        return isOfflineMode;
    }

    /// <summary>
    /// ライセンス状態を更新
    /// </summary>
    private void RefleshLicenseStatus()
    {
        // Only the "stateLbl01" control is refreshed. Its text and visibility come from the
        // license getters reading _licenseStatus.
        _ribbon?.InvalidateControl("stateLbl01");
    }

    /// <summary>
    /// 画像を IPictureDisp に変換するためのヘルパー
    /// </summary>
    private class PictureConverter : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// AxHost requires a class id argument. The conversion below is static and needs no
        /// instance.
        /// </summary>
        public PictureConverter() : base(null)
        {
        }

        /// <summary>
        /// Subclassing AxHost gives access to its protected static GetIPictureDispFromPicture,
        /// which builds the OLE picture that Office expects from ribbon image callbacks.
        /// </summary>
        public static IPictureDisp ToPictureDisp(Image image)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
