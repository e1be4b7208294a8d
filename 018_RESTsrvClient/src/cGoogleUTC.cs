/*
 * Time zone data held as plain string fields that default to empty strings.
 */
namespace RESTsrv.Client
{
    public class cGoogleUTC
    {
        public string DstOffset = "";
        public string RawOffset = "";
        public string Status = "";
        public string TimeZoneID = "";
        public string TimeZoneName = "";
    }
}
