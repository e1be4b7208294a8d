/*
 * Result of a push registration query: a status code plus the array of registrations.
 */
namespace RESTsrv.Client
{
    public class cCheckAllPushRegistrationResult
    {
        /// <summary>
        /// Each value equals the HTTP status it stands for, so a status number can be cast straight
        /// into the enum.
        /// </summary>
        public enum enResultCode : int
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,

            // 003's name
            SuccessOk = Success
        }

        public enResultCode ResultCode
        {
            get;
            set;
        }

        public cCheckAllPushRegistration[] CheckAllPushRegistration
        {
            get;
            set;
        }
    }
}
