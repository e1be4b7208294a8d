namespace CheckGeoLocation
{

    /// <summary>
    /// Platform location availability check.
    /// </summary>
    public interface IcCheckGeoLocation
    {
        /// <summary>
        /// Checks the geo location.
        /// </summary>
        bool CheckGeoLocation();
    }
}
