/*
 * Card body for the team-invitation guide; its link button raises PrimaryActionRequested for the
 * hosting shell window to act on and close.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Elsa.Forms.Guide;

public partial class TeamInvitationGuideContent : UserControl, IGuideContent
{
    public event EventHandler? PrimaryActionRequested;

    public TeamInvitationGuideContent()
    {
        InitializeComponent();
    }

    public double BaseHeightPx
    {
        get
        {
            // With the shell's 70 units of chrome, this gives a 190-unit card at reference DPI.
            return 120;
        }
    }

    private void _PrimaryLinkButton_Click(object sender, RoutedEventArgs e)
    {
        PrimaryActionRequested?.Invoke(this, EventArgs.Empty);
    }
}
