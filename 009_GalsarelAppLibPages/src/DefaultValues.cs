/*
 * Holds shared defaults for schedule slot limits, preset temperatures and start and end times. The
 * heating presets (16–20) lie above HeatingProtectionTemperature and the cooling presets (24–28)
 * lie below CoolingProtectionTemperature. This matches DataCommon, which offers heating values
 * only above the protection temperature and cooling values only below it.
 */
using System;
using Xamarin.Forms.Internals;

namespace Galsarel.App.LibPages
{
    public class DefaultValues
    {
        public const int MaximumTimeSlots = 8;
        public const int MaximumTimeSlotsNewVersions = 10;

        /// <summary>
        /// Static and mutable, so a single SelectedModality is shared by every user of the class;
        /// it stays null until assigned.
        /// </summary>
        public static SelectedModality Modality;

        public static readonly decimal CoolingProtectionTemperature = 35.0m;
        public static readonly decimal HeatingProtectionTemperature = 7.0m;
        public static readonly decimal HeatHomeTemperature = 20.0m;
        public static readonly decimal HeatAwayTemperature = 16.0m;
        public static readonly decimal HeatNightTemperature = 18.0m;
        public static readonly decimal CoolHomeTemperature = 24.0m;
        public static readonly decimal CoolAwayTemperature = 28.0m;
        public static readonly decimal CoolNightTemperature = 26.0m;
        public static TimeSpan HomeStartTime = new TimeSpan(09, 00, 00);
        public static TimeSpan HomeEndTime = new TimeSpan(19, 30, 00);
        public static TimeSpan WakeUpStartTime = new TimeSpan(08, 00, 00);
        public static TimeSpan WakeUpEndTime = new TimeSpan(23, 30, 00);
        public static string Celsius = "°";
    }

    public class SelectedModality
    {
        public string SelectedDay { get; set; }
        public TimeSpan SelectedTime { get; set; }
        public decimal SelectedTemperature { get; set; }
    }
}
