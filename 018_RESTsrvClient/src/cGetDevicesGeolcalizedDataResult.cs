namespace RESTsrv.Client
{
    /// <summary>
    /// Result of the geolocated devices query; DevicesData is meaningful only when ResultCode is
    /// Success.
    /// </summary>
    public class cGetDevicesGeolcalizedDataResult
    {
        public enum enResultCode
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503
        };

        public cGetDevicesGeolcalizedDataResult.enResultCode ResultCode { get; set; }

        public cGetDevices[] DevicesData { get; set; } 
    }
}
