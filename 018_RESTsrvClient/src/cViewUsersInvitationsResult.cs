/*
 * Result of listing a user's invitations: a status code and the invitation array.
 */
namespace RESTsrv.Client
{
    public class cViewUsersInvitationsResult
    {
        public enum enResultCode : int
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            /// <summary>
            /// With no explicit value, this member takes the previous value plus one, so it is 504.
            /// </summary>
            CLI_RES_TEAM_INVITATION_ACCEPTED,
            /// <summary>
            /// The remaining names are aliases with the same values as Success, Unauthourized and
            /// BadRequest.
            /// </summary>
            CLI_RES_OK = Success,
            IDM_API_RES_UNAUTHORIZED = Unauthourized,
            IDM_API_RES_INVALID_FORMAT = BadRequest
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
