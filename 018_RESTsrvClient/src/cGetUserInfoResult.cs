namespace RESTsrv.Client
{
    /// <summary>
    /// Result of the user details query; this one has no 209 or 400 codes.
    /// </summary>
    public class cGetUserInfoResult
    {
        public enum enResultCode
        {
            Success = 200,
           Unauthourized = 401,
           ServiceUnavailable = 503,
           Ok = Success,
           PortalUnavailable = ServiceUnavailable,
           OK = Success
        };

        public cGetUserInfoResult.enResultCode ResultCode { get; set; }

        public cUser UserData { get; set; } 
    }
}
