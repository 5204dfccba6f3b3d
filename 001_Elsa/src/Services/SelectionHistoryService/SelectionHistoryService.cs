using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elsa.Logging;
using Elsa.Models;
using Microsoft.Extensions.Logging;
using R3;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elsa.Services.SelectionHistoryService;

/// <summary>
/// The selections made in one document, in order, with a current position that going back and
/// forward moves and selects in Word. A selection pushed while not at the newest entry drops the
/// entries after the current one, as a browser's history does. A push equal to the current entry
/// (for example the selection Word reports after going back) changes nothing.
/// </summary>
public class SelectionHistoryService : ISelectionHistoryService, IDisposable
{
    /// <summary>
    /// The oldest entries go once the history holds this many.
    /// </summary>
    private const int MaxEntries = 100;

    private readonly ILogger _logger = ElsaLogger.Instance.CreateLogger(nameof(SelectionHistoryService));
    private readonly Document _document;
    private readonly List<SelectionSnapshot> _entries = new();
    private readonly object _lock = new();
    private int _current = -1;

    public SelectionHistoryService(Document document)
    {
        _document = document;
    }

    public BehaviorSubject<bool> CanGoBackSubject { get; } = new(false);

    public BehaviorSubject<bool> CanGoForwardSubject { get; } = new(false);

    public bool CanGoBack => CanGoBackSubject.Value;

    public bool CanGoForward => CanGoForwardSubject.Value;

    public Action? AfterNavigation { get; set; }

    public void PushSelection(SelectionSnapshot selection)
    {
        lock (_lock)
        {
            if (_current >= 0 && _entries[_current] == selection)
            {
                return;
            }

            _entries.RemoveRange(_current + 1, _entries.Count - _current - 1);
            _entries.Add(selection);
            if (_entries.Count > MaxEntries)
            {
                _entries.RemoveAt(0);
            }

            _current = _entries.Count - 1;
            Publish();
        }
    }

    public bool GoBack() => Move(-1);

    public bool GoForward() => Move(1);

    /// <summary>
    /// Moves the current position by step and selects that entry in Word. When Word refuses the
    /// selection (the text is gone), the position does not move.
    /// </summary>
    private bool Move(int step)
    {
        SelectionSnapshot target;
        int previous;
        lock (_lock)
        {
            var index = _current + step;
            if (index < 0 || index >= _entries.Count)
            {
                return false;
            }

            target = _entries[index];
            previous = _current;
            _current = index;
            Publish();
        }

        try
        {
            var end = Math.Min(target.End, _document.Content.End);
            _document.Range(Math.Min(target.Start, end), end).Select();
        }
        catch (COMException e)
        {
            _logger.LogDebug(e, "The selection {Start}-{End} could not be restored", target.Start, target.End);
            lock (_lock)
            {
                _current = previous;
                Publish();
            }

            return false;
        }

        return true;
    }

    private void Publish()
    {
        CanGoBackSubject.OnNext(_current > 0);
        CanGoForwardSubject.OnNext(_current < _entries.Count - 1);
    }

    public void Dispose()
    {
        CanGoBackSubject.Dispose();
        CanGoForwardSubject.Dispose();
    }
}
