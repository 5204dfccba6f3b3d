/*
 * Tracks whether a given window's backstage is open, and publishes the state as a BehaviorSubject
 * that starts at false. An external subject of (hwnd, visible) pairs, filtered to this window, can
 * set the value to true or to false. A WinEvent hook on foreground changes can only clear it. It
 * does so when this window comes to the foreground while the value is true and a visible child of
 * the checked class is found. Dispose sets the flag first, so hook callbacks that arrive late
 * return early.
 */
using Elsa.Windows;
using JetBrains.Annotations;
using R3;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Elsa.Services.AddinServices;

[UsedImplicitly]
public class WindowBackstageObserver : IDisposable {
	private const uint EventSystemForeground = 3;

	public readonly BehaviorSubject<bool> BackstageOpened;
	private readonly IDisposable _subs;
	private readonly HookHandle _hook;
	[CanBeNull]
	private readonly Win32.WinEventDelegate _delegate;
	private readonly IntPtr _hwnd;
	private bool _isDisposed;

	public WindowBackstageObserver(
		Subject<(int hwnd, bool visible)> subject,
		int hwnd) {
		BackstageOpened = new BehaviorSubject<bool>(false);
		_hwnd = (IntPtr)hwnd;
		_subs = subject.Subscribe(v => {
			if(v.hwnd == hwnd)
				BackstageOpened.OnNext(v.visible);
		});
		// The field keeps the callback delegate reachable for as long as this observer exists,
		// while the native hook may still call it.
		_delegate = OnWindowShowChanged;
		var processId = (uint)0;
		// The process id comes from the window's owning thread. If the handle is zero or the
		// lookup yields 0, the current process is used instead.
		if(_hwnd != IntPtr.Zero) {
			Win32.GetWindowThreadProcessId(_hwnd, out var pid);
			processId = pid;
		}

		if(processId == 0)
			processId = (uint)Process.GetCurrentProcess().Id;
		// eventMin and eventMax are equal, so the hook receives only the foreground event, for
		// every thread of that one process.
		_hook = HookManager.Instance.InstallWinEventHook(
			EventSystemForeground,        // eventMin
			EventSystemForeground,        // eventMax
			IntPtr.Zero,                  // hmodWinEventProc (0 for out-of-context)
			_delegate,
			processId,                    // idProcess
			0,                            // idThread (0 for all threads)
			0,                            // dwFlags
			nameof(WindowBackstageObserver)
		);
	}

	public bool IsDisposed {
		get => _isDisposed;
		private set => _isDisposed = value;
	}


	/// <summary>
	/// The flag is set before the hook is released, so a callback already in flight sees IsDisposed
	/// and does nothing.
	/// </summary>
	public void Dispose() {
		IsDisposed = true;
		_hook.Dispose();
		_subs.Dispose();
		BackstageOpened.Dispose();
	}

	private void OnWindowShowChanged(
		IntPtr hook,
		uint eventType,
		IntPtr hwnd,
		int idObject,
		int idChild,
		uint dwEventThread,
		uint dwmsEventTime) {
		if(IsDisposed)
			return;
		if(eventType != EventSystemForeground)
			return;
		if(hwnd != _hwnd)
			return;
		// The hook only acts while the value is true, so this path can clear the state but never
		// set it.
		if(BackstageOpened.Value)
			if(ContainsVisibleWindowWithClass(_hwnd)) {
				BackstageOpened.OnNext(false);
			}
	}

	/// <summary>
	/// Enumerates the window's child windows and skips any that are invisible, whose rectangle
	/// cannot be read, or that have zero area. The callback returns false on the first child whose
	/// class name matches, which stops the enumeration early.
	/// </summary>
	private static bool ContainsVisibleWindowWithClass(IntPtr hwnd) {
		var foundVisible = false;

		Win32.EnumChildWindows(
			hwnd,
			(child,
				_) => {
				if(!Win32.IsWindowVisible(child))
					return true;

				if(!Win32.GetWindowRect(child, out var rect))
					return true;

				// For example, Left=10 and Right=10 give a zero width, so that child is skipped.
				if(rect.Right <= rect.Left || rect.Bottom <= rect.Top)
					return true;

				var sb = new StringBuilder(128);
				Win32.GetClassName(child, sb, sb.Capacity);

				if(sb.ToString() == "bosa_sdm_Mso96") {
					foundVisible = true;
					return false;
				}

				return true;
			},
			IntPtr.Zero
		);

		return foundVisible;
	}
}
