/*
 * Names what a picker edits: heating and cooling hysteresis and protection, calibration, the
 * temperature format, beep, vibration, the per-mode setpoints, day, and start and end times.
 * Undefined is the default value, zero.
 */
namespace Galsarel.App.LibPages.Commons.Controls.Pickers
{
    /// <summary>
    /// Describes the type of Picker
    /// </summary>
    public enum PickerType
    {
        Undefined,
        HeatingHysteresis,
        CoolingHysteresis,
        HeatingProtection,
        CoolingProtection,
        Calibration,
        TemperatureFormat,
        Beep,
        Vibration,
        HeatingOut,
        HeatingIn,
        HeatingNight,
        CoolingOut,
        CoolingIn,
        CoolingNight,
        Temperature,
        Day,
        Out,
        In,
        Night,
        StartTime,
        EndTime
    }
}
