/*
 * Builds a fixed-width drop-down menu for saving: a grey header, an optional panel naming the
 * current organization and project, and rows stacked by top docking. With isUpdate the menu has
 * two clickable rows, wired to onSaveAs and onOpenInMellatia. Otherwise one clickable row calls
 * onSaveAs and two grey rows do nothing. The host can read RowCount and call ApplyHeights and
 * ApplyFontsForDpi to resize rows and swap in pixel-sized fonts for a DPI. Dispose releases the
 * last set of those fonts, and colors and starting fonts are set once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elsa.Configuration;
using Elsa.Mellatia;
using Elsa.Models;
using Elsa.Services;

#nullable enable
namespace Elsa.Forms.HorizontalMenu;

public sealed class SaveMenuContent : UserControl
{
    private const int HeaderHeight = 39;

    private const int RowHeight = 39;

    private const int MenuWidth = 220;

    private static readonly Color BorderColor;

    private static readonly Color HeaderBackColor;

    private static readonly Color HoverBackColor;

    private static readonly Color TextColor;

    private static readonly Color HoverTextColor;

    private static readonly Color DisabledTextColor;

    private readonly Panel _header;

    /// <summary>
    /// Created only for the update menu and null otherwise, which also leaves it out of RowCount
    /// and out of the height and font updates.
    /// </summary>
    private readonly Panel? _orgProjectPanel;

    /// <summary>
    /// Holds every row label, clickable or not, so that ApplyFontsForDpi can restyle all of them.
    /// </summary>
    private readonly List<Label> _itemLabels = new List<Label>();

    /// <summary>
    /// Rows in the order they were added, which is bottom-up on screen; ApplyHeights sets each one
    /// to the row height.
    /// </summary>
    private readonly List<Panel> _rows = new List<Panel>();

    private static readonly Font BaseFont;

    private static readonly Font HeaderFont;

    private static readonly Font ItemFont;

    private static readonly Font OrganizationFont;

    private static readonly Font ProjectFont;

    /// <summary>
    /// Fonts made by ApplyFontsForDpi; they are null until its first call, and each call disposes
    /// the previous set.
    /// </summary>
    private Font? _headerFont;

    private Font? _organizationFont;

    private Font? _projectFont;

    private Font? _itemFont;

    /// <summary>
    /// Height of the menu body in row units, header excluded. The organization panel counts as 1.5
    /// rows because ApplyHeights makes it 1.5 row heights. Update menu: 2 + 1.5 = 3.5; otherwise
    /// the 3 rows give 3.
    /// </summary>
    public float RowCount => _rows.Count + ((_orgProjectPanel != null) ? 1.5f : 0f);

    public SaveMenuContent(Action onSaveAs, Action onOpenInMellatia, bool isUpdate = false, IMellatiaUserInfoService? userInfoService = null, Services.MellatiaSavedContextService.MellatiaSavedContext? mellatiaSavedContext = null)
    {
        DoubleBuffered = true;
        BackColor = Color.White;
        // Starting heights: for an update, 39 header + 58 organization panel + 2 × 39 rows = 175;
        // otherwise 39 + 3 × 39 = 156.
        base.Size = (isUpdate ? new Size(MenuWidth, 175) : new Size(MenuWidth, 156));
        Panel panel = new Panel
        {
            BackColor = HeaderBackColor,
            Height = HeaderHeight,
            Dock = DockStyle.Top
        };
        // Draws a one-pixel border along the bottom edge; each row and the organization panel
        // repeat this.
        panel.Paint += delegate (object _, PaintEventArgs e)
        {
            using (Pen pen = new Pen(BorderColor))
            {
                e.Graphics.DrawLine(pen, 0, panel.Height - 1, panel.Width, panel.Height - 1);
            }
        };
        panel.Controls.Add(new Label
        {
            Text = "Save",
            AutoSize = false,
            ForeColor = Color.FromArgb(17, 17, 17),
            Font = HeaderFont,
            TextAlign = ContentAlignment.MiddleLeft,
            Dock = DockStyle.Fill,
            Padding = new Padding(12, 0, 0, 0)
        });
        _header = panel;
        if (isUpdate)
        {
            Panel orgProjectPanel = new Panel
            {
                Height = 58,
                Dock = DockStyle.Top,
                BackColor = Color.White
            };
            orgProjectPanel.Paint += delegate (object _, PaintEventArgs e)
            {
                using (Pen pen = new Pen(BorderColor))
                {
                    e.Graphics.DrawLine(pen, 0, orgProjectPanel.Height - 1, orgProjectPanel.Width, orgProjectPanel.Height - 1);
                }
            };
            // Both names stay empty unless the service and saved context are given and an
            // organization is selected. The project name also needs a project with the saved
            // ProjectId and a non-empty name in that organization's list.
            string organizationName = "";
            string projectName = "";
            if (userInfoService != null && mellatiaSavedContext != null)
            {
                MellatiaOrganization currentSelectedOrganization = userInfoService.CurrentSelectedOrganization;
                if (currentSelectedOrganization != null)
                {
                    organizationName = currentSelectedOrganization.Name ?? "";
                    if (currentSelectedOrganization.Projects?.Items != null)
                    {
                        MellatiaProject mellatiaProject = currentSelectedOrganization.Projects.Items.Find((MellatiaProject p) => p.Id == mellatiaSavedContext.ProjectId);
                        if (mellatiaProject != null && !string.IsNullOrEmpty(mellatiaProject.Name))
                        {
                            projectName = mellatiaProject.Name ?? "";
                        }
                    }
                }
            }
            // The organization label sits at y 0 and the project label at y 29, each 29 high,
            // filling the 58-pixel panel. ApplyHeights and ApplyFontsForDpi rely on this add
            // order: Controls[0], then Controls[1].
            Label organizationLabel = new Label
            {
                Text = organizationName,
                AutoSize = false,
                ForeColor = Color.FromArgb(102, 102, 102),
                Font = new Font(BaseFont.FontFamily, 10.5f, FontStyle.Regular),
                TextAlign = ContentAlignment.MiddleLeft,
                Location = new Point(0, 0),
                Size = new Size(MenuWidth, 29),
                Padding = new Padding(12, 0, 0, 0),
                Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)
            };
            Label projectLabel = new Label
            {
                Text = projectName,
                AutoSize = false,
                ForeColor = Color.FromArgb(102, 102, 102),
                Font = new Font(BaseFont.FontFamily, 9f, FontStyle.Regular),
                TextAlign = ContentAlignment.MiddleLeft,
                Location = new Point(0, 29),
                Size = new Size(MenuWidth, 29),
                Padding = new Padding(12, 0, 0, 0),
                Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)
            };
            orgProjectPanel.Controls.Add(organizationLabel);
            orgProjectPanel.Controls.Add(projectLabel);
            _orgProjectPanel = orgProjectPanel;
        }
        else
        {
            _orgProjectPanel = null;
        }
        // Top-docked controls added later are placed above earlier ones, so adding the rows first
        // and the header last puts the header at the top. Update order from the top: header,
        // organization panel, the asu.cfx.nx() row, then the save-as row.
        if (isUpdate)
        {
            Panel openInMellatiaRow = CreateRow(asu.cfx.nx(), onOpenInMellatia);
            Panel saveAsRow = CreateRow(asu.cfx.nY(), onSaveAs);
            _rows.Add(saveAsRow);
            _rows.Add(openInMellatiaRow);
            base.Controls.Add(saveAsRow);
            base.Controls.Add(openInMellatiaRow);
            base.Controls.Add(_orgProjectPanel);
            base.Controls.Add(panel);
        }
        else
        {
            // Only this row gets an action; the asu.cfx.nx() and asu.cfx.nY() rows use the
            // overload without one. Top-down order is header, this row, the nx row, then the nY
            // row.
            Panel saveAsRow = CreateRow(asu.cfx.ny(), onSaveAs);
            Panel inactiveOpenInMellatiaRow = CreateRow(asu.cfx.nx());
            Panel inactiveSaveAsRow = CreateRow(asu.cfx.nY());
            _rows.Add(inactiveSaveAsRow);
            _rows.Add(inactiveOpenInMellatiaRow);
            _rows.Add(saveAsRow);
            base.Controls.Add(inactiveSaveAsRow);
            base.Controls.Add(inactiveOpenInMellatiaRow);
            base.Controls.Add(saveAsRow);
            base.Controls.Add(panel);
        }
    }

    /// <summary>
    /// Builds a clickable row whose label fills it, and registers the label in _itemLabels for
    /// later font changes.
    /// </summary>
    private Panel CreateRow(string text, Action onClick)
    {
        Panel row = new Panel
        {
            Height = RowHeight,
            Dock = DockStyle.Top,
            BackColor = Color.White,
            Cursor = Cursors.Hand
        };
        row.Paint += delegate (object _, PaintEventArgs e)
        {
            using (Pen pen = new Pen(BorderColor))
            {
                e.Graphics.DrawLine(pen, 0, row.Height - 1, row.Width, row.Height - 1);
            }
        };
        Label label = new Label
        {
            Text = text,
            Dock = DockStyle.Fill,
            ForeColor = TextColor,
            Font = ItemFont,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(12, 0, 0, 0)
        };
        // The label covers the whole row, so the pointer is mostly over the label rather than the
        // row. Hover and click handlers therefore go on both, and the next MouseEnter after a
        // MouseLeave turns the highlight back on.
        void Highlight(bool on)
        {
            row.BackColor = (on ? HoverBackColor : Color.White);
            label.ForeColor = (on ? HoverTextColor : TextColor);
        }

        row.MouseEnter += delegate
        {
            Highlight(on: true);
        };
        row.MouseLeave += delegate
        {
            Highlight(on: false);
        };
        label.MouseEnter += delegate
        {
            Highlight(on: true);
        };
        label.MouseLeave += delegate
        {
            Highlight(on: false);
        };
        row.Click += delegate
        {
            // A null onClick leaves the row inert apart from its hover effect.
            onClick?.Invoke();
        };
        label.Click += delegate
        {
            onClick?.Invoke();
        };
        row.Controls.Add(label);
        _itemLabels.Add(label);
        return row;
    }

    /// <summary>
    /// Builds a grey, non-clickable row with the default cursor and no hover or click handlers. Its
    /// label still goes into _itemLabels, so it gets the DPI font too.
    /// </summary>
    private Panel CreateRow(string text)
    {
        Panel panel = new Panel
        {
            Height = RowHeight,
            Dock = DockStyle.Top,
            BackColor = Color.White,
            Cursor = Cursors.Default,
            TabStop = false
        };
        panel.Paint += delegate (object _, PaintEventArgs e)
        {
            using (Pen pen = new Pen(BorderColor))
            {
                e.Graphics.DrawLine(pen, 0, panel.Height - 1, panel.Width, panel.Height - 1);
            }
        };
        Label label = new Label
        {
            Text = text,
            Dock = DockStyle.Fill,
            ForeColor = DisabledTextColor,
            Font = ItemFont,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(12, 0, 0, 0)
        };
        panel.Controls.Add(label);
        _itemLabels.Add(label);
        return panel;
    }

    private static Font CreatePixelFont(Font baseFont, float pixelSize, FontStyle style)
    {
        // GraphicsUnit.Pixel makes pixelSize the em size in pixels, so the font size is not scaled
        // again for the screen DPI.
        return new Font(baseFont.FontFamily, pixelSize, style, GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Resizes the header to headerH, each row to rowH, and the organization panel to 1.5 rows
    /// holding two labels of 0.75 rows each. With rowH 39 the panel is (int)58.5 = 58 and each
    /// label is Math.Round(29.25) = 29, at y 0 and 29, matching the constructor. With rowH 40 the
    /// panel is 60 and the labels 30.
    /// </summary>
    public void ApplyHeights(int headerH, int rowH)
    {
        _header.Height = headerH;
        if (_orgProjectPanel != null)
        {
            // Layout is suspended while both labels move, so the panel lays them out once on
            // ResumeLayout.
            _orgProjectPanel.SuspendLayout();
            _orgProjectPanel.Height = (int)(rowH * 1.5);
            int labelHeight = (int)Math.Round(rowH * 0.75);
            // The labels take the panel's current client width rather than MenuWidth, so they
            // follow the panel's docked width.
            int clientSize = _orgProjectPanel.ClientSize.Width;
            if (_orgProjectPanel.Controls.Count > 0 && _orgProjectPanel.Controls[0] is Label organizationLabel)
            {
                organizationLabel.Location = new Point(0, 0);
                organizationLabel.Size = new Size(clientSize, labelHeight);
                organizationLabel.Padding = new Padding(12, 0, 0, 0);
            }
            if (_orgProjectPanel.Controls.Count > 1 && _orgProjectPanel.Controls[1] is Label projectLabel)
            {
                projectLabel.Location = new Point(0, labelHeight);
                projectLabel.Size = new Size(clientSize, labelHeight);
                projectLabel.Padding = new Padding(12, 0, 0, 0);
            }
            _orgProjectPanel.ResumeLayout();
        }
        foreach (Panel item in _rows)
        {
            item.Height = rowH;
        }
        // Relays the docked stack out with the new heights; the control's own Size is left
        // unchanged here.
        PerformLayout();
    }

    /// <summary>
    /// Points are 1/72 inch. For example, 10.5 pt at 96 DPI is 10.5 × 96 / 72 = 14 px and at 144
    /// DPI is 21 px; 9 pt at 96 DPI is 12 px.
    /// </summary>
    private static float PointsToPixels(float points, int dpi)
    {
        return points * dpi / 72f;
    }

    /// <summary>
    /// Rebuilds four pixel fonts from the message box font family for the given DPI: a bold 10.5 pt
    /// header font, 10.5 pt item and organization fonts, and a 9 pt project font. The old fonts are
    /// disposed first; on the first call the fields are null, so nothing is disposed.
    /// </summary>
    public void ApplyFontsForDpi(int dpi)
    {
        float headerPixelSize = PointsToPixels(10.5f, dpi);
        float itemPixelSize = PointsToPixels(10.5f, dpi);
        float organizationPixelSize = PointsToPixels(10.5f, dpi);
        float projectPixelSize = PointsToPixels(9f, dpi);
        _headerFont?.Dispose();
        _itemFont?.Dispose();
        _organizationFont?.Dispose();
        _projectFont?.Dispose();
        _headerFont = CreatePixelFont(SystemFonts.MessageBoxFont, headerPixelSize, FontStyle.Bold);
        _itemFont = CreatePixelFont(SystemFonts.MessageBoxFont, itemPixelSize, FontStyle.Regular);
        _organizationFont = CreatePixelFont(SystemFonts.MessageBoxFont, organizationPixelSize, FontStyle.Regular);
        _projectFont = CreatePixelFont(SystemFonts.MessageBoxFont, projectPixelSize, FontStyle.Regular);
        // Labels are found by position, so the header and the organization panel must keep their
        // labels at these indices.
        if (_header.Controls.Count > 0 && _header.Controls[0] is Label titleLabel)
        {
            titleLabel.Font = _headerFont;
        }
        if (_orgProjectPanel != null)
        {
            if (_orgProjectPanel.Controls.Count > 0 && _orgProjectPanel.Controls[0] is Label organizationLabel)
            {
                organizationLabel.Font = _organizationFont;
            }
            if (_orgProjectPanel.Controls.Count > 1 && _orgProjectPanel.Controls[1] is Label projectLabel)
            {
                projectLabel.Font = _projectFont;
            }
        }
        foreach (Label item in _itemLabels)
        {
            item.Font = _itemFont;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Only the fonts from ApplyFontsForDpi are released here; the static fonts are shared
            // by every instance.
            _headerFont?.Dispose();
            _itemFont?.Dispose();
            _organizationFont?.Dispose();
            _projectFont?.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Ignores the proposed size and reports the current Size, which the constructor set to 220 ×
    /// 156 or 220 × 175.
    /// </summary>
    public override Size GetPreferredSize(Size proposedSize)
    {
        return base.Size;
    }

    /// <summary>
    /// Runs once for the type. HoverBackColor takes one of two colors from
    /// FeatureConfiguration.MellatiaAuthentication as read at that moment, so later changes to that
    /// setting do not alter it.
    /// </summary>
    static SaveMenuContent()
    {
        BorderColor = ColorTranslator.FromHtml("#AFABAB");
        HeaderBackColor = ColorTranslator.FromHtml("#E7E6E6");
        HoverBackColor = (FeatureConfiguration.MellatiaAuthentication ? ColorTranslator.FromHtml("#332970") : ColorTranslator.FromHtml("#6100FF"));
        TextColor = ColorTranslator.FromHtml("#111111");
        HoverTextColor = ColorTranslator.FromHtml("#F5F5F5");
        DisabledTextColor = ColorTranslator.FromHtml("#777777");
        BaseFont = SystemFonts.MessageBoxFont;
        HeaderFont = new Font(BaseFont.FontFamily, 10.5f, FontStyle.Bold);
        ItemFont = new Font(BaseFont.FontFamily, 10.5f, FontStyle.Regular);
        OrganizationFont = new Font(BaseFont.FontFamily, 10.5f, FontStyle.Regular, GraphicsUnit.Point);
        ProjectFont = new Font(BaseFont.FontFamily, 9f, FontStyle.Regular, GraphicsUnit.Point);
    }
}
