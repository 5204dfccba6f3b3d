using System;
using System.IO;
using System.Windows.Forms;
using Elsa.Forms.BaseTaskPane;
using Microsoft.Office.Tools;
using Xunit;

namespace Elsa.Tests.Host;

using Word = Microsoft.Office.Interop.Word;

/// <summary>
/// A task pane opened in a Word window gets its settings applied as the add-in's panes do, through the
/// Word and VSTO stand-ins.
/// </summary>
public class TaskPaneSettingsTests
{
    [Fact]
    public void ApplyToTaskPane_DocksThePaneRightOfTheWordWindowScaledForTheDpi()
    {
        string path = Path.Combine(TemporaryHome.Root, "pane.txt");
        File.WriteAllText(path, "First paragraph\nSecond paragraph\n");
        Word.Application word = new Word.Application();
        Word.Document document = word.Documents.Open(path);
        var addIn = new WordAddIn();
        addIn.Start(word);
        try
        {
            CustomTaskPane pane = addIn.CustomTaskPanes.Add(new UserControl(), "Elsa", word.ActiveWindow);

            // Office's dock enums are embedded interop types of Elsa, which another assembly can't name,
            // so the default settings are made without naming the constructor that takes them.
            var settings = (TaskPaneSettings)Activator.CreateInstance(typeof(TaskPaneSettings));
            settings.ApplyToTaskPane(pane, 144);

            object dock = pane.DockPosition;
            Assert.Equal("msoCTPDockPositionRight", dock.ToString());
            Assert.True(pane.Visible);
            Assert.Equal(720, pane.Width);
            Form wordWindow = (Form)Control.FromHandle(new IntPtr(document.ActiveWindow.Hwnd));
            Form paneWindow = pane.Control.FindForm();
            Assert.Same(wordWindow, paneWindow.Owner);
            Assert.Equal(wordWindow.Right, paneWindow.Left);
        }
        finally
        {
            addIn.Stop();
            document.Close();
        }
    }
}
