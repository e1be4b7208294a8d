/*
 * Keeps one process-wide observable list of invitations behind a static instance.
 * GetInvitationList returns that live collection, so bound views see every removal.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RESTsrv.Client;

namespace Galsarel.App.UserManager
{
    /// <summary>
    /// The invitations kept on the phone until the user answers them.
    /// </summary>
    public class InvitationDataHandler
    {
        public static InvitationDataHandler Instance { get; } = new InvitationDataHandler();

        private readonly ObservableCollection<cViewUsersInvitation> _invitations = new ObservableCollection<cViewUsersInvitation>();

        public ObservableCollection<cViewUsersInvitation> GetInvitationList()
        {
            return _invitations;
        }

        public void RemoveInvitation(int invitationId)
        {
            // ToList copies the matches first, because removing from the collection while
            // enumerating the query over it would throw. Every entry with the id is removed, and
            // an unknown id removes none.
            foreach (cViewUsersInvitation invitation in _invitations.Where(i => i.InvitationId == invitationId).ToList())
                _invitations.Remove(invitation);
        }
    }
}
