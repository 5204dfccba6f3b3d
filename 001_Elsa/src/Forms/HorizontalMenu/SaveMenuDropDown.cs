/*
 * Wraps a SaveMenuContent control in a borderless drop-down through one ToolStripControlHost. Each
 * content action goes through Fire, which stores it and closes the drop-down; the Closed handler
 * then posts the stored action with BeginInvoke, so it runs after closing and at most once per
 * Fire. ApplyDpiSize scales the 96-DPI base width, header and row heights and resizes content,
 * host and drop-down together. A custom color table and OnPaint give a white surface with a 1px
 * gray border.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Elsa.Mellatia;
using Elsa.Logging;
using Elsa.Services;
using Microsoft.Extensions.Logging;

namespace Elsa.Forms.HorizontalMenu;

public sealed class SaveMenuDropdown : ToolStripDropDown
{
    public const int BASE_WIDTH = 220;
    public const int BASE_HEADER = 39;
    public const int BASE_ROW = 39;
    private static readonly Color BorderGray = ColorTranslator.FromHtml("#c6c6c6");

    private readonly ToolStripControlHost host;
    private readonly ILogger? logger;
    private Action? onClosedAction;
    private readonly SaveMenuContent content;

    public SaveMenuDropdown(
        Action onSaveAs,
        Action onOpenInMellatia,
        bool isUpdate = false,
        IMellatiaUserInfoService? userInfoService = null,
        Services.MellatiaSavedContextService.MellatiaSavedContext? mellatiaSavedContext = null)
    {
        logger = ElsaLogger.Instance.CreateLogger<SaveMenuContent>();

        AutoClose = true;
        DropShadowEnabled = false;
        DoubleBuffered = true;
        Padding = new Padding(1);
        Margin = Padding.Empty;

        BackColor = System.Drawing.Color.White;
        Renderer = new ToolStripProfessionalRenderer(new MenuColorTable());

        content = new SaveMenuContent(
            onSaveAs: () => Fire(onSaveAs),
            onOpenInMellatia: () => Fire(onOpenInMellatia),
            isUpdate: isUpdate,
            userInfoService: userInfoService,
            mellatiaSavedContext: mellatiaSavedContext);
        host = new ToolStripControlHost(Content)
        {
            Margin = Padding.Empty,
            Padding = Padding.Empty,
            AutoSize = false,
            Size = Content.Size
        };

        Items.Add(host);

        // The field is cleared before posting, so a callback runs once; closes not started by Fire
        // find null and post nothing.
        Closed += (_, _) =>
        {
            var callback = onClosedAction;
            onClosedAction = null;

            if (callback != null)
            {
                BeginInvoke(callback);
            }
        };
    }

    private SaveMenuContent Content => content;

    /// <summary>
    /// Example: 144 DPI gives 220*1.5 = 330 plus 2 for the 1px padding on each side, so 332.
    /// </summary>
    public int MeasureWidthForDpi(int dpi)
    {
        float scale = dpi / 96f;
        return (int)Math.Round(BASE_WIDTH * scale) + Padding.Horizontal;
    }

    /// <summary>
    /// Example at 120 DPI: width 275, header and rows 48.75 rounded to 49 each; height is the
    /// header plus RowCount rows, and the drop-down adds 2px each way for its padding.
    /// </summary>
    public void ApplyDpiSize(int dpi)
    {
        float scale = dpi / 96f;

        int w = (int)Math.Round(BASE_WIDTH * scale);
        int hdrH = (int)Math.Round(BASE_HEADER * scale);
        int rowH = (int)Math.Round(BASE_ROW * scale);

        Content.ApplyHeights(hdrH, rowH);

        int totalH = hdrH + (int)(rowH * Content.RowCount);
        Content.Size = new Size(w, totalH);

        host.Size = Content.Size;
        Size = Content.Size + new Size(Padding.Horizontal, Padding.Vertical);

        PerformLayout();

        // Fonts are applied after PerformLayout sizes the controls.
        Content.ApplyFontsForDpi(dpi);
    }

    private void Fire(Action action)
    {
        onClosedAction = action;

        try
        {
            // Close exceptions are logged, not rethrown.
            Close(ToolStripDropDownCloseReason.ItemClicked);
        }
        catch (Exception ex)
        {
            logger?.LogError(ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }

    /// <summary>
    /// Opens a fixed web address with the shell's default handler; UseShellExecute is needed for a
    /// URL since .NET Core defaults it to false. Errors are only logged.
    /// </summary>
    public static void OpenDocumentInMellatia()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://mellatia.example/",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            var logger = ElsaLogger.Instance.CreateLogger<SaveMenuContent>();
            logger?.LogError(ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }

    /// <summary>
    /// Disposes the host and the content control it wraps along with the drop-down.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            host?.Dispose();
            Content?.Dispose();
        }
        base.Dispose(disposing);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
        e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Default;
        using var pen = new Pen(BorderGray, 1f);
        e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
    }

    /// <summary>
    /// Turns the image margin and background white and uses the same gray for the menu border as
    /// OnPaint.
    /// </summary>
    private sealed class MenuColorTable : ProfessionalColorTable
    {
        public override System.Drawing.Color ToolStripDropDownBackground
        { get { return System.Drawing.Color.White; } }

        public override System.Drawing.Color ImageMarginGradientBegin
        { get { return System.Drawing.Color.White; } }

        public override System.Drawing.Color ImageMarginGradientMiddle
        { get { return System.Drawing.Color.White; } }

        public override System.Drawing.Color ImageMarginGradientEnd
        { get { return System.Drawing.Color.White; } }

        public override System.Drawing.Color MenuBorder
        { get { return BorderGray; } }
    }
}
