using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Plugins.CommentPlugin;
using Elsa.Plugins.Hlink;
using Elsa.Renderer;
using Elsa.Services.Dispatcher;
using Elsa.Services.Hlink;
using Elsa.Services.HTMLRenderer;
using Elsa.Services.NotationUnifyService;
using Elsa.Tests.Integrations;
using Elsa.Tests.Menus;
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

    /// <summary>
    /// Pumps Word's thread until the condition holds: the checks' first calls to the server
    /// stand-in can take seconds on a loaded machine, so this waits up to half a minute.
    /// </summary>
    internal static void PumpUntil(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            // DoEvents lets Word's thread run the callbacks the renderer posts back to it;
            // sleeping alone would hold them up.
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(10);
        }

        // The condition is evaluated once more here, so one that became true on the last pass
        // still passes.
        Assert.True(condition());
    }

    private static void WithRenderer(Action<Document, MellatiaRenderer> body, params Feature[] features)
        => UiThread.Run(() => Run(body, features));

    private static void Run(Action<Document, MellatiaRenderer> body, Feature[] features)
    {
        using var server = new LocalServer();
        using var overlay = new OverlayVisibilityService();
        var document = new Microsoft.Office.Interop.Word.Application().Documents.Add();
        // "\r" is Word's paragraph mark, so ArticleTwo starts at ArticleOne.Length + 1.
        document.Range(0, 0).Text = ArticleOne + "\r" + ArticleTwo;
        var window = document.ActiveWindow;
        var dispatcher = new AddinDispatcherService();
        // As the add-in adds the Hlink plugin when its feature is licensed.
        using var renderer = MellatiaRendererFactory.Create(window, server, overlay, features, dispatcher, r => features.Contains(Feature.Hlink)
            ? new[] { new HlinkPlugin(new HlinkHttpService(server), r.DocumentDataService, document, r.PopoverManager, new PopoverTextBlockRendererService(), new RecordingWebViewManager(), r.DocumentOperationService, window, dispatcher) }
            : []);
        try
        {
            body(document, renderer);
        }
        finally
        {
            // Closing without saving runs in finally, so a failing check still closes the document
            // without writing it anywhere.
            object save = WdSaveOptions.wdDoNotSaveChanges;
            document.Close(ref save);
        }
    }

    [Fact]
    public void ReadingTheDocument_GivesTheDecorationsOfTheNumberingReferencesAndNgWords()
    {
        WithRenderer((document, renderer) =>
        {
            // Not awaited: the results are polled with PumpUntil, which keeps Word's thread
            // pumping while the render runs.
            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);

            // The + 1 skips the paragraph mark. ArticleOne has 17 characters, so the second
            // article starts at 18, the reference at 18 + 4 = 22 and the NG word at 18 + 14 = 32.
            var secondStart = ArticleOne.Length + 1;
            var reference = secondStart + ArticleTwo.IndexOf("第一条", StringComparison.Ordinal);
            var ngWord = secondStart + ArticleTwo.IndexOf("ちゃんと", StringComparison.Ordinal);
            bool Has(OverlayStyle style, int start, string text) => renderer.Decorations.Any(d =>
                d.RenderParams.Any(p => p.Style == style) && d.Range.Start == start && d.Range.Text == text);
            PumpUntil(() => Has(OverlayStyle.Border, reference, "第一条") && Has(OverlayStyle.WavyBorder, ngWord, "ちゃんと"));

            var anchor = renderer.NumberingPlugin.Anchors.Single(a => a.Start == reference);
            // The reference in the second article points at the first paragraph, the article it
            // names.
            Assert.Equal(renderer.DocumentDataService.VirtualParagraphs![0].ID, anchor.TargetVirtualParagraphID);
            // NG word ranges are relative to their paragraph, so ParagraphStart is added to reach
            // document positions.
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

            PumpUntil(() => comments.Count == 1);
            // The comment is in paragraph 1 and runs from "(--" to the end of that paragraph: (1,
            // 22, 31).
            Assert.Equal((1, ArticleTwo.IndexOf("(--", StringComparison.Ordinal), ArticleTwo.Length),
                (comments[0].ParagraphIndex, comments[0].Start, comments[0].End));
        });
    }

    [Fact]
    public void RenumberingTheArticles_RewritesTheReferencesToThem_WhenAutoRenumberIsOn()
    {
        WithRenderer((document, renderer) =>
        {
            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);
            var reference = ArticleOne.Length + 1 + ArticleTwo.IndexOf("第一条", StringComparison.Ordinal);
            // Waits until the first render has resolved the reference and finished linting, so the
            // edits below start from a settled state.
            PumpUntil(() => renderer.NumberingPlugin.Anchors.Any(a => a.Start == reference && a.TargetVirtualParagraphID != default)
                && renderer.LintPlugin.NgWordOutput.NgWords.Count > 0);
            renderer.NumberingPlugin.AutoRenumberReferencesEnabled = true;

            // A new first article; the old ones become the second and third.
            document.Range(ArticleOne.Length + 1, ArticleOne.Length + 4).Text = "第三条";
            document.Range(0, 3).Text = "第二条";
            // The edits run from the back of the document forward; inserting at 0 first would
            // shift the offsets worked out from ArticleOne.
            document.Range(0, 0).Text = "第一条　新しい条を置く。\r";
            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);

            // Paragraph 3 is the old second article; its reference to the old first article must
            // now read 第二条.
            PumpUntil(() => document.Paragraphs[3].Range.Text.StartsWith("第三条　第二条の目的のため", StringComparison.Ordinal));
        });
    }

    [Fact]
    public void Youjiyougo_MarksAWordOfficialWritingSpellsInKana()
    {
        WithRenderer((document, renderer) =>
        {
            document.Range(0, 0).Text = "但し、";
            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);

            // The plugin exists only because Feature.Youjiyougo is passed to WithRenderer.
            PumpUntil(() => renderer.YoujiyougoPluginIfEnabled!.Lints.Count > 0);
            var (lint, ranges) = renderer.YoujiyougoPluginIfEnabled!.Lints.Single();
            Assert.Equal("但し", lint.Word);
            Assert.Equal("但し", document.Range(ranges.Single().Start, ranges.Single().End).Text);
        }, Feature.Youjiyougo);
    }

    [Fact]
    public void NotationUnify_FindsTheRegisteredRuleInEachParagraph()
    {
        WithRenderer((document, renderer) =>
        {
            var plugin = renderer.NotationUnifyPluginIfEnabled!;
            var registered = plugin.RegisterRulesAsync(new NotationUnifyRegisterArgs(new[] { new NotationUnifyRegisterRulePayload("goal", "目的", "目標", "「目標」に統一します。") }), CancellationToken.None);
            // Reading Result blocks, so it is read only once the task has completed and Word's
            // thread keeps pumping until then.
            PumpUntil(() => registered.IsCompleted);
            Assert.True(registered.Result);
            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);

            PumpUntil(() => plugin.Results.Count > 0);
            var result = plugin.Results.Single();
            Assert.Equal(("goal", "目標"), (result.EntryId, result.To));
            // "目的" appears in both articles, so one rule result covers paragraphs 0 and 1.
            Assert.Equal(new[] { 0, 1 }, result.Locations.Select(l => l.ParagraphIndex));
            Assert.All(result.Range.Ranges, r => Assert.Equal("目的", document.Range(r.Start, r.End).Text));
        }, Feature.NotationUnify);
    }

    [Fact]
    public void Hlink_HighlightsTheStatuteReferenceTheServerFinds()
    {
        WithRenderer((document, renderer) =>
        {
            document.Range(0, 0).Text = "民法第九十条による。\r";
            _ = renderer.ReRenderTextAreaAsync(CancellationToken.None);

            // The new paragraph is inserted before the articles, so the statute reference starts
            // at 0.
            PumpUntil(() => renderer.Decorations.Any(d => d.Range.Start == 0 && d.Range.Text == "民法第九十条"));
            Assert.Equal("民法", renderer.HlinkPlugin!.DecorationsSubject.Value.Single().HouName);
        }, Feature.Hlink);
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
            // Only two selections were made, so there is no step back past the first one.
            Assert.False(renderer.GoBackToPreviousSelection());

            Assert.True(renderer.GoForwardToNextSelection());
            Assert.Equal((20, 23), (document.ActiveWindow.Selection.Start, document.ActiveWindow.Selection.End));
            // After going forward again the second selection is the last one, so there is nothing
            // further.
            Assert.False(renderer.GoForwardToNextSelection());
        });
    }
}
