namespace Galsarel.App.LibPages.Commons.Enums
{
    /// <summary>
    /// Describes the type of the temperature program
    /// </summary>
    public enum TemperatureProgramType
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a valid program type.
        /// </summary>
        Heating = 1,
        Cooling = 2,

        // The temperatures' step's names: the thermostat heats, the sensor cools
        Thermostat = Heating,
        Sensor = Cooling
    }
}
