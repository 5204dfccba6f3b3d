/*
 * Throttles yields to the UI thread during long work: each call yields only once the interval
 * since the last yield has passed, by a one-millisecond async delay or by pumping the Windows
 * Forms message queue.
 */
using System;
using System.Threading.Tasks;

namespace Elsa.Lib
{
    public class UiThreadWaitManager
    {
        private readonly uint _delayInMilliseconds = 50;
        /// <summary>
        /// Starts at construction, so the first yield comes one interval later.
        /// </summary>
        private DateTime _lastDateTime = DateTime.Now;

        public UiThreadWaitManager(uint limit = 50)
        {
            this._delayInMilliseconds = limit;
        }

        public async Task WaitToAvoidUiBlocking()
        {
            if (this._lastDateTime.AddMilliseconds(this._delayInMilliseconds) < DateTime.Now)
            {
                await Task.Delay(1);
                // Stamped after the delay, so the next interval counts from when work resumes.
                this._lastDateTime = DateTime.Now;
            }
        }

        public void WaitToAvoidUiBlockingSynchronously()
        {
            if (this._lastDateTime.AddMilliseconds(this._delayInMilliseconds) < DateTime.Now)
            {
                this._lastDateTime = DateTime.Now;

                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
}
