using Galsarel.App.Common;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Page that opens the account-creation site; IsFirstUrl picks the first of its two addresses.
    /// </summary>
    public class cBrowserPage : cPageMasterTypeContent
    {
        public bool IsFirstUrl { get; set; }
    }
}
