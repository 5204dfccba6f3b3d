/*
 * Finds inline comments written as (--...--) in the document's paragraphs and publishes them to
 * subscribers. OnUpdate, also reached through RefreshAsync, scans the revision-applied text of
 * each virtual paragraph with Matcher, maps each match back to offsets through the paragraph's
 * RestoreRange, and pushes the full list through a BehaviorSubject, so a late subscriber first
 * receives the latest list. The plugin supplies no decorations or popovers and ignores selection
 * changes.
 */
using Elsa.Models;
using Elsa.Overlay;
using Elsa.Services.VirtualDocumentService;
using R3;

namespace Elsa.Plugins.CommentPlugin;

public class CommentPlugin : IPlugin, ICommentPlugin
{
    private readonly VirtualDocumentService _VirtualDocumentService;
    /// <summary>
    /// Starts with an empty list, so subscribers receive an empty result before the first scan.
    /// </summary>
    private readonly BehaviorSubject<List<InlineComment>> _commentSubject = new(new List<InlineComment>());

    private int _lastVersion;

    public CommentPlugin(VirtualDocumentService documentDataService)
    {
        _VirtualDocumentService = documentDataService;
        _lastVersion = -1;
    }

    public IDisposable Subscribe(Action<List<InlineComment>> onCommentUpdated)
    {
        return _commentSubject.AsObservable().Subscribe(onCommentUpdated);
    }

    public Task RefreshAsync(CancellationToken token)
    {
        return OnUpdate(token);
    }

    public bool IsSlowPlugin => false;

    public Task OnUpdate(CancellationToken token)
    {
        // With no paragraphs loaded nothing is published and subscribers keep their previous list.
        if (_VirtualDocumentService.VirtualParagraphs == null) return Task.CompletedTask;

        if (token.IsCancellationRequested) return Task.CompletedTask;

        var comments = new List<InlineComment>(_VirtualDocumentService.VirtualParagraphs.Count);

        // The version is read before scanning and stored only once the scan finishes without
        // cancellation.
        var version = _VirtualDocumentService.Version;

        for (var i = 0; i < _VirtualDocumentService.VirtualParagraphs.Count; i++)
        {
            if (token.IsCancellationRequested) return Task.CompletedTask;

            var paragraph = _VirtualDocumentService.VirtualParagraphs[i];

            var matches = Matcher.FindAllInlineComment(paragraph.RevisionAppliedText);
            foreach (var (index, value) in matches)
            {
                if (token.IsCancellationRequested) return Task.CompletedTask;

                var end = index + value.Length;

                var restoredRange = paragraph.RestoreRange(new OffsetRange(index, end));

                // A match that maps to no range is skipped.
                if (restoredRange.Ranges.Count <= 0) continue;

                // When a match restores to several ranges, the comment spans from the start of the
                // first to the end of the last, e.g. ranges 4–9 and 12–20 give 4–20.
                var normalizeStart = restoredRange.Ranges.First().Start;
                var normalizeEnd = restoredRange.Ranges.Last().End;

                var content = WordText.Cleanup(value);

                comments.Add(new InlineComment(i, content, normalizeStart, normalizeEnd));
            }
        }
        
        // Any cancellation, here or inside the loops, returns before publishing, so subscribers
        // never see a partial list.
        if (token.IsCancellationRequested) return Task.CompletedTask;
        
        _lastVersion = version;
        _commentSubject.OnNext(comments);

        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _commentSubject.OnCompleted();
        _commentSubject.Dispose();
    }

    public List<DecorationRange> GetDecorationRanges(OffsetRange visibleOffsetRange)
    {
        return new List<DecorationRange>();
    }

    public void OnSelectionChanged(SelectionSnapshot selection, bool mouseMove)
    {
    }

    public PopoverConfig? FindPopover(string Key)
    {
        return null;
    }
}
