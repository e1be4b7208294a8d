/*
 * Result of a gateway info query: a status code whose values match HTTP codes, plus the gateway
 * details in ReturnedData.
 */
namespace RESTsrv.Client
{
    public class cGetGatewayInfoResult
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

        public cGatewayInfo ReturnedData
        {
            get;
            set;
        }
    }
}
