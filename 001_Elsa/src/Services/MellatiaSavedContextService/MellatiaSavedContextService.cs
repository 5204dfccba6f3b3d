using System;
using System.Collections.Generic;

namespace Elsa.Services.MellatiaSavedContextService;

/// <summary>
/// Keeps each Word window's Mellatia saved context in memory, by window handle, and tells the
/// subscribers of a handle when its context is set or cleared.
/// </summary>
public sealed class MellatiaSavedContextService : IMellatiaSavedContextService
{
    private static readonly Lazy<MellatiaSavedContextService> Instance = new(() => new MellatiaSavedContextService());

    private readonly object _lock = new();
    private readonly Dictionary<int, MellatiaSavedContext> _contexts = new();
    private readonly Dictionary<int, List<Action<MellatiaSavedContext?>>> _subscribers = new();

    /// <summary>
    /// The one store the add-in's windows share.
    /// </summary>
    public static MellatiaSavedContextService GetInstance() => Instance.Value;

    public void SetMellatiaSavedContext(int hwnd, string projectId, string documentId)
    {
        var context = new MellatiaSavedContext(projectId, documentId, DateTime.Now);
        lock (_lock)
        {
            _contexts[hwnd] = context;
        }

        Notify(hwnd, context);
    }

    public MellatiaSavedContext? GetMellatiaSavedContext(int hwnd)
    {
        lock (_lock)
        {
            return _contexts.TryGetValue(hwnd, out var context) ? context : null;
        }
    }

    public void ClearMellatiaSavedContext(int hwnd)
    {
        bool removed;
        lock (_lock)
        {
            removed = _contexts.Remove(hwnd);
        }

        // Subscribers hear of a clear only when there was a context to clear.
        if (removed)
        {
            Notify(hwnd, null);
        }
    }

    public IDisposable SubscribeToMetadataChanges(int hwnd, Action<MellatiaSavedContext?> callback)
    {
        lock (_lock)
        {
            if (!_subscribers.TryGetValue(hwnd, out var callbacks))
            {
                _subscribers[hwnd] = callbacks = new List<Action<MellatiaSavedContext?>>();
            }

            callbacks.Add(callback);
        }

        return new Subscription(this, hwnd, callback);
    }

    private void Notify(int hwnd, MellatiaSavedContext? context)
    {
        // The callbacks run outside the lock, on a copy, so one may subscribe or unsubscribe.
        Action<MellatiaSavedContext?>[] callbacks;
        lock (_lock)
        {
            if (!_subscribers.TryGetValue(hwnd, out var list))
            {
                return;
            }

            callbacks = list.ToArray();
        }

        foreach (var callback in callbacks)
        {
            callback(context);
        }
    }

    private void Unsubscribe(int hwnd, Action<MellatiaSavedContext?> callback)
    {
        lock (_lock)
        {
            if (_subscribers.TryGetValue(hwnd, out var callbacks) && callbacks.Remove(callback) && callbacks.Count == 0)
            {
                _subscribers.Remove(hwnd);
            }
        }
    }

    private sealed class Subscription(MellatiaSavedContextService owner, int hwnd, Action<MellatiaSavedContext?> callback) : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            owner.Unsubscribe(hwnd, callback);
        }
    }
}
