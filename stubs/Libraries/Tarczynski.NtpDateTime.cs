// Stand-in for the Tarczynski.NtpDateTime package (not served): there is no network time here, so
// it hands back the local clock's time (as UTC when asked).
using System;

namespace Tarczynski.NtpDateTime
{
    public static class DateTimeExtensions
    {
        public static DateTime FromNtp(this DateTime dateTime, bool utc) => utc ? DateTime.UtcNow : DateTime.Now;
    }
}
