/*
 * Declares a cancellable asynchronous monitoring start plus a subject for not-authenticated
 * signals.
 */
using Elsa.Lib;
using R3;
using System.Threading;
using System.Threading.Tasks;

namespace Elsa.Authentication.Cognito;


public interface ITokenMonitor
{
    Subject<Unit> NotAuthenticatedSubject { get; }
    Task StartMonitoringAsync(CancellationToken cancellationToken);
}
