/*
 * Pairs a status code with a single cGetPlant. OK is another name for Success, so both equal 200.
 */
namespace RESTsrv.Client
{
    public class cGetPlantDataResult
    {
        public enum enResultCode
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,

            // 010's name
            OK = Success
        };

        public cGetPlantDataResult.enResultCode ResultCode { get; set; }

        public cGetPlant PlantData { get; set; }

    }
}
