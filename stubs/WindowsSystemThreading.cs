// Replacement for the WinRT Windows.System.Threading thread pool and timer, over the .NET thread pool and
// System.Threading.Timer.
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.System.Threading
{
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    public delegate void WorkItemHandler(IAsyncAction operation);

    public sealed class ThreadPoolTimer
    {
        Timer _timer;

        public static ThreadPoolTimer CreateTimer(TimerElapsedHandler handler, TimeSpan delay)
        {
            var result = new ThreadPoolTimer();
            result._timer = new Timer(state => handler(result), null, delay, Timeout.InfiniteTimeSpan);
            return result;
        }

        public void Cancel() => _timer.Dispose();
    }

    public static class ThreadPool
    {
        public static IAsyncAction RunAsync(WorkItemHandler handler)
        {
            IAsyncAction action = null;
            var task = new Task(() => handler(action));
            action = task.AsAsyncAction();
            task.Start();
            return action;
        }
    }
}
