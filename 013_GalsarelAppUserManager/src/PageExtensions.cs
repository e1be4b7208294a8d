using System.Threading.Tasks;
using Galsarel.App.Common;

namespace Galsarel.App.UserManager
{
    public static class PageExtensions
    {
        /// <summary>
        /// Waits for the user on a form page: its request (confirmed), or the page left (cancelled).
        /// </summary>
        public static Task<enLoginStatus> Treat(this cPageMasterTypeContent page)
        {
            var answer = new TaskCompletionSource<enLoginStatus>();
            page.ActRequest += (pagesType, requestType, parameters) => answer.TrySetResult(enLoginStatus.Confirmed);
            page.Disappearing += (sender, e) => answer.TrySetResult(enLoginStatus.CancelByUser);
            return answer.Task;
        }
    }
}
