/*
 * Card body for the proof-assist guide. Its link button raises PrimaryActionRequested, which the
 * shell window turns into the primary callback followed by an animated close.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Elsa.Forms.Guide;

/// <summary>
/// 文章簡易校正アシストガイドの表示内容です。
/// </summary>
public partial class ProofAssistGuideContent : UserControl, IGuideContent
{
    public event EventHandler? PrimaryActionRequested;

    public ProofAssistGuideContent()
    {
        InitializeComponent();
    }

    public double BaseHeightPx
    {
        get
        {
            // Added to the shell's 70 units of chrome, giving a 166.5-unit card at reference DPI.
            return 96.5;
        }
    }

    private void _PrimaryLinkButton_Click(object sender, RoutedEventArgs e)
    {
        PrimaryActionRequested?.Invoke(this, EventArgs.Empty);
    }
}
