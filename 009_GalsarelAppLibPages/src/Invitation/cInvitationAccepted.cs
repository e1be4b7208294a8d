using Galsarel.App.Common;

namespace Galsarel.App.LibPages.Invitation
{
    /// <summary>
    /// The page shown once an invitation has been accepted.
    /// </summary>
    public class cInvitationAccepted : cPageMasterTypeContent
    {
    }
}
