/*
 * Holds only a status code. The alias block gives extra names to existing values; for example, KO
 * is 400, KONetNotAvailable is 504, and CLI_RES_OK and OK both equal Ok (200).
 */
namespace RESTsrv.Client
{
    public class cSaveUserGeolocalizedResult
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

            // 009's names
            OK = Ok,
            KO = Bad_Request,
            KONetNotAvailable = ConnectionUnavailable,
            TokenUnauthorized = Unauthourized,
            CLI_RES_OK = Ok,
            IDM_API_RES_UNAUTHORIZED = Unauthourized
        };

        public cSaveUserGeolocalizedResult.enResultCode ResultCode { get; set; }
    }
}
