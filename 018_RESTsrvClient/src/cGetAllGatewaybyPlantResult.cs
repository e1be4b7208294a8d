/*
 * Result of listing a plant's gateways; the array property named GatewayId holds cGatewayList
 * entries of one id each.
 */
namespace RESTsrv.Client
{
    public class cGetAllGatewaybyPlantResult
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

        public cGatewayList[] GatewayId
        {
            get;
            set;
        }
    }
}
