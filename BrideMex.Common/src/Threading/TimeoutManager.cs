/*
 * Turns a periodic Timer into an awaitable tick. Each callback swaps in a fresh
 * TaskCompletionSource and completes the old one, so awaiting NextTimeout resumes at the first
 * tick after the read. The default ticks first after one second, then every second.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrideMex.Common.Threading
{

    public class TimeoutManager : IDisposable
    {
        private readonly Timer _timer;
        private TaskCompletionSource<object?> _nextTimeout = new TaskCompletionSource<object?>();

        public TimeSpan DueTime { get; }

        public TimeoutManager() : this(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1))
        {
        }

        public TimeoutManager(TimeSpan dueTime, TimeSpan period)
        {
            DueTime = dueTime;
            _timer = new Timer(TimerCallBack, null, dueTime, period);
        }

        private void TimerCallBack(object? state)
        {
            var newTcs = new TaskCompletionSource<object?>();
            // The swap happens before completion, so code that resumes and reads NextTimeout again
            // gets the new pending task, not the finished one.
            var nextTimeOut = Interlocked.Exchange(ref _nextTimeout, newTcs);
            nextTimeOut.TrySetResult(null);
        }

        public Task NextTimeout => _nextTimeout.Task;

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
