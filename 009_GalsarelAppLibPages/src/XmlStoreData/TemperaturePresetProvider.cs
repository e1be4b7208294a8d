/*
 * Holds the heating and cooling temperature presets (protection, day, night, away) in memory,
 * seeds them with built-in defaults, and can overwrite them from the string fields of a
 * ThermostatConfigurationProvider. Lookups select an entry by preset type and by the "heating" or
 * "cooling" function string. The configuration passed to UpdateFromConfiguration is kept. Save
 * later reloads that configuration's XML, writes the eight values back as five-decimal invariant
 * strings and saves it. Until UpdateFromConfiguration has been called, Save does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.XmlStoreData
{
    public class TemperaturePresetProvider
    {
        /// <summary>
        /// Flat list of entries keyed by the pair (ID, Function); the lookup methods take the first
        /// match, so each pair is expected to occur once.
        /// </summary>
        private List<TemperaturePresetEntry> items;

        /// <summary>
        /// Set only by UpdateFromConfiguration; Save uses it both as the source to reload and as
        /// the target to write, and does nothing while it is null.
        /// </summary>
        private ThermostatConfigurationProvider thermostatConfiguration;

        /// <summary>
        /// Assigning a new list bypasses the defaults, so the GetTemp and GetTime lookups throw if
        /// a requested preset is missing from it.
        /// </summary>
        public List<TemperaturePresetEntry> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }

        public TemperaturePresetProvider()
        {
            DefaultData();
        }

        /// <summary>
        /// Defaults are built first so every preset already exists when the configuration
        /// overwrites it; a null config keeps the defaults and leaves Save inert.
        /// </summary>
        public TemperaturePresetProvider(ThermostatConfigurationProvider config)
        {
            DefaultData();
            if (config != null)
            {
                UpdateFromConfiguration(config);
            }
        }

        /// <summary>
        /// Discards the current entries and rebuilds all eight. Heating entries are added before
        /// cooling ones, which is why the lookups that ignore the function return the heating
        /// entry. Protection entries get no Time, so GetTime returns null for them.
        /// </summary>
        public void DefaultData()
        {
            items = new List<TemperaturePresetEntry>();
            items.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Protection,
                Function = "heating",
                Temp = 7.0m,
                Unit = DefaultValues.Celsius
            });
            items.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Day,
                Function = "heating",
                Temp = 20.0m,
                Unit = DefaultValues.Celsius,
                Time = DefaultValues.HomeEndTime
            });
            items.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Night,
                Function = "heating",
                Temp = 18.0m,
                Unit = DefaultValues.Celsius,
                Time = DefaultValues.WakeUpEndTime
            });
            items.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Away,
                Function = "heating",
                Temp = 16.0m,
                Unit = DefaultValues.Celsius,
                Time = DefaultValues.HomeStartTime
            });
            items.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Protection,
                Function = "cooling",
                Temp = 35.0m,
                Unit = DefaultValues.Celsius
            });
            items.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Day,
                Function = "cooling",
                Temp = 24.0m,
                Unit = DefaultValues.Celsius,
                Time = DefaultValues.HomeEndTime
            });
            items.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Night,
                Function = "cooling",
                Temp = 26.0m,
                Unit = DefaultValues.Celsius,
                Time = DefaultValues.WakeUpEndTime
            });
            items.Add(new TemperaturePresetEntry
            {
                ID = TemperaturePresetType.Away,
                Function = "cooling",
                Temp = 28.0m,
                Unit = DefaultValues.Celsius,
                Time = DefaultValues.HomeStartTime
            });
        }

        /// <summary>
        /// Each string is parsed allowing only a decimal point, with invariant formatting. So
        /// "20.5" gives 20.5, while "20,5", " 20", "-3" or null fail. A failed TryParse yields 0,
        /// and that 0 is still written into the preset.
        /// </summary>
        public void UpdateFromConfiguration(ThermostatConfigurationProvider thermostatConfiguration)
        {
            this.thermostatConfiguration = thermostatConfiguration;
            decimal.TryParse(thermostatConfiguration.Heating_away_temperature, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out decimal temperature);
            decimal.TryParse(thermostatConfiguration.Heating_day_temperature, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out decimal temperature2);
            decimal.TryParse(thermostatConfiguration.Heating_night_temperature, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out decimal temperature3);
            decimal.TryParse(thermostatConfiguration.Heating_protection_temperature, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out decimal temperature4);
            SetTemp(TemperaturePresetType.Away, isHeating: true, temperature);
            SetTemp(TemperaturePresetType.Day, isHeating: true, temperature2);
            SetTemp(TemperaturePresetType.Night, isHeating: true, temperature3);
            SetTemp(TemperaturePresetType.Protection, isHeating: true, temperature4);
            // The four out variables are reused for the cooling fields; the heating values were
            // already copied into the list by the SetTemp calls above.
            decimal.TryParse(thermostatConfiguration.Cooling_away_temperature, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out temperature);
            decimal.TryParse(thermostatConfiguration.Cooling_day_temperature, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out temperature2);
            decimal.TryParse(thermostatConfiguration.Cooling_night_temperature, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out temperature3);
            decimal.TryParse(thermostatConfiguration.Cooling_protection_temperature, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo, out temperature4);
            SetTemp(TemperaturePresetType.Away, isHeating: false, temperature);
            SetTemp(TemperaturePresetType.Day, isHeating: false, temperature2);
            SetTemp(TemperaturePresetType.Night, isHeating: false, temperature3);
            SetTemp(TemperaturePresetType.Protection, isHeating: false, temperature4);
        }

        /// <summary>
        /// Picks the heat or cool palette by mode; a preset value outside the four handled cases
        /// falls through to black.
        /// </summary>
        internal Color GetTemperatureColor(TemperaturePresetType temperaturePresetType, bool isHeatMode = true)
        {
            if (isHeatMode)
            {
                switch (temperaturePresetType)
                {
                    case TemperaturePresetType.Away:
                        return ThermoColor.HeatFuoriCasa;
                    case TemperaturePresetType.Day:
                        return ThermoColor.HeatGiorno;
                    case TemperaturePresetType.Night:
                        return ThermoColor.HeatNotte;
                    case TemperaturePresetType.Protection:
                        return ThermoColor.HeatAntigelo;
                }
            }
            else
            {
                switch (temperaturePresetType)
                {
                    case TemperaturePresetType.Away:
                        return ThermoColor.CoolFuoriCasa;
                    case TemperaturePresetType.Day:
                        return ThermoColor.CoolGiorno;
                    case TemperaturePresetType.Night:
                        return ThermoColor.CoolNotte;
                    case TemperaturePresetType.Protection:
                        return ThermoColor.CoolAntigelo;
                }
            }

            return Color.Black;
        }

        /// <summary>
        /// Finds the entry matching both preset and function; when none exists the value is dropped
        /// and no new entry is added.
        /// </summary>
        private void SetTemp(TemperaturePresetType presetType, bool isHeating, decimal temperature)
        {
            string function = isHeating ? "heating" : "cooling";
            TemperaturePresetEntry temperaturePresetEntry = items.FirstOrDefault((TemperaturePresetEntry p) => p.ID == presetType && p.Function == function);
            if (temperaturePresetEntry != null)
            {
                temperaturePresetEntry.Temp = temperature;
            }
        }

        /// <summary>
        /// Matches on preset and function; if no entry matches, FirstOrDefault returns null and
        /// reading Temp throws a NullReferenceException.
        /// </summary>
        internal decimal GetTemp(TemperaturePresetType presetType, bool isHeating)
        {
            string function = isHeating ? "heating" : "cooling";
            return items.FirstOrDefault((TemperaturePresetEntry p) => p.ID == presetType && p.Function == function).Temp;
        }

        /// <summary>
        /// Ignores the function and takes the first entry with this ID. With the default ordering
        /// that is the heating entry, e.g. Day gives 20.0 rather than the cooling 24.0.
        /// </summary>
        internal decimal GetTemp(TemperaturePresetType presetType)
        {
            return items.FirstOrDefault((TemperaturePresetEntry p) => p.ID == presetType).Temp;
        }

        /// <summary>
        /// Also takes the first entry by ID, the heating one by default; Day yields
        /// DefaultValues.HomeEndTime and Protection yields null.
        /// </summary>
        internal TimeSpan? GetTime(TemperaturePresetType presetType)
        {
            return items.FirstOrDefault((TemperaturePresetEntry p) => p.ID == presetType).Time;
        }

        internal void Save()
        {
            if (thermostatConfiguration != null)
            {
                // Reloading from the stored path first brings the other configuration fields up to
                // date from disk. Only the eight temperature fields below are then replaced by the
                // in-memory values before saving.
                thermostatConfiguration.LoadFromXml(thermostatConfiguration.ConfigurationPath);
                // Format "f5" with invariant culture writes five decimals after a dot, e.g. 20.5m
                // becomes "20.50000", which UpdateFromConfiguration can parse back.
                thermostatConfiguration.Heating_away_temperature = GetTemp(TemperaturePresetType.Away, isHeating: true).ToString("f5", System.Globalization.CultureInfo.InvariantCulture);
                thermostatConfiguration.Heating_day_temperature = GetTemp(TemperaturePresetType.Day, isHeating: true).ToString("f5", System.Globalization.CultureInfo.InvariantCulture);
                thermostatConfiguration.Heating_night_temperature = GetTemp(TemperaturePresetType.Night, isHeating: true).ToString("f5", System.Globalization.CultureInfo.InvariantCulture);
                thermostatConfiguration.Heating_protection_temperature = GetTemp(TemperaturePresetType.Protection, isHeating: true).ToString("f5", System.Globalization.CultureInfo.InvariantCulture);
                thermostatConfiguration.Cooling_away_temperature = GetTemp(TemperaturePresetType.Away, isHeating: false).ToString("f5", System.Globalization.CultureInfo.InvariantCulture);
                thermostatConfiguration.Cooling_day_temperature = GetTemp(TemperaturePresetType.Day, isHeating: false).ToString("f5", System.Globalization.CultureInfo.InvariantCulture);
                thermostatConfiguration.Cooling_night_temperature = GetTemp(TemperaturePresetType.Night, isHeating: false).ToString("f5", System.Globalization.CultureInfo.InvariantCulture);
                thermostatConfiguration.Cooling_protection_temperature = GetTemp(TemperaturePresetType.Protection, isHeating: false).ToString("f5", System.Globalization.CultureInfo.InvariantCulture);
                thermostatConfiguration.SaveToXml();
            }
        }

        /// <summary>
        /// Returns the enum's underlying integer value.
        /// </summary>
        internal int GetId(TemperaturePresetType id)
        {
            return (int)id;
        }
    }
}
