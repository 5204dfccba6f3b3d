/*
 * Lets callers start and stop update monitoring and dispose the manager.
 */
using System;
namespace Elsa.AutoUpdate;

public interface IAutoUpdateMonitorManager : IDisposable
{
    void StartMonitoring();
    void StopMonitoring();
}
