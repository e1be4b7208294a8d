namespace CheckGeoLocation
{

    /// <summary>
    /// Base for platform location checkers.
    /// </summary>
    public abstract class cCheckGeoLocation : IcCheckGeoLocation
    {
        /// <summary>
        /// Checks the geo location.
        /// </summary>
        abstract public bool CheckGeoLocation();
    }
}
