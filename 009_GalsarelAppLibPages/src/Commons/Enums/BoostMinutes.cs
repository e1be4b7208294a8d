namespace Galsarel.App.LibPages.Commons.Enums
{
    /// <summary>
    /// Describes boost minute steps
    /// </summary>
    public enum BoostMinutes
    {
        /// <summary>
        /// Values are the boost length in minutes.
        /// </summary>
        Minutes30 = 30,
        Minutes60 = 60,
        Minutes90 = 90
    }
}
