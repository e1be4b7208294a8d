/*
 * Holds only a status code, with the same base values as the geolocalized save result.
 * ConnectivityError is an alias of ConnectionUnavailable, so both are 504.
 */
namespace RESTsrv.Client
{
    public class cSendOutThresholdResult
    {
        public enum enResultCode
        {
            Ok = 200,
            Bad_Request = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            InternalServerError = 500,
            ConnectionUnavailable = 504,
            EmptyUserOrPassword = 505,
            ConnectivityError = ConnectionUnavailable
        };

        public cSendOutThresholdResult.enResultCode ResultCode { get; set; }
    }
}
