using Galsarel.App.Common;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// First step of the account creation: the user name, kept when the user typed it.
    /// </summary>
    public class cCreateUserStep1 : cPageMasterTypeContent
    {
        private readonly Entry _txtUser = new EntryLibPages();

        public cCreateUserStep1()
        {
            Content = _txtUser;
        }

        public bool UserTextWasTypedByUser { get; set; }

        public void SetUserTextForCreateUser(string userName, bool typedByUser)
        {
            _txtUser.Text = userName;
            UserTextWasTypedByUser = typedByUser;
        }
    }
}
