/*
 * Pairs a status code with an array of cPlantUserInformation rows. The aliases share values with
 * the base codes; for example, SuccessReponseIsError and LoggedPwdexpired are both 209.
 */
namespace RESTsrv.Client
{
    public class cGetPlantUserInformationResult
    {
        public enum enResultCode
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,

            // 003's names: a success (a 209 answers too)
            SuccessOk = Success,
            SuccessReponseIsError = LoggedPwdexpired,
            Error_Service = ServiceUnavailable
        };

        public cGetPlantUserInformationResult.enResultCode ResultCode { get; set; }

        public cPlantUserInformation[] PlantData { get; set; } 
    }
}
