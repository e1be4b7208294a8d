namespace Galsarel.App.LibPages.Commons.Enums
{
    /// <summary>
    /// Represents the week day
    /// </summary>
    public enum WeekDays
    {
        /// <summary>
        /// Monday is 1, unlike System.DayOfWeek where Sunday is 0.
        /// </summary>
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7
    }
}
