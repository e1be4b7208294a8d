namespace RESTsrv.Client
{
    /// <summary>
    /// Holds the outcome of listing invitations from the user's side, together with the returned
    /// entries.
    /// </summary>
    public class cViewUsersInvitationsResult
    {
        public enum enResultCode : int
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
        }

        public enResultCode ResultCode
        {
            get;
            set;
        }

        public cViewUsersInvitation[] InvitaitonData
        {
            get;
            set;
        }
    }
}
