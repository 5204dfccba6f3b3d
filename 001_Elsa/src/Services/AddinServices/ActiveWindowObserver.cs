using Elsa.Windows;
using R3;
using System;

namespace Elsa.Services.AddinServices;

/// <summary>
/// Reports the window that becomes the foreground window, in any process, as its handle. One
/// observer serves every floating menu, which compares the handle's root with its Word window.
/// </summary>
public class ActiveWindowObserver : IDisposable {
	private const uint EventSystemForeground = 3;

	private readonly Subject<int> _activeWindow = new();
	/// <summary>
	/// Kept in a field so that it stays reachable while native code holds it as the hook callback.
	/// </summary>
	private readonly Win32.WinEventDelegate _delegate;
	private readonly HookHandle _hook;
	private bool _isDisposed;

	public ActiveWindowObserver() {
		_delegate = OnForegroundChanged;
		// Process and thread 0: foreground changes of every window on the desktop are reported.
		_hook = HookManager.Instance.InstallWinEventHook(
			EventSystemForeground,
			EventSystemForeground,
			IntPtr.Zero,
			_delegate,
			0,
			0,
			0,
			nameof(ActiveWindowObserver)
		);
	}

	/// <summary>
	/// Handles of the windows brought to the foreground, in order; nothing is replayed to a late
	/// subscriber.
	/// </summary>
	public Observable<int> ActiveWindowObservable => _activeWindow;

	public void Dispose() {
		if(_isDisposed)
			return;
		_isDisposed = true;
		_hook.Dispose();
		_activeWindow.Dispose();
	}

	private void OnForegroundChanged(
		IntPtr hook,
		uint eventType,
		IntPtr hwnd,
		int idObject,
		int idChild,
		uint dwEventThread,
		uint dwmsEventTime) {
		if(_isDisposed || eventType != EventSystemForeground)
			return;
		_activeWindow.OnNext(hwnd.ToInt32());
	}
}
