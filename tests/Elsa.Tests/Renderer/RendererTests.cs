using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Plugins.CommentPlugin;
using Elsa.Renderer;
using Elsa.Services.Dispatcher;
using Elsa.Tests.Integrations;
using Elsa.Tests.WebView;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace Elsa.Tests.Renderer;

/// <summary>
/// A document opened in the Word stand-in, with the renderer of its window made as the add-in makes
/// it, on a thread that runs as Word's UI thread; the checks go to the server stand-in.
/// </summary>
public class RendererTests
{
    private const string ArticleOne = "第一条　この法律は、目的を定める。";
    private const string ArticleTwo = "第二条　第一条の目的のため、ちゃんと定める。(--要確認--)";

    private static void WithRenderer(Action<Document, MellatiaRenderer> body)
    {
        UiThread.Run(() =>
        {
            using var server = new LocalServer();
            using var overlay = new OverlayVisibilityService();
            var document = new Application().Documents.Add();
            document.Range(0, 0).Text = ArticleOne + "\r" + ArticleTwo;
            using var renderer = MellatiaRendererFactory.Create(document.ActiveWindow, server, overlay, Array.Empty<Feature>(), new AddinDispatcherService());
            try
            {
                body(document, renderer);
            }
            finally
            {
                object save = WdSaveOptions.wdDoNotSaveChanges;
                document.Close(ref save);
            }
        });
    }

    [Fact]
    public void ReadingTheDocument_GivesTheDecorationsOfTheNumberingReferencesAndNgWords()
    {
        WithRenderer((document, renderer) =>
        {
            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);

            var secondStart = ArticleOne.Length + 1;
            var reference = secondStart + ArticleTwo.IndexOf("第一条", StringComparison.Ordinal);
            var ngWord = secondStart + ArticleTwo.IndexOf("ちゃんと", StringComparison.Ordinal);
            bool Has(OverlayStyle style, int start, string text) => renderer.Decorations.Any(d =>
                d.RenderParams.Any(p => p.Style == style) && d.Range.Start == start && d.Range.Text == text);
            UiThread.PumpUntil(() => Has(OverlayStyle.Border, reference, "第一条") && Has(OverlayStyle.WavyBorder, ngWord, "ちゃんと"));

            var anchor = renderer.NumberingPlugin.Anchors.Single(a => a.Start == reference);
            Assert.Equal(renderer.DocumentDataService.VirtualParagraphs![0].ID, anchor.TargetVirtualParagraphID);
            Assert.Equal("ちゃんと", renderer.LintPlugin.NgWordOutput.NgWords.Single().Span.Ranges.Select(r =>
                document.Range(r.ParagraphStart + r.Start, r.ParagraphStart + r.End).Text).Single());
        });
    }

    [Fact]
    public void ReadingTheDocument_PublishesItsInlineComments()
    {
        WithRenderer((document, renderer) =>
        {
            List<InlineComment> comments = [];
            using var subscription = renderer.CommentPlugin.Subscribe(list => comments = list);

            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);

            UiThread.PumpUntil(() => comments.Count == 1);
            Assert.Equal((1, ArticleTwo.IndexOf("(--", StringComparison.Ordinal), ArticleTwo.Length),
                (comments[0].ParagraphIndex, comments[0].Start, comments[0].End));
        });
    }

    [Fact]
    public void SelectionHistory_GoesBackAndForwardThroughTheSelectionsMade()
    {
        WithRenderer((document, renderer) =>
        {
            document.Range(2, 4).Select();
            document.Range(20, 23).Select();

            Assert.True(renderer.GoBackToPreviousSelection());
            Assert.Equal((2, 4), (document.ActiveWindow.Selection.Start, document.ActiveWindow.Selection.End));
            Assert.False(renderer.GoBackToPreviousSelection());

            Assert.True(renderer.GoForwardToNextSelection());
            Assert.Equal((20, 23), (document.ActiveWindow.Selection.Start, document.ActiveWindow.Selection.End));
            Assert.False(renderer.GoForwardToNextSelection());
        });
    }

    [Fact]
    public void OverlayToggle_FlipsIsVisible()
    {
        using var overlay = new OverlayVisibilityService();

        overlay.Toggle();
        Assert.False(overlay.IsVisible);
        overlay.Toggle();
        Assert.True(overlay.IsVisible);
    }
}
