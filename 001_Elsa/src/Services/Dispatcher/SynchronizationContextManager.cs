/*
 * Holds a SynchronizationContext captured earlier and installs it on the calling thread only when
 * that thread has none, so any existing context is left in place.
 */
using System.Threading;
using Elsa.Services.Dispatcher;

namespace Elsa.Services.Dispatcher
{
    public class SynchronizationContextManager
    {
        private readonly SynchronizationContext _invokeContext;

        public SynchronizationContextManager(SynchronizationContext context)
        {
            _invokeContext = context;
        }

        public void EnsureSynchronizationContextIsValid()
        {
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(_invokeContext);
            }
        }
    }


}
