/*
 * Lets callers subscribe to inline comment list updates, getting a disposable back, and ask for a
 * cancellable refresh.
 */
using R3;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DisposableBag = System.Collections.Generic.List<System.IDisposable>;

namespace Elsa.Plugins.CommentPlugin;

public interface ICommentPlugin
{
    IDisposable Subscribe(Action<List<InlineComment>> onCommentUpdated);
    Task RefreshAsync(CancellationToken token);
}
