namespace RESTsrv.Client
{
    /// <summary>
    /// Result of the plants-and-gateways query; the array applies only on Success.
    /// </summary>
    public class cGetPlantsGatewaysResult
    {
        public enum enResultCode
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503
        };

        public cGetPlantsGatewaysResult.enResultCode ResultCode { get; set; }

        public cGetPlantsGateways[] PlantsGatewaysData { get; set; } 

        /// <summary>
        /// The status as the login codes name it (both are the HTTP status).
        /// </summary>
        public cLoginResult.enResultCode Result => (cLoginResult.enResultCode)ResultCode;
    }
}
