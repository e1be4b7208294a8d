using Galsarel.App.Common;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Start page shown while the stored login is checked; the user manager answers it with the
    /// next page to go to, or with an error to show.
    /// </summary>
    public class cSplash : cPageMasterTypeContent
    {
        public cSplash(enPagesType pagesType)
        {
            lcPagesType = pagesType;
            Content = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };
        }

        /// <summary>
        /// keyString is a resource key; message is appended to its text.
        /// </summary>
        public void SetlblOpe(string keyString, string message)
        {
            ShowError(Localization.AppResources.ResourceManager.GetString(keyString) + message);
        }
    }
}
