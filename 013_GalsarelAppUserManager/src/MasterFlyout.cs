using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.UserManager;
using Xamarin.Forms;

namespace Galsarel.App
{
    /// <summary>
    /// The app's side menu as the user manager drives it: the page selected in it, asked of the app
    /// with the ShowContent message, and what that page shows.
    /// </summary>
    public static class MasterFlyout
    {
        public class cPageShortDescription
        {
            public enUsersPageType UsersPageType { get; set; }
        }

        public class cPageFullInfo
        {
            public enPagesType PagesType { get; set; }
            public cPageShortDescription ShortDescription { get; set; } = new cPageShortDescription();
        }

        public static cPageFullInfo CurrentPageFullInfo { get; private set; } = new cPageFullInfo();

        public static void SetPageSelected(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, object> Params = null)
        {
            var pageInfo = new cPageFullInfo { PagesType = pagesType };
            if (Params != null && Params.TryGetValue("UsersPageType", out object usersPageType))
                pageInfo.ShortDescription.UsersPageType = (enUsersPageType)usersPageType;
            CurrentPageFullInfo = pageInfo;
            MessagingCenter.Send<object, enPagesType>(pageInfo, CommunicationMessage.ShowContent.ToString(), pagesType);
        }

        public static string GetCurrentPage()
        {
            return CurrentPageFullInfo.PagesType.ToString();
        }
    }
}
