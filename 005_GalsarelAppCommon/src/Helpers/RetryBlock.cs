/*
 * Runs a caller's operation up to a given number of times, with a pause between attempts, and
 * registers RetryBlock with the Xamarin.Forms DependencyService as the IRetryBlock implementation.
 * The async method treats a thrown exception as a failed trial and rethrows the last one. The sync
 * method treats a false return as a failed trial and returns false after all trials.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Common.Helpers.RetryBlock))]

namespace Galsarel.App.Common.Helpers
{
    public class RetryBlock : IRetryBlock
    {
        public async Task<T> TryMultipleTimesAsync<T>(int numberOfTrials, Func<Task<T>> task, Action callBack = null, int delayInMillisecondsBetweenTrials = 200)
        {
            // Example with 3 trials and the default 200: trials 0 and 1 fail, are logged, and each
            // waits 200 ms; trial 2 fails, the callback runs and the exception is rethrown, so
            // there are at most about 400 ms of waiting.
            for (var i = 0; i < numberOfTrials; i++)
            {
                try
                {
                    return await task.Invoke().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    cLogger.TraceIt("RetryBlock", $"An error occured while doing our trial {i}", cLogger.enLoggingType.ErrorLogging, null, ex, false);

                    // Only the last trial invokes the callback and rethrows, which keeps the
                    // original exception and stack trace for the caller.
                    if (i >= numberOfTrials - 1)
                    {
                        callBack?.Invoke();
                        throw;
                    }

                    cLogger.TraceIt("RetryBlock", $"We will retry in {delayInMillisecondsBetweenTrials} milliseconds", cLogger.enLoggingType.InfoLogging, null, ex, false);
                }

                if (delayInMillisecondsBetweenTrials > 0)
                {
                    await Task.Delay(delayInMillisecondsBetweenTrials).ConfigureAwait(false);
                }
            }

            // Only reached when numberOfTrials is zero or negative, because the loop never runs;
            // otherwise the last failure rethrows above.
            throw new Exception($"The task failed {numberOfTrials} times");
        }


        public bool TryMultipleTimes(int numberOfTrials, Func<bool> method, Action callBack = null, int delayInMillisecondsBetweenTrials = 200)
        {
            for (var i = 0; i < numberOfTrials; i++)
            {
                // A method that throws is not caught here, so an exception ends the retries at
                // once.
                if (method.Invoke())
                {
                    return true;
                }

                cLogger.TraceIt("RetryBlock", $"Trial {i} was not successful", cLogger.enLoggingType.ErrorLogging, null, null, false);

                // After the last failed trial the callback runs, but the retry log line and the
                // delay below still run before false is returned.
                if (i >= numberOfTrials - 1)
                {
                    if (callBack != null)
                        callBack();
                }

                cLogger.TraceIt("RetryBlock", $"We will retry in {delayInMillisecondsBetweenTrials} milliseconds", cLogger.enLoggingType.InfoLogging, null, null, false);

                if (delayInMillisecondsBetweenTrials > 0)
                {
                    // Blocks the calling thread for the delay.
                    Task.Delay(delayInMillisecondsBetweenTrials).Wait();
                }
            }

            return false;
        }
    }
}
