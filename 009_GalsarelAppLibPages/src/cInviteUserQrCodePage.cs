namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Page that shows an invitation as a code; its view modes.
    /// </summary>
    public class cInviteUserQrCodePage : cInviteUser
    {
        public enum enViewMode
        {
            InvitationMode
        }
    }
}
