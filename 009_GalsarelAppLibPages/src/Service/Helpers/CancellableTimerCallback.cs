using Galsarel.App.LibPages;
using System.Threading;

namespace Galsarel.App.LibPages.Service.Helpers
{
    /// <summary>
    /// Cancellable timer callback
    /// </summary>
    /// <param name="state"></param>
    public delegate void CancellableTimerCallback(object state, CancellationToken token);
}
