/*
 * Carries a status plus two arrays, one of per-plant device groups and one of flat device rows.
 * Several names share a value; for example, OK, Success200 and _200_OK all equal 200, and
 * GenericError equals 503.
 */
namespace RESTsrv.Client
{
    public class cGetPlantsDevicesGeolcalizedDataResult
    {
        public enum enResultCode
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            OK = Success,
            Success200 = Success,
            _200_OK = Success,
            GenericError = ServiceUnavailable,
            UnknownError503 = ServiceUnavailable
        };

        public cGetPlantsDevicesGeolcalizedDataResult.enResultCode ResultCode { get; set; }

        public cGetPlantsDevices[] PlantsDevicesData { get; set; }

        public cGetDevices[] DevicesData { get; set; }

    }
}
