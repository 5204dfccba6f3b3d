using System.Diagnostics;

namespace Elsa.OpenTelemetry;

/// <summary>
/// 用于统计累计耗时的计时器。
/// </summary>
public class AccumulatingTimer
{
    /// <summary>
    /// 累计耗时（单位：Stopwatch.ElapsedTicks）。
    /// </summary>
    private long _ticks;

    /// <summary>
    /// 计时器名称。
    /// </summary>
    private readonly string _name;

    /// <summary>
    /// 累积的采样次数。
    /// </summary>
    private int _count;


    /// <summary>
    /// 使用指定名称创建一个累计计时器实例。
    /// </summary>
    /// <param name="name">计时器名称，用于标识统计项。</param>
    public AccumulatingTimer(string name)
    {
        _name = name;
    }

    /// <summary>
    /// 获取计时器名称。
    /// </summary>
    public string Name => _name;

    /// <summary>
    /// 获取累积的采样次数。
    /// </summary>
    public int Count
    {
        get => _count;
        private set => _count = value;
    }

    /// <summary>
    /// 获取累计耗时，单位：毫秒（ms）。
    /// </summary>
    public long TotalMs => (long)(_ticks / (Stopwatch.Frequency / 1000d));

    /// <summary>
    /// 开始一次测量。返回的对象用于 `using` 语句自动结束测量并将耗时累加。
    /// 示例：using (timer.Measure()) { ... }
    /// </summary>
    /// <returns>IDisposable，结束时会将测量时间累加到本计时器。</returns>
    public IDisposable Measure()
    {
        return new Measurement(this);
    }

    /// <summary>
    /// Each instance times one interval, from construction to Dispose.
    /// </summary>
    private class Measurement : IDisposable
    {
        private readonly long _startTime;
        private readonly AccumulatingTimer _owner;

        public Measurement(AccumulatingTimer owner)
        {
            _owner = owner;

            // Count goes up when a measurement starts, so it includes measurements still running
            // whose time is not yet in the total.
            _owner.Count++;
            _startTime = Stopwatch.GetTimestamp();
        }

        public void Dispose()
        {
            // Adds Stopwatch timestamp units, not TimeSpan ticks. TotalMs converts them: at a
            // Frequency of 10,000,000, 25,000,000 ticks is 2500 ms.
            _owner._ticks += Stopwatch.GetTimestamp() - _startTime;
        }
    }
}
