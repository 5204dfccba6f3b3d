using System;                                                           // 提供 IntPtr / EventArgs 等核心類型。

using Elsa.Forms.BaseTaskPane;                                         // SharePoint 任務窗格必須直接繼承 Elsa 共用 BaseTaskPane。
using Elsa.Forms.BaseWebViewForm;                                      // TaskPaneWebViewForm 與 FormSettings 由共用骨架提供。
using Elsa.Forms.Messages;                                             // IMessageDispatcher 用來發送 webview 訊息。
using Elsa.Lib;                                                        // ExceptionCatcher 用來把右側窗格錯誤送往側欄。
using Elsa.Services.SharePointIntegrationService;                      // ISharePointIntegrationService 用來開始日期驅動的草稿。
using Elsa.Services.WindowLayer;                                       // 固定右側任務窗格需主動通知沿用既有的 WindowLayer 訂閱者。
using Elsa.UserId;                                                     // UserId 用來綁定目前 Word 使用者。
using Elsa.Windows;                                                    // Win32.GetAncestor 取主 Word 視窗 HWND。

namespace Elsa.Forms.SharePointForm
{
    /// <summary>
    /// 以 Elsa 共用任務窗格骨架開啟固定右側的 SharePoint 整合標示窗。
    /// </summary>
    public class SharePointTaskPane : BaseTaskPane.BaseTaskPane
    {
        /// <summary>
        /// Win32 GA_ROOT flag for GetAncestor.
        /// </summary>
        private const uint GA_ROOT = 2;                                                                                 // GetAncestor 取最上層視窗。

        private readonly ISharePointIntegrationService _sharePointIntegrationService;                                   // 草稿生成服務由主流程注入給 form。
        private readonly FormSettings _formSettings;                                                                   // 共用設定會傳給子類 WebView2 form。
        private readonly ExceptionCatcher _sharePointExceptionCatcher;                                                  // overlay 建構時需傳入的 ExceptionCatcher。

        public SharePointTaskPane(UserId.UserId userId, ISharePointIntegrationService sharePointService, FormSettings settings, ExceptionCatcher exceptionCatcher, IMessageDispatcher messageDispatcher, int hostWindowHwnd)
            : base(userId, exceptionCatcher, messageDispatcher) // 基底欄位由 BaseTaskPane 維護。
        {
            _sharePointIntegrationService = sharePointService;      // 草稿生成服務交給 form 使用。
            _formSettings = settings;                               // WebView2 需要 PublicFolder 與使用者路徑。
            _sharePointExceptionCatcher = exceptionCatcher;         // overlay 建構時仍需把 ExceptionCatcher 傳進去。
            Name = "SharePointTaskPane";                            // 任務窗格名稱。
            SetHostWindowHandle(hostWindowHwnd);                    // 寫入 host HWND。

            InitializeTaskPaneComponent();                          // 啟動共用 overlay 骨架。
        }

        // 實作骨架的元件初始化掛點。
        protected override void InitializeTaskPaneComponent()
        {
            // The lambda defers building the form to the overlay, so each form it creates gets the
            // fields as they stand when it runs.
            InitializeOverlay(() => new SharePointForm(UserId, _sharePointIntegrationService, _formSettings, _sharePointExceptionCatcher), HostWindowHandle);
        }

        // 實作骨架的元件釋放掛點。
        protected override void DisposeTaskPaneResources()
        {
            DisposeOverlayHost();                                                                                          // 交由共用骨架釋放 overlay。
        }

        // Fixed mode 內嵌此工作窗時，原生容器的顯示狀態可能不會改變。
        // WindowLayerCoordinator 會用這個訊息重新檢查並重算目前的橫向配置。
        protected override void OnOverlayActivatedInFixedPane()
        {
            // Every failure is swallowed, so a layout problem never stops the draft form from
            // showing.
            try
            {
                IntPtr childHwnd = HostWindowHandle;                            // 共用骨架保存的 Word 視窗句柄；內嵌固定窗格時它可能是 Word 內部子視窗。
                // Inside a fixed pane the stored handle can be an inner Word child window, so
                // climb to the top-level window that layout subscribers key on.
                IntPtr hostHwnd = Win32.GetAncestor(childHwnd, GA_ROOT);
                // If GetAncestor returns zero, keep the child handle so a notification is still
                // sent.
                if (hostHwnd == IntPtr.Zero) hostHwnd = childHwnd;

                WindowLayerCoordinator.NotifyTaskPaneOverlayChanged(hostHwnd);     // 讓固定右側窗格訂閱者立即重算文件寬度。
            }
            catch
            {
                // 佈局通知不能影響 SharePoint 草稿表單顯示。
            }
        }
    }
}
