using System;
using Xamarin.Forms;

namespace Galsarel.App.UserManager
{
    /// <summary>
    /// The phone's own services: an address opened in its browser.
    /// </summary>
    public static class OSService
    {
        public static void OpenUrl(string url)
        {
            Device.OpenUri(new Uri(url));
        }
    }
}
