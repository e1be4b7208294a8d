namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Page that shares an invitation: a user, a title and the mode it is shown in.
    /// </summary>
    public class cSharingPage : cInviteUserQrCodePage
    {
        public enViewMode ViewMode { get; private set; }

        public void ChangeViewMode(enViewMode viewMode)
        {
            ViewMode = viewMode;
        }

        public void SetTitle(string title)
        {
            Title = title;
        }
    }
}
