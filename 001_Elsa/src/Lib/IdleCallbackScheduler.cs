#nullable enable

using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Word;
using WinForms = System.Windows.Forms;

namespace Elsa.Lib;

/**
 * <summary>
 * Represents a scheduler for idle callbacks in a Microsoft Word application.
 * </summary>
 */
public sealed class IdleCallbackScheduler : IDisposable, IIdleCallbackScheduler
{
    /** <summary>
     * Event that is triggered when the application becomes idle.
     * </summary>
     */
    public event EventHandler? Idle;
    /** <summary>
     * Event handler for the document change event.
     * </summary>
     */
    private readonly ApplicationEvents4_DocumentChangeEventHandler _documentChangeEventHandler;
    /** <summary>
     * The duration a user can be idle before the application idle event is triggered.
     * </summary>
     */
    private readonly TimeSpan _idleDuration;
    /** <summary>
     * The timer used to monitor the user's activity. If the user is idle for a specified period of
     * time, the application idle event is triggered.
     * </summary>
     */
    private readonly WinForms.Timer _monitoringTimer;
    /** <summary>
     * Event handler for the window before double click event.
     * </summary>
     */
    private readonly ApplicationEvents4_WindowBeforeDoubleClickEventHandler _windowBeforeDoubleClickEventHandler;
    /** <summary>
     * Event handler for the window before right click event.
     * </summary>
     */
    private readonly ApplicationEvents4_WindowBeforeRightClickEventHandler _windowBeforeRightClickEventHandler;
    /** <summary>
     * Event handler for the window selection change event.
     * </summary>
     */
    private readonly ApplicationEvents4_WindowSelectionChangeEventHandler _windowSelectionChangeEventHandler;
    /** <summary>
     * The application instance to monitor.
     * </summary>
     */
    private readonly Microsoft.Office.Interop.Word.Application _word;
    /** <summary>
     * Flag indicating whether the user is idle.
     * </summary>
     */
    private bool _isIdle;

    /** <summary>
     * Disposes the timer.
     * </summary>
     */
    public void Dispose()
    {
        Stop();
        // The Word handlers are removed using the delegate instances kept in fields, because
        // removal needs the same delegates that were added.
        _monitoringTimer.Dispose();
        ((ApplicationEvents4_Event)_word).WindowSelectionChange -= _windowSelectionChangeEventHandler;
        ((ApplicationEvents4_Event)_word).WindowBeforeRightClick -= _windowBeforeRightClickEventHandler;
        ((ApplicationEvents4_Event)_word).WindowBeforeDoubleClick -= _windowBeforeDoubleClickEventHandler;
        ((ApplicationEvents4_Event)_word).DocumentChange -= _documentChangeEventHandler;
    }
    /** <summary>
     * Starts the Idle Callback Scheduler.
     * </summary>
     */
    public void Start()
    {
        // The first tick can raise Idle at once if there has been no input for the idle duration.
        _monitoringTimer.Start();
    }
    /** <summary>
     * Stops the Idle Callback Scheduler.
     * </summary>
     */
    private void Stop()
    {
        _monitoringTimer.Stop();
    }
    /** <summary>
     * Resets the idle status of the IdleCallbackScheduler.
     * </summary>
     */
    private void Reset()
    {
        // Only clears the latch. Idle is raised again once input has been quiet for the idle
        // duration.
        _isIdle = false;
    }
    /** <summary>
     * Checks the user's idle duration and triggers the Idle event if the user has been idle for a
     * specified duration.
     * </summary>
     * <param name="sender">The object that raised the event.</param>
     * <param name="e">The event arguments.</param>
     */
    private void OnMonitoringTimerTick(object? sender, EventArgs e)
    {
        // Idle is raised once per idle period: the flag latches it until recent input or a Word
        // event clears it. WinForms.Timer ticks on the UI thread, so handlers run there.
        if (!_isIdle)
        {
            // If the user was not idle and has now been idle for the idle duration, trigger the
            // idle event.
            if (GetIdleDuration() >= _idleDuration)
            {
                _isIdle = true;
                Idle?.Invoke(this, EventArgs.Empty);
            }
        }
        // If the user is idle but has been active within the idle duration, reset the idle status.
        else if (GetIdleDuration() < _idleDuration)
        {
            _isIdle = false;
        }
    }
    /** <summary>
     * Retrieves the duration of user inactivity.
     * </summary>
     * <returns>The duration of user inactivity.</returns>
     */
    [DllImport("user32.dll")]
    private static extern bool GetLastInputInfo(ref LastInputInfo plii);
    /// <summary>
    /// Idle time is session-wide, measured from the last keyboard or mouse input anywhere, not only
    /// in Word.
    /// </summary>
    private static TimeSpan GetIdleDuration()
    {
        // Size must be set before the call, as Win32 requires.
        var info = new LastInputInfo
        {
            Size = (uint)Marshal.SizeOf(typeof(LastInputInfo))
        };
        GetLastInputInfo(ref info);
        // Both tick counts are 32-bit and wrap about every 49.7 days. Unchecked subtraction cast
        // to uint still gives the elapsed milliseconds. For example, TickCount 5 after the wrap
        // and Time 4294967290 give 5 - (-6) = 11 ms.
        return TimeSpan.FromMilliseconds((uint)(Environment.TickCount - (int)info.Time));
    }
    /** <summary>
     * Represents information about the last input event.
     * </summary>
     */
    [StructLayout(LayoutKind.Sequential)]
    private struct LastInputInfo
    {
        /// <summary>
        /// Field order and uint sizes must match the native LASTINPUTINFO layout.
        /// </summary>
        public uint Size;
        public uint Time;
    }
    /** <summary>
     * Handles the selection change event.
     * </summary>
     */
    private void OnSelectionChange(Selection range)
    {
        // Word activity clears the latch at once, without waiting for the next tick.
        Reset();
    }
    /** <summary>
     * Handles the event raised before a right click in a window.
     * </summary>
     * <param name="range">The current selection.</param>
     * <param name="cancel">Indicates whether the default action should be canceled.</param>
     */
    private void OnWindowBeforeRightClick(Selection range, ref bool cancel)
    {
        Reset();
    }
    /** <summary>
     * Handles the event raised before a double click in a window.
     * </summary>
     * <param name="range">The current selection.</param>
     * <param name="cancel">Indicates whether the default action should be canceled.</param>
     */
    private void OnWindowBeforeDoubleClick(Selection range, ref bool cancel)
    {
        Reset();
    }
}
