/*
 * Runs delegates on the thread that owns a hidden InvakeDummyForm and reports their outcome back
 * to the caller as a Task. The constructor shows the form at zero opacity so its window handle
 * gets created, then hides it; HandleCreated completes _formContextSetter with the
 * SynchronizationContext current at that moment. Every public method first awaits that task, then
 * hands a wrapper to TryInvoke (Form.Invoke) or TryBeginInvoke (Form.BeginInvoke). The wrapper
 * restores the captured context if its thread has none, runs the work, and passes the result or
 * exception through a TaskCompletionSource. If the form is disposed or has no handle, the methods
 * finish without running the work, and the generic ones return default.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Services.Dispatcher
{
	public class InvokableForm : IInvokable
    {
        private readonly InvakeDummyForm            _invokeForm;
        /// <summary>
        /// Completed once by HandleCreated; until then every public method waits on it, so calls
        /// made before the handle exists are held rather than failing.
        /// </summary>
        private readonly TaskCompletionSource<SynchronizationContextManager> _formContextSetter;

        public InvokableForm()
        {
            _formContextSetter = new TaskCompletionSource<SynchronizationContextManager>();
            _invokeForm        = new InvakeDummyForm();

            // Subscribed before Show, which creates the handle; subscribing later would miss the
            // event and leave every call waiting forever.
            _invokeForm.HandleCreated += HandleCreated;
            // Zero opacity keeps the Show needed for handle creation from appearing on screen.
            _invokeForm.Opacity       =  0;
            _invokeForm.Show();
            _invokeForm.CreateControl();
            // Hiding does not destroy the handle, so Invoke still works on the hidden form.
            _invokeForm.Hide();
        }
#pragma warning disable VSTHRD200

        /// <summary>
        /// Blocks the thread that reaches Invoke until func has run on the form's thread; func's
        /// exception is caught inside the wrapper and rethrown by awaiting res.
        /// </summary>
        public async Task InvokeBlocked(Action func)
        {
            SynchronizationContextManager scManager = await _formContextSetter.Task
                                                                              .ConfigureAwait(false);

            if (IsValidInvokable())
            {
                // RunContinuationsAsynchronously keeps SetResult on the form's thread from running
                // the awaiting continuation inline there.
                var res = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (!TryInvoke(
                                   () =>
                                   {
                                       try
                                       {
                                           scManager.EnsureSynchronizationContextIsValid();
                                           func.Invoke();
                                           res.SetResult(true);
                                       }
                                       catch (Exception ex)
                                       {
                                           res.SetException(ex);
                                       }
                                   }
                                  ))
                {
                    // The form went away between the check and Invoke; the task completes quietly
                    // without func having run.
                    return;
                }

                await res.Task.ConfigureAwait(false);
            }
        }

#pragma warning restore VSTHRD200

        /// <summary>
        /// Queues func with BeginInvoke instead, so no thread blocks while it waits; the returned
        /// task completes only when the queued wrapper has actually run.
        /// </summary>
        public async Task PostAsync(Action func)
        {
            SynchronizationContextManager sc = await _formContextSetter.Task
                                                                       .ConfigureAwait(false);

            if (IsValidInvokable())
            {
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (!TryBeginInvoke(() =>
                                 {
                                     try
                                     {
                                         sc.EnsureSynchronizationContextIsValid();
                                         func.Invoke();
                                         tcs.SetResult(true);
                                     }
                                     catch (Exception ex)
                                     {
                                         tcs.SetException(ex);
                                     }
                                 }))
                {
                    return;
                }

                await tcs.Task.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this one restores the context outside the try, so an
        /// exception from that step leaves the wrapper rather than reaching res.
        /// </summary>
        public async Task<T> InvokeBlocked<T>(Func<T> func)
        {
            SynchronizationContextManager scManager = await _formContextSetter.Task
                                                                              .ConfigureAwait(false);

            if (IsValidInvokable())
            {
                var res = new TaskCompletionSource<T>();
                if (!TryInvoke(() =>
                              {
                                  scManager.EnsureSynchronizationContextIsValid();
                                  try
                                  {
                                      T result = func.Invoke();
                                      res.SetResult(result);
                                  }
                                  catch (Exception exception)
                                  {
                                      res.SetException(exception);
                                  }
                              }))
                {
                    // default(T) here, such as null or 0, cannot be told apart from a real result
                    // of the same value.
                    return default;
                }

                return await res.Task.ConfigureAwait(false);
            }

            return default;
        }

        /// <summary>
        /// The async lambda becomes an async void Action, so Invoke returns at func's first
        /// incomplete await. After that, because of ConfigureAwait(false), the remainder and
        /// SetResult may run off the form's thread; completion is observed only through res.
        /// </summary>
        public async Task InvokeAsync(Func<Task> func)
        {
            SynchronizationContextManager scManager = await _formContextSetter.Task
                                                                              .ConfigureAwait(false);

            if (IsValidInvokable())
            {
                var res = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The try/catch must stay: in an async void delegate an unhandled exception would
                // not reach res and would be raised on the form's thread instead.
                if (!TryInvoke(async () =>
                                 {
                                     try
                                     {
                                         scManager.EnsureSynchronizationContextIsValid();
                                         await func.Invoke()
                                                   .ConfigureAwait(false);
                                         res.SetResult(true);
                                     }
                                     catch (Exception ex)
                                     {
                                         res.SetException(ex);
                                     }
                                 }))
                {
                    return;
                }

                await res.Task.ConfigureAwait(false);
            }
        }

        public async Task<T> InvokeAsync<T>(Func<Task<T>> func)
        {
            SynchronizationContextManager scManager = await _formContextSetter.Task
                                                                              .ConfigureAwait(false);

            if (IsValidInvokable())
            {
                var res = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                // As InvokeAsync(Func<Task>), with func's result carried out through res.
                if (!TryInvoke(async () =>
                                 {
                                     try
                                     {
                                         scManager.EnsureSynchronizationContextIsValid();
                                         // SetResult waits for func's task to finish; if that task
                                         // faults, the exception goes to the catch and then to the
                                         // caller.
                                         res.SetResult(await func.Invoke()
                                                                 .ConfigureAwait(false));
                                     }
                                     catch (Exception ex)
                                     {
                                         res.SetException(ex);
                                     }
                                 }))
                {
                    return default!;
                }

                return await res.Task.ConfigureAwait(false);
            }

            return default!;
        }

        /// <summary>
        /// Both conditions are needed: Invoke and BeginInvoke require a live handle, and a disposed
        /// form cannot provide one.
        /// </summary>
        private bool IsValidInvokable()
        {
            return !_invokeForm.IsDisposed && _invokeForm.IsHandleCreated;
        }

        /// <summary>
        /// Checks again because the form can be disposed after the public method's own check. The
        /// two catches turn the exceptions Invoke raises for a disposed or handle-less control into
        /// false.
        /// </summary>
        private bool TryInvoke(Action f)
        {
            try
            {
                if (!IsValidInvokable())
                {
                    return false;
                }

                _invokeForm.Invoke(f);
                return true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// True means only that f was queued, not that it has run; the caller's
        /// TaskCompletionSource tracks when it actually runs.
        /// </summary>
        private bool TryBeginInvoke(Action f)
        {
            try
            {
                if (!IsValidInvokable())
                {
                    return false;
                }

                _invokeForm.BeginInvoke(f);
                return true;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on the thread creating the handle during Show, so the captured context belongs to
        /// the form's own thread.
        /// </summary>
        private void HandleCreated(object s, EventArgs e)
        {
            _formContextSetter.SetResult(new SynchronizationContextManager(SynchronizationContext.Current));
        }
    }
}
