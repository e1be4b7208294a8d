namespace Galsarel.App.LibPages
{
    ///<summary>
    /// Add interval result
    ///</summary>
    public enum AddIntervalResult
    {
        ///<summary>
        /// Interval added
        ///</summary>
        Success,

        ///<summary>
        /// Failed to add
        ///</summary>
        Failed,

        ///<summary>
        /// Preset already exists
        ///</summary>
        PresetExists,

        ///<summary>
        /// Maximum number of timeslots reached
        ///</summary>
        MaximumTimeslotsReached
    }
}
