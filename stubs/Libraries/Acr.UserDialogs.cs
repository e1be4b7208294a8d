// Stand-in for the Acr.UserDialogs package (not served): the toast the app shows, kept in a list
// instead of drawn on a screen.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public interface IProgressDialog { }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        // The messages toasted so far, oldest first.
        public List<string> Toasts { get; } = new List<string>();

        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            Toasts.Add(message);
        }
    }
}
