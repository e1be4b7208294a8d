/*
 * Converts a preset name into a TemperaturePresetType, ignoring letter case.
 */
using System;

namespace Galsarel.App.LibPages.XmlStoreData
{
    public class TemperaturePresetTypeUtils
    {
        public static TemperaturePresetType Parse(string preset)
        {
            // A null preset throws here; any name other than the four listed reaches the generic
            // exception below.
            switch (preset.ToLower())
            {
                case "protection":
                    return TemperaturePresetType.Protection;
                case "day":
                    return TemperaturePresetType.Day;
                case "night":
                    return TemperaturePresetType.Night;
                case "away":
                    return TemperaturePresetType.Away;
            }

            throw new Exception("not a valid value");
        }
    }
}
