/*
 * Holds the status of a creation call plus the new PlantId as text. Here Success is an alias of
 * Created, so it equals 201, not 200.
 */
namespace RESTsrv.Client
{
    public class cPlantCreationResult
    {
        public enum enResultCode
        {
            Created  = 201,
            LoggedPwdexpired  = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            Success = Created,
            PortalUnavailable = ServiceUnavailable
        };

        public cPlantCreationResult.enResultCode ResultCode { get; set; }

        public string PlantId { get; set; } 
    }
}
