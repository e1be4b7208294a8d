/*
 * Carries a status, the cUser profile and three session lists. Several names share a value; for
 * example, Ok, OK and ConnectionSuccess200 are all 200, and Enum.ToString on such a value may
 * print any one of the matching names.
 */
namespace RESTsrv.Client
{
    public class cGetUserInfoResult
    {
        public enum enResultCode
        {
            Success = 200,
           Unauthourized = 401,
           ServiceUnavailable = 503,
           Ok = Success,
           PortalUnavailable = ServiceUnavailable,
           OK = Success,
           ConnectionSuccess200 = Success,
           ServiceUnAvailable = ServiceUnavailable
        };

        public cGetUserInfoResult.enResultCode ResultCode { get; set; }

        public cUser UserData { get; set; } 

        // The session data 013's other sign-in flow keeps with the user.
        public System.Collections.Generic.List<cDeviceState> Devices { get; set; }
        public System.Collections.Generic.List<cPlantState> PlantsStates { get; set; }
        public System.Collections.Generic.List<cContainer> Containers { get; set; }
    }
}
