/*
 * Holds a user's id, name and email address.
 */
namespace Galsarel.App.Common
{
    public class cUserInvite
    {
        public int UserId { get;  set; }
        public string Name { get;  set; }
        public string Email { get;  set; }
    }
}
