/*
 * Holds one program's name, type, creation time and validity flag, together with a map from
 * weekday to DayEntry. Day creates the entry for a weekday the first time it is asked for and
 * returns that same instance afterwards, so callers can fill it in place.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.LibPages.Commons.Enums;

namespace Galsarel.App.LibPages.XmlStoreData
{
	public class AllDaysEntries
	{
		private string programName = "";
		private Autofac.IContainer container;
		private TemperaturePresetProvider temperaturePresets;
		private WizardSelectedProgramType programType;

		private Dictionary <WeekDays, DayEntry> days;

		public string ProgramName {
			get {
				return programName;
			}

			set {
				programName = value;
			}
		}

		public WizardSelectedProgramType ProgramType {
			get {
				return programType;
			}

			set {
				programType = value;
			}
		}

		public DateTime CreatedOn {
			get;
			set;
		}

		public bool IsValid {
			get;
			set;
		}

		public AllDaysEntries ()
		{			
			days =  new  Dictionary <WeekDays, DayEntry>();
		}
		internal DayEntry Day (WeekDays day)
		{
			if (!days.ContainsKey (day)) {
				days.Add (day, new DayEntry (day));
			}
			return days [day];
		}
	}
}
