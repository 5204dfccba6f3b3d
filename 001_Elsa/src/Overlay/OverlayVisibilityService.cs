using R3;

namespace Elsa.Overlay;

/// <summary>
/// Whether the plugins' decorations are drawn over the documents: one switch for the whole
/// add-in (the ribbon's toggle and the menus read it), which every renderer follows.
/// </summary>
public class OverlayVisibilityService : IDisposable
{
    private readonly BehaviorSubject<bool> _isVisibleSubject;

    public OverlayVisibilityService(bool isVisible = true)
    {
        _isVisibleSubject = new BehaviorSubject<bool>(isVisible);
    }

    public bool IsVisible => _isVisibleSubject.Value;

    /// <summary>
    /// The current value at once, then each change.
    /// </summary>
    public Observable<bool> IsVisibleChanged => _isVisibleSubject.DistinctUntilChanged();

    public void Toggle()
    {
        _isVisibleSubject.OnNext(!_isVisibleSubject.Value);
    }

    public void Dispose()
    {
        _isVisibleSubject.Dispose();
    }
}
