/*
 * Declares async and sync retry helpers taking a trial count, the work to run, an optional
 * callback and a 200 ms default delay.
 */
using System;
using System.Threading.Tasks;

namespace Galsarel.App.Common.Helpers
{
    public interface IRetryBlock
    {
        Task<T> TryMultipleTimesAsync<T>(int numberOfTrials, Func<Task<T>> task, Action callBack = null, int delayInMillisecondsBetweenTrials = 200);
        bool TryMultipleTimes(int numberOfTrials, Func<bool> method, Action callback = null, int delayInMillisecondsBetweenTrials = 200);
    }
}
