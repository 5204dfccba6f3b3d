using System;
using System.Runtime.InteropServices;

namespace Elsa.Services
{
    /// <summary>
    /// COM message filter for calls into Word. CoRegisterMessageFilter works only on a
    /// single-threaded apartment thread and applies to the thread that registers it.
    /// </summary>
    public class RetryMessageFilter : IOleMessageFilter
    {
        // Returns the call status
        public int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount,
            IntPtr lpInterfaceInfo)
        {
            // Accepts every incoming call.
            return SERVERCALL_ISHANDLED;
        }

        public int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
        {
            // Retry the call later with a growing delay.
            if (dwRejectType == SERVERCALL_RETRYLATER)
            {
                int WAITTIME;

                WAITTIME = RETRY_PERIOD;
                // Delay steps by elapsed time: 1500 ms waits 100 ms, 3000 waits 250, 6000 waits
                // 500, and 10001 cancels.
                if (dwTickCount > 2000)
                    // Waited 2 sec so wait longer before retrying.
                    WAITTIME = 250;

                if (dwTickCount > 5000)
                    WAITTIME = 500;

                if (dwTickCount > RETRY_TIMEOUT)
                    // If waited more than 10 seconds, cancel call.
                    return -1;

                // Wait for the indicated amount of time.
                return Math.Min(WAITTIME, MAX_WAIT);
            }

            // Cancel the call.
            return -1;
        }

        public int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
        {
            //Return the flag PENDINGMSG_WAITDEFPROCESS.
            return PENDINGMSG_WAITDEFPROCESS;
        }

        #region IOleMessageFilter Members

        [DllImport("ole32.dll")]
        private static extern int CoRegisterMessageFilter(
            IOleMessageFilter? newFilter,
            out IntPtr oldFilter);

        // Registers the message filter.
        public void Register()
        {
            CoRegisterMessageFilter(this, out var oldFilter);
            // The caller owns the previous filter's reference, so it is released here to avoid
            // keeping it alive.
            if (oldFilter != IntPtr.Zero) Marshal.Release(oldFilter);
        }

        // Unregisters the message filter.
        public void Unregister()
        {
            CoRegisterMessageFilter(null, out var oldFilter);
            if (oldFilter != IntPtr.Zero) Marshal.Release(oldFilter);
        }

        private const int SERVERCALL_ISHANDLED = 0;
        private const int SERVERCALL_RETRYLATER = 2;

        private const int PENDINGMSG_WAITDEFPROCESS = 2;

        // Cancel the call after 10 seconds.
        private const int RETRY_TIMEOUT = 10000;

        // Initial delay before retry of 0.1 second.
        private const int RETRY_PERIOD = 100;

        // Maximum delay before retry of 1 second.
        private const int MAX_WAIT = 1000;

        #endregion
    }
}
