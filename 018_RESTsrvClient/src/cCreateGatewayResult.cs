/*
 * Result of creating a gateway: a status code, the new gateway id and a temporary token.
 */
namespace RESTsrv.Client
{
    public class cCreateGatewayResult
    {
        public enum enResultCode : int
        {
            Created = 201,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            GatewayNotExist = 460,
            ServiceUnavailable = 503,
            /// <summary>
            /// Success and PortalUnavailable are aliases that share 201 and 503, so ToString on
            /// such a value may print either name.
            /// </summary>
            Success = Created,
            PortalUnavailable = ServiceUnavailable,
        }

        public enResultCode ResultCode
        {
            get;
            set;
        }

        public int GatewayId
        {
            get;
            set;
        }
        public string TemporaryToken
        {
            get;
            set;
        }
    }
}
