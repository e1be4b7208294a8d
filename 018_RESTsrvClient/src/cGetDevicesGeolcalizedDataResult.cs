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
            ServiceUnavailable = 503,
            _200_OK = Success
        };

        public cGetDevicesGeolcalizedDataResult.enResultCode ResultCode { get; set; }

        public cGetDevices[] DevicesData { get; set; } 

        /// <summary>
        /// The status as the login codes name it (both are the HTTP status).
        /// </summary>
        public cLoginResult.enResultCode Result => (cLoginResult.enResultCode)ResultCode;

        public string Provider { get; set; }

        public cDevicesGeolcalizedData[] Devices { get; set; }
    }
}
