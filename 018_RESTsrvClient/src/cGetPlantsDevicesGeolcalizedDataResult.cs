namespace RESTsrv.Client
{
    /// <summary>
    /// Result of the plants-and-devices query; PlantsDevicesData applies only on Success.
    /// </summary>
    public class cGetPlantsDevicesGeolcalizedDataResult
    {
        public enum enResultCode
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503
        };

        public cGetPlantsDevicesGeolcalizedDataResult.enResultCode ResultCode { get; set; }

        public cGetPlantsDevices[] PlantsDevicesData { get; set; }

    }
}
