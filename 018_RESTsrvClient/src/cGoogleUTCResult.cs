/*
 * Result of a time zone lookup: a status code plus the time zone data.
 */
namespace RESTsrv.Client
{
    public class cGoogleUTCResult
    {
        /// <summary>
        /// These camelCase key names match the fields of cGoogleUTC, for example timeZoneId for
        /// TimeZoneID.
        /// </summary>
        public const string TAG_DstOffset = "dstOffset";
        public const string TAG_RawOffset = "rawOffset";
        public const string TAG_Status = "status";
        public const string TAG_TimeZoneId = "timeZoneId";
        public const string TAG_TimeZoneName = "timeZoneName";
        public enum enResultCode : int
        {
            Success = 200,
            BadRequest = 400,
            ServiceUnavailable = 503,
        }
        public enResultCode ResultCode
        {
            get;
            set;
        }

        public cGoogleUTC UTCData
        {
            get;
            set;
        }
    }
}
