/*
 * Holds one temperature preset as a plain settable record: its preset type, unit, temperature
 * value, function text and optional time.
 */
using System;
using Galsarel.App.LibPages.Commons.Enums;

namespace Galsarel.App.LibPages.XmlStoreData
{
    public class TemperaturePresetEntry
    {
        public TemperaturePresetType ID { get; set; }
        public string Unit { get; set; }
        public decimal Temp { get; set; }
        public string Function { get; set; }
        public TimeSpan? Time { get; set; }
    }
}
