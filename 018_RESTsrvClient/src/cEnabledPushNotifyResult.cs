/*
 * Result of enabling push notifications: a status code and the id of the created resource.
 */
namespace RESTsrv.Client
{
    public class cEnabledPushNotifyResult
    {
        public enum enResultCode : int
        {
            /// <summary>
            /// Success here is 201, not 200, and Created is an alias of it, so a 200 reply matches
            /// no member.
            /// </summary>
            Success = 201,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            // The push registration is there already (HTTP 409 Conflict).
            RegistrationIdAlreadyPresent = 409,

            // 003's names
            Created = Success,
            Conflit = RegistrationIdAlreadyPresent,
            Error_Service = ServiceUnavailable
        }
        public enResultCode ResultCode
        {
            get;
            set;
        }

        public int ResourceId {
            get;
            set;
        }
    }
}
