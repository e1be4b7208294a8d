namespace UsingResxLocalization
{
    using System.Globalization;

    /// <summary>
    /// Localize interface.
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Gets the current culture information.
        /// </summary>
        /// <returns>Culture info.</returns>
        CultureInfo GetCurrentCultureInfo();

        /// <summary>
        /// Sets the culture.
        /// </summary>
        /// <param name="ci">Culture info.</param>
        void SetLocale(CultureInfo ci);
    }
}
