/*
 * One-shot timer that runs a callback after dueTime milliseconds unless the source is cancelled or
 * disposed first. Each constructor starts Task.Delay on the instance's own Token and chains the
 * callback as a continuation that runs only when the delay completes normally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Galsarel.App.LibPages.Service.Helpers
{
    public sealed class Timer : CancellationTokenSource
    {
        public Timer(TimerCallback callback, object state, int dueTime)
        {
            // Callback and state travel as a tuple in the continuation state; ExecuteSynchronously
            // lets the callback run inline where the delay completes.
            Task.Delay(dueTime, Token)
            .ContinueWith((t, c) =>
            {
                var tuple = (Tuple<TimerCallback, object>)c;
                tuple.Item1(tuple.Item2);
            },
            Tuple.Create(callback, state),
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        }

        public Timer(CancellableTimerCallback callback, object state, int dueTime)
        {
            // The callback also receives the token, so it can see a cancellation requested after
            // it has started.
            Task.Delay(dueTime, Token)
            .ContinueWith((task, obj) =>
            {
                var tuple = (Tuple<CancellableTimerCallback, object, CancellationToken>)obj;
                tuple.Item1(tuple.Item2, tuple.Item3);
            },
            Tuple.Create(callback, state, Token),
            Token,
            TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling before the base dispose ends a pending delay so the callback never
                // fires.
                Cancel();
            }

            base.Dispose(disposing);
        }
    }
}
