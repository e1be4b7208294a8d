/*
 * Holds the string constants used as keys and values in the XmlStoreData code, from the heating
 * and cooling modes to the WEEKLY and DAILY types.
 */
using System;
namespace Galsarel.App.LibPages.XmlStoreData
{
	public class XmlConstants
	{
		public const string Heating = "heating";

		public const string Cooling = "cooling";

		public const string TempId = "tempid";

		public const string Slot = "slot";

		public const string Preset = "preset";

		public const string Id = "id";

		public const string Val = "val";

		public const string Name = "name";

		public const string Unit = "unit";

		public const string Temp = "temp";

		public const string Function = "function";

		public const string Configuration = "configuration";

		public const string Filename = "filename";

		public const string TemperaturePreset = "temperaturepreset";

		/// <summary>
		/// Letter case differs between constants, for example "Profileid" and "Days" against
		/// "profile" and "slot", so exact comparisons must use each constant as written.
		/// </summary>
		public const string ProfileId = "Profileid";

		public const string Profile = "profile";

		public const string Days = "Days";

		public const string Day = "Day";

		/// <summary>
		/// sTime and time are separate names with different values.
		/// </summary>
		public const string sTime = "sTime";

		public const string time = "time";

		public const string Type = "type";

		public const string Program_profile = "program_profile";

		public const string Program_description = "program_description";

		public const string Is_program_profile_valid = "is_program_profile_valid";

		public const string Is_creation_date_valid = "is_creation_date_valid";

		public const string Number = "number";

		/// <summary>
		/// WEEKLY and DAILY are upper case, unlike most other values here.
		/// </summary>
		public const string WEEKLY = "WEEKLY";

		public const string DAILY = "DAILY";

		public const string Creation_date = "creation_date";

		public const string Weekday = "weekday";
	}

}
