namespace Galsarel.App.AppManager
{
    /// <summary>
    /// The keys of the parameters a page is requested with (by their names).
    /// </summary>
    public enum enPageParamsType
    {
        /// <summary>
        /// The status module's dashboard (true) or the one thermostat's screen (false).
        /// </summary>
        ShowDashboard
    }
}
