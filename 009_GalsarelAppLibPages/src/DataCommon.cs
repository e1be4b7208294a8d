/*
 * Builds the decimal value lists used for temperature selection and converts between Celsius and
 * Fahrenheit. The GenerateTemperatureValues overloads produce ascending 0.1-step lists. Their
 * bounds come from a protection preset, from explicit Celsius limits, or from a window around one
 * temperature, and Fahrenheit variants convert the Celsius bounds through CelsiusToFahrenheit.
 * CreateTemperatureCollection splits such a list into whole degrees, a separator and tenths. The
 * SystemMode methods and GenerateSystemModeValues work on temperature differences, so they scale
 * by 9/5 without the 32-degree offset.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Galsarel.App.LibPages.XmlStoreData;

namespace Galsarel.App.LibPages
{
    public static class DataCommon
    {
        /// <summary>
        /// Heating lists start just above the rounded protection preset and end at 40 °C or 104 °F.
        /// Cooling lists start at 3 °C or 37.4 °F and end just below the preset. A null provider
        /// gives the full range. Example: heating in Celsius with protection 7.0 yields 7.1, 7.2 …
        /// 40.0, which is 330 values. Decimal steps are exact, so the upper bound is reached
        /// without drift.
        /// </summary>
        public static List<decimal> GenerateTemperatureValues(TemperaturePresetProvider provider, bool heatingMode, bool tempInCelsius)
        {
            var result = new List<decimal>();

            if (heatingMode)
            {
                if (tempInCelsius)
                {
                    decimal firstValueHeatMode = 3.0m;
                    if (provider != null)
                        firstValueHeatMode = (decimal)Math.Round(provider.GetTemp(TemperaturePresetType.Protection, true), 1) + 0.1m;

                    for (var i = firstValueHeatMode; i <= 40.0m; i = i + 0.1m)
                    {
                        result.Add(i);
                    }
                }
                else
                {
                    decimal firstValueHeatMode = 37.4m;
                    if (provider != null)
                        firstValueHeatMode = Math.Round(CelsiusToFahrenheit(provider.GetTemp(TemperaturePresetType.Protection, true)), 1) + 0.1m;

                    for (var i = firstValueHeatMode; i <= 104m; i = i + 0.1m)
                    {
                        result.Add(i);
                    }
                }
            }
            else
            {
                if (tempInCelsius)
                {
                    decimal lastValueCoolMode = 40m;
                    if (provider != null)
                        lastValueCoolMode = (decimal)Math.Round(provider.GetTemp(TemperaturePresetType.Protection, false), 1) - 0.1m;

                    for (var i = 3.0m; i <= lastValueCoolMode; i = i + 0.1m)
                    {
                        result.Add(i);
                    }
                }
                else
				{
                    decimal lastValueCoolMode = 104m;
                    if (provider != null)
                        lastValueCoolMode = Math.Round(CelsiusToFahrenheit(provider.GetTemp(TemperaturePresetType.Protection, false)), 1) - 0.1m;

                    for (var i = 37.4m; i <= lastValueCoolMode; i = i + 0.1m)
                    {
                        result.Add(i);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Bounds are given in Celsius and matching ignores case. "HEATING" lowers the top by 0.1,
        /// "COOLING" raises the bottom by 0.1, and any other text keeps both. type must not be
        /// null, since Equals is called on it. The defaults with "HEATING" in Celsius give 3.0 …
        /// 39.9.
        /// </summary>
        public static List<decimal> GenerateTemperatureValues(bool tempInCelsius, decimal minValueInCelsius = 3.0m,
                                                              decimal maxValueInCelsius = 40.0m,
                                                              string type = "BOTH")
        {
            if (tempInCelsius)
            {
                if (type.Equals("HEATING", StringComparison.OrdinalIgnoreCase))
                    maxValueInCelsius -= 0.1m;
                if (type.Equals("COOLING", StringComparison.OrdinalIgnoreCase))
                    minValueInCelsius += 0.1m;

                maxValueInCelsius = Math.Round(maxValueInCelsius, 1);
                minValueInCelsius = Math.Round(minValueInCelsius, 1);

                var result = new List<decimal>();

                for (var i = minValueInCelsius; i <= maxValueInCelsius; i = i + 0.1m)
                {
                    result.Add(i);
                }

                return result;
            }
            else
            {
                // With the defaults, 3 °C and 40 °C become 37.4 and 104.0 before the 0.1 shift.
                var minValueInFahrenheit = CelsiusToFahrenheit(minValueInCelsius);
                var maxValueInFahrenheit = CelsiusToFahrenheit(maxValueInCelsius);
                if (type.Equals("HEATING", StringComparison.OrdinalIgnoreCase))
                    maxValueInFahrenheit -= 0.1m;
                if (type.Equals("COOLING", StringComparison.OrdinalIgnoreCase))
                    minValueInFahrenheit += 0.1m;

                var result = new List<decimal>();

                for (var i = minValueInFahrenheit; i <= maxValueInFahrenheit; i = i + 0.1m)
                {
                    result.Add(Math.Round(i, 1));
                }

                return result;
            }
        }

        /// <summary>
        /// Builds a window around temp, which is in Celsius for both units: ±5 °C or ±9 °F, the
        /// same span. The 5.05 upper offset goes through Math.Round's default round-half-to-even.
        /// So 20.0 gives 15.0 … 25.0 (101 values), while 20.1 gives 15.1 … 25.2, because 25.15
        /// rounds to 25.2.
        /// </summary>
        public static List<decimal> GenerateTemperatureValues(decimal temp, bool tempInCelsius)
        {
            var result = new List<decimal>();

            if (tempInCelsius)
            {
                var firstValue = Math.Round(temp - 5.0m, 1);
                var lastValue = Math.Round(temp + 5.05m, 1);
                for (var i = firstValue; i <= lastValue; i = i + 0.1m)
                {
                    result.Add(i);
                }
            }
            else
            {
                // Example: 20 °C converts to 68.0 °F, giving 59.0 … 77.0.
                var tempFahrenheit = CelsiusToFahrenheit(temp);
                var firstValueFahrenheit = Math.Round(tempFahrenheit - 9.0m, 1);
                var lastValueFahrenheit = Math.Round(tempFahrenheit + 9.0m, 1);
                for (var i = firstValueFahrenheit; i <= lastValueFahrenheit; i = i + 0.1m)
                {
                    result.Add(Math.Round(i, 1));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns strings rather than numbers, joined with the UI culture's decimal separator, so
        /// a comma culture gives "0,5". Celsius yields ten entries, 0.1 … 1.0. Fahrenheit yields
        /// nine entries, 0.2 … 1.8 in 0.2 steps: the even tenths of 0, then those of 1.
        /// </summary>
        public static ObservableCollection<string> GenerateSystemModeValues(bool isCelsius)
        {
            if (isCelsius)
            {
                ObservableCollection<string> valueList = new ObservableCollection<string>();

                for (int i = 1; i < 10; i++)
                {
                    valueList.Add("0" + System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator + i);
                }

                valueList.Add("1" + System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator + "0");

                return valueList;
            }
            else
            {
                ObservableCollection<string> valueList = new ObservableCollection<string>();

                for (int i = 2; i < 10; i += 2)
                {
                    valueList.Add("0" + System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator + i);
                }

                for (int i = 0; i < 9; i += 2)
                {
                    valueList.Add("1" + System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator + i);
                }

                return valueList;
            }
        }

        public static decimal CelsiusToFahrenheit(decimal degrees)
        {
            return Math.Round(((degrees * 9) / 5) + 32, 1);
        }

        /// <summary>
        /// Keeps five decimals, so 100 °F gives 37.77778. A round trip through CelsiusToFahrenheit
        /// can drift, since that direction rounds to one decimal.
        /// </summary>
        public static decimal FahrenheitToCelsius(decimal degrees)
        {
            return Math.Round(((degrees - 32) * 5) / 9, 5);
        }

        /// <summary>
        /// Converts a difference: 1.8 gives 1.0, and 0.2 gives 0.1 (0.111 rounded).
        /// </summary>
        public static decimal SystemModeFahrenheitToCelsius(decimal deltaTemp)
        {
            return Math.Round((deltaTemp * 5) / 9, 1);
        }

        /// <summary>
        /// The ±0.05 nudge before rounding places each Celsius step 0.1 … 1.0 on an entry of the
        /// Fahrenheit system-mode list. For example, 0.3 gives 0.54 + 0.05 = 0.59, hence 0.6, and
        /// 0.7 gives 1.26 − 0.05 = 1.21, hence 1.2.
        /// </summary>
        public static decimal SystemModeCelsiusToFahrenheit(decimal deltaTemp)
        {
            if (deltaTemp < 0.6m)
                return Math.Round(((deltaTemp * 9) / 5) + 0.05m, 1);
            else
                return Math.Round(((deltaTemp * 9) / 5) - 0.05m, 1);
        }

        /// <summary>
        /// Returns three lists in order. The first holds the distinct whole-degree parts as
        /// strings, in first-seen order, passed through Utils.MultiplyElements. The second holds
        /// only the UI culture's decimal separator. The third holds the decimal parts of the first
        /// and last values around the digits 0 to 9. Null input yields an empty collection. An
        /// empty list still yields three lists, using 0, the FirstOrDefault default, for both ends.
        /// </summary>
        public static ObservableCollection<object> CreateTemperatureCollection(List<decimal> temperatureValues)
        {
            var valuesCollection = new ObservableCollection<object>();

            if (temperatureValues != null)
            {
                var itemsSource0 = new ObservableCollection<object>();
                var integerList = new ObservableCollection<object>();
                var decimalList = new ObservableCollection<object>();

                foreach (var element in temperatureValues)
                {
                    var num1 = Math.Floor(element);
                    if (!itemsSource0.Contains(num1.ToString()))
                    {
                        itemsSource0.Add(num1.ToString());
                    }
                }

                integerList.Add(System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator);

                var firstTemp = temperatureValues.FirstOrDefault();
                var lastTemp = temperatureValues.LastOrDefault();

                decimalList.Add(Utils.GetDecimalPart(firstTemp).ToString());

                for (int i = 0; i <= 9; i++)
                {
                    decimalList.Add(i.ToString());
                }

                decimalList.Add(Utils.GetDecimalPart(lastTemp).ToString());

                valuesCollection.Add((ObservableCollection<object>)Utils.MultiplyElements(itemsSource0));
                valuesCollection.Add(integerList);
                valuesCollection.Add(decimalList);
            }

            return valuesCollection;
        }
    }
}
