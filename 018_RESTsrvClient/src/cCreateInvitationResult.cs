/*
 * Result of creating an invitation: a status code and the new invitation id.
 */
namespace RESTsrv.Client
{
    public class cCreateInvitationResult
    {
        public enum enResultCode : int
        {
            Created = 201,
            LoggedPwdexpired = 209,
            /// <summary>
            /// 210 lies in the 2xx range yet names an email sending error, so a check on the range
            /// alone would treat it as success.
            /// </summary>
            ErrorSendingEmail = 210,
            BadRequest = 400,
            Unauthourized = 401,
            AlreadyConnected = 436,
            ServiceUnavailable = 503,

            // 003's names
            SuccessCreated = Created,
            Conflit = AlreadyConnected,
            Error_Service = ServiceUnavailable
        }

        public enResultCode ResultCode
        {
            get;
            set;
        }

        public int InvitationId {
            get;
            set;
        }
    }
}
