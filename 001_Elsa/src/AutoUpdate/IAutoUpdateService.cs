/*
 * Runs the update process asynchronously with a token; also disposable.
 */
using System;
using System.Threading.Tasks;
namespace Elsa.AutoUpdate;

public interface IAutoUpdateService : IDisposable
{
    Task RunAsync(string token);
}
