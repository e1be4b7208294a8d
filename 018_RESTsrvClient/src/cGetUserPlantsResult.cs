/*
 * Pairs a status code with an array of cUserPlant rows, using only the five base codes and no
 * alias names.
 */
namespace RESTsrv.Client
{
    public class cGetUserPlantsResult
    {
        public enum enResultCode
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503
        };

        public cGetUserPlantsResult.enResultCode ResultCode { get; set; }

        public cUserPlant[] PlantData { get; set; } 
    }
}
