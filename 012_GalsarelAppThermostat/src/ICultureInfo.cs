namespace Galsarel.App.Thermostat
{
    using System.Globalization;

    /// <summary>
    /// Culture information interface.
    /// </summary>
    public interface ICultureInfo
    {
        /// <summary>
        /// Gets or sets the current culture.
        /// </summary>
        CultureInfo CurrentCulture { get; set; }

        /// <summary>
        /// Gets or sets the current UI culture.
        /// </summary>
        CultureInfo CurrentUICulture { get; set; }
    }
}
