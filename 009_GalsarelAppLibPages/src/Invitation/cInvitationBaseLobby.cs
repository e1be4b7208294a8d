using Galsarel.App.Common;

namespace Galsarel.App.LibPages.Invitation
{
    /// <summary>
    /// The lobby page of an invitation: where the pending invitations are shown again.
    /// </summary>
    public class cInvitationBaseLobby : cPageMasterTypeContent
    {
    }
}
