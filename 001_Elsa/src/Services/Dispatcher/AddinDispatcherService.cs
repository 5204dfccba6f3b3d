/*
 * Builds one InvokableForm when the service is created and hands that same invoker to every reader
 * of Dispatcher.
 */
using Elsa.Services.Dispatcher;

namespace Elsa.Services.Dispatcher
{
	public class AddinDispatcherService : IAddinDispatcherService
    {
        private readonly IInvokable _invoker;

        public AddinDispatcherService()
        {
            _invoker = new InvokableForm();
        }

        public IInvokable Dispatcher { get { return _invoker; } }
    }
}
