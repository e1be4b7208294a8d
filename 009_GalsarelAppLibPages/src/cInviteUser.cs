using Galsarel.App.Common;
using RESTsrv.Client;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Page that shares a user's access; it shows the user it was given.
    /// </summary>
    public class cInviteUser : cPageMasterTypeContent
    {
        public cUser User { get; private set; }

        public void SetUserInfo(cUser user)
        {
            User = user;
        }
    }
}
