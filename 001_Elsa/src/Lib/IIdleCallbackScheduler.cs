/*
 * Offers an Idle event and a Start call; disposable.
 */
using System;

namespace Elsa.Lib;

public interface IIdleCallbackScheduler : IDisposable
{
    event EventHandler Idle;
    void Start();
}
