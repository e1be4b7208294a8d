/*
 * Holds values for the thermostat program wizard: the chosen program type, the current day,
 * heating or cooling mode, which weekdays are marked as at home, and default wake-up, away,
 * back-home and bedtime times.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.LibPages.Commons.Enums;

namespace Galsarel.App.LibPages.Wizard
{
    public class WizardSharedData
    {


        private WizardSelectedProgramType _programType;
        public WizardSelectedProgramType ProgramType
        {
            get =>
                _programType;
            set
                =>
                _programType = value;
        }

        public WeekDays CurrentDay { get; set; }
        
        /// <summary>
        /// Defaults to heating, so IsHeating is true until another type is set.
        /// </summary>
        private TemperatureProgramType temperatureProgramType = TemperatureProgramType.Heating;
        public TemperatureProgramType TemperatureProgramType
        {
            get { return temperatureProgramType; }
            set { temperatureProgramType = value; }
        }

        public bool IsHeating => temperatureProgramType == TemperatureProgramType.Heating;

        /// <summary>
        /// Null until assigned; no dictionary is created here.
        /// </summary>
        public Dictionary<WeekDays, bool> AtHomeWeekdays { get; set; }

        /// <summary>
        /// Defaults are 08:00 wake-up, 08:00 away, 17:00 back home and 23:30 bedtime.
        /// </summary>
        private TimeSpan wakeup = new TimeSpan(8, 0, 0);
        public TimeSpan Wakeup
        {
            get { return wakeup; }
            set { wakeup = value; }
        }

        public TimeSpan Away = new TimeSpan(8, 0, 0);

        public TimeSpan BackHome = new TimeSpan(17, 0, 0);


        private TimeSpan gotobed = new TimeSpan(23, 30, 0);
        public TimeSpan Gotobed
        {
            get { return gotobed; }
            set { gotobed = value; }
        }
    }
}
