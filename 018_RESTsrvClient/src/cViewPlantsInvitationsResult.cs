/*
 * Result of listing a plant's invitations: a status code plus the invitation array.
 */
namespace RESTsrv.Client
{
    public class cViewPlantsInvitationsResult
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

        public cViewPlantsInvitation[] ViewPlantsInvitation
        {
            get;
            set;
        }
    }
}
