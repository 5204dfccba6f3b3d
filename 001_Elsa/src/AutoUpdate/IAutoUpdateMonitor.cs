/*
 * Declares a cancellable, asynchronous start of update monitoring.
 */
using System.Threading;
using System.Threading.Tasks;
namespace Elsa.AutoUpdate;

public interface IAutoUpdateMonitor
{
    Task StartMonitoringAsync(CancellationToken cancellationToken);
}
