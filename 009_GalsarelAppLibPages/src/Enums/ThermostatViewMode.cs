/*
 * Thermostat view modes. ManualMode, TemperatureAdjustement and TimerMode are aliases sharing the
 * values of Manual, ThermostatOff and BoostMode.
 */
namespace Galsarel.App.LibPages.Enums
{
    public enum ThermostatViewMode
    {
        None,
        Program,
        Manual,
        ThermostatOff,
        BoostMode,
        Disconnected,
        AllButton,
        ManualMode = Manual, TemperatureAdjustement = ThermostatOff, TimerMode = BoostMode
    }
}
