using System;

namespace Galsarel.App.UserManager
{
    /// <summary>
    /// The thermostat models whose schedules the devices carry; none for any other model.
    /// </summary>
    public class cMessageThermostatSchedules
    {
        public enum enThermostatModel
        {
            Fentezo = 1
        }

        public static enThermostatModel GetModelType(string model)
        {
            return Enum.TryParse(model, true, out enThermostatModel type) ? type : 0;
        }
    }
}
