/*
 * Merges keyboard and optional mouse activity into one signal. Every key-down reported by a
 * KeyEventDetector becomes a Unit pulse on UserEvent. When a MouseDetector is given, every drag
 * end, left-button up and right-button up does too. Key codes and mouse payloads are discarded.
 */
using R3;
using System;

namespace Elsa.Windows
{
  /// <summary>
  /// 用户编辑事件源：把 <see cref="KeyEventDetector"/> 与 <see cref="MouseDetector"/> 的拖拽/左键/右键信号合流为统一的
  /// R3 Observable&lt;Unit&gt;。
  /// mouseDetector 传 null 时仅保留键盘信号。
  /// </summary>
  public class DocumentChangeUserEventSource : IDocumentChangeUserEventSource, IDisposable
  {
    private readonly Subject<Unit> subject = new();
    private readonly KeyEventDetector keyEventDetector;
    private readonly IDisposable mouseSubscriptions;

    public DocumentChangeUserEventSource(MouseDetector mouseDetector = null)
    {
      // Key codes reach this lambda from the detector's System.Threading.Timer callback, so key
      // pulses are raised on a thread-pool thread.
      keyEventDetector = new KeyEventDetector(code => OnChanged());

      if (mouseDetector != null)
      {
        mouseSubscriptions = Disposable.Combine(
          mouseDetector.DragEnded.Subscribe(code => OnChanged()),
          mouseDetector.MouseUpped.Subscribe(code => OnChanged()),
          mouseDetector.RightMouseUpped.Subscribe(code => OnChanged())
        );
      }
    }

    public Observable<Unit> UserEvent => subject;

    public void Dispose()
    {
      keyEventDetector.Dispose();
      mouseSubscriptions?.Dispose();
      subject.Dispose();
    }

    private void OnChanged()
    {
      subject.OnNext(Unit.Default);
    }
  }
}
