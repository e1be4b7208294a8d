/*
 * Reads and writes thermostat program profiles as XML files. Extension helpers walk element chains
 * and yield null as soon as a step is missing. A base converter builds and reads an older layout
 * (configuration, Profileid, Days, Day, tempid). ProfileXmlConverterV2 overrides it for a
 * program_profile layout with a program_description block and one element per weekday holding slot
 * entries. Writing turns a TimelineItem list into an XDocument, stores its text through the
 * ISaveAndLoad dependency service and returns that text. Reading loads a stored file and fills an
 * AllDaysEntries with name, type, creation date, validity and each weekday's slots.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Enums;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.XmlStoreData
{
    /// <summary>
    /// Each helper returns null, or a fallback value, instead of running the evaluator on a null
    /// input, so the readers below can chain Element and Attribute lookups safely.
    /// </summary>
    internal static class NullCheckHelper
    {
        public static TResult With<TInput, TResult>(this TInput o,
            Func<TInput, TResult> evaluator)
            where TResult : class
            where TInput : class
        {
            if (o == null) { return null; }
            return evaluator(o);
        }

        public static TResult WithIndex<T, TResult>(this IEnumerable<T> o, int index,
           Func<T, TResult> evaluator)
           where TResult : class
           where T : class
        {
            if (o == null) { return null; }
            // An index past the last element gives null, so three items with index 3 gives null
            // because 2 < 3. The sequence is enumerated once to count it and once more to index
            // it.
            if (o.Count() - 1 < index) { return null; }
            return evaluator(o.ToArray()[index]);
        }

        /// <summary>
        /// Works like With but returns the caller's fallback value on null input, and TResult has
        /// no class constraint, so it can return value types.
        /// </summary>
        public static TResult Return<TInput, TResult>(this TInput o,
            Func<TInput, TResult> evaluator, TResult failureValue) where TInput : class
        {
            if (o == null) { return failureValue; }
            return evaluator(o);
        }
    }

    /// <summary>
    /// Subclasses supply the whole-file conversions, and can override any builder or reader to
    /// change element names and layout.
    /// </summary>
    public abstract class ProfileXmlConverterBase : ConverterBase
    {
        public abstract bool ConvertProjectToXml(string xmlFile);
        public abstract AllDaysEntries ConvertXmlToProject(string xmlFile);

        protected virtual XContainer AddRoot(XDocument projectXml)
        {
            var root = new XElement("configuration");
            // On a new XDocument, Root is null and XContainer.Add skips null content, so only the
            // new element is added and it becomes the root.
            projectXml.Add(root, projectXml.Root);
            return root;
        }

        protected virtual XContainer AddFileName(XContainer container, string file)
        {
            var fileNameNode = new XElement("filename", file);
            container.Add(fileNameNode);
            return fileNameNode;
        }

        protected virtual XContainer AddType(XContainer container, bool daily)
        {
            var type = new XElement("profile");
            container.Add(type);
            // The type attribute is "daily" when the flag is set and "weekly" otherwise.
            type.Add(new XAttribute("type", daily ? "daily" : "weekly" ));
            return type;
        }

        protected virtual XContainer AddProfileId(XContainer container, string name, int id)
        {
            var profileid = new XElement("Profileid");
            container.Add(profileid);
            profileid.Add(new XAttribute("val", id.ToString()));
            profileid.Add(new XAttribute("name", name));
            return profileid;
        }
        protected virtual XContainer AddDays(XContainer container)
        {
            var days = container.AddElement("Days");
            return days;
        }

        protected virtual XContainer AddDay(XContainer container, int day)
        {
            var newDay = new XElement("Day");
            newDay.Add(new XAttribute("val", day));
            container.Add(newDay);
            return newDay;
        }

        protected virtual XContainer AddTemperatureForDay(XContainer container, int tempId, TimeSpan time)
        {
            var tempNode = new XElement("tempid");
            tempNode.Add(new XAttribute("val", tempId));
            // Only Hours and Minutes are written, each padded to two digits, so 7h5m gives
            // "07:05". Seconds are dropped, and a whole-day component such as 1.02:30 becomes
            // "02:30".
            tempNode.Add(new XAttribute("sTime", time.Hours.ToString("00") + ":" + time.Minutes.ToString("00")));
            container.Add(tempNode);
            
            return tempNode;
        }

        protected virtual string ReadProgramName(XDocument projectXml)
        {
            // Follows configuration/Profileid/@name. Each With step yields null if its element or
            // attribute is absent.
            var name = projectXml.With(d => d.Element("configuration"))
                .With(e => e.Element("Profileid"))
                .With(p => p.Attribute("name"));

            return name.Value;
        }

        protected virtual string ReadProgramType(XDocument projectXml)
        {
            // Returns null when the configuration or profile element is missing, so callers can
            // skip setting the program type.
            if (projectXml.With(d => d.Element("configuration"))
                .With(e => e.Element("profile")) == null)
            {
                return null;
            }

            var type = projectXml.With(d => d.Element("configuration"))
                .With(e => e.Element("profile"))
                .With(p => p.Attribute("type"));

            return type.Value;
        }
         
        protected virtual XElement GetDaysNode(XDocument projectXml)
        {
            var daysNode = projectXml.With(d => d.Element("configuration"))
                .With(e => e.Element("Profileid"))
                .With(e => e.Element("Days"));
            return daysNode;
        }
        protected virtual List<XmlDayTemperatureEntry> ReadDayTimes(XElement daysNode, WeekDays day)
        {
            var ret = new List<XmlDayTemperatureEntry>();

            // Picks Day elements whose val text equals the day's integer value, so a day whose
            // enum value is 1 matches val="1". It then takes their tempid children in document
            // order.
            foreach (XElement temp in daysNode.Elements("Day").Where(p => p.Attribute("val").Value.ToString() == ((int)day).ToString()).Elements("tempid"))
            {
                
                // The val attribute is parsed as an integer and cast to the preset enum, and sTime
                // such as "07:05" is read with TimeSpan.Parse as 7h5m.
                ret.Add(new XmlDayTemperatureEntry
                {
                    TemperaturePresetType = (TemperaturePresetType)int.Parse(temp.Attribute("val").Value),
                    Time = TimeSpan.Parse(temp.Attribute("sTime").Value)
                });
            }
            return ret;
        }
    }

    public class ProfileXmlConverterV2 : ProfileXmlConverterBase
    {
        #region Public Constants

        /// <summary>
        /// The profile number fills the placeholder, so profile 3 is stored as
        /// device_program_profile_3.xml.
        /// </summary>
        public const string FileNameFormat = "device_program_profile_{0}.xml";

        #endregion Public Constants
        /// <summary>
        /// Same approach as the base method, but the root element is named program_profile.
        /// </summary>
        protected override XContainer AddRoot(XDocument projectXml)
        {
            var root = new XElement("program_profile");
            projectXml.Add(root, projectXml.Root);
            return root;
        }

        public override bool ConvertProjectToXml(string xmlFileProfile)
        {
            throw new Exception("not used");
        }

        /// <summary>
        /// Writes one slot element. The id is the caller's running index, the preset is the enum
        /// name in upper case, and the time is HH:mm built from Hours and Minutes.
        /// </summary>
        private void AddTemperatureForDay(XContainer day, int id, TemperaturePresetType presetType,  TimeSpan time)
        {
            var tempNode = new XElement("slot");
            tempNode.Add(new XAttribute("id", id));
            tempNode.Add(new XAttribute("preset", presetType.ToString().ToUpper()));
            tempNode.Add(new XAttribute("time", time.Hours.ToString("00") + ":" + time.Minutes.ToString("00")));
            day.Add(tempNode);
        }

        /// <summary>
        /// Builds the program_description block and a weekday element with one child per day, saves
        /// the text to xmlPath combined with the profile's file name, and returns the same text.
        /// The returned value is null if any step throws.
        /// </summary>
        public string ConvertProjectToXml(string xmlPath, int profileId, List<TimelineItem> items, string programName, bool isDailyProgram, DateTime? creationDate = null)
        {
            var doc = new XDocument();
            try
            {
                var fileName     = GetFileNameForProfile(profileId);
                var fullFileName = Path.Combine(xmlPath, fileName);

                if (!creationDate.HasValue)
                {
                    // When the caller gives no creation date, the thermostat clock's current time
                    // is used.
                    creationDate = ThermostatTime.Instance.Now;
                }

                //create root node - program_profile
                XContainer programProfileRootElement = AddRoot(doc);
                AddFileName(programProfileRootElement, fileName);
                var programDescriptionElement = programProfileRootElement.AddElement("program_description");

                    programDescriptionElement.AddElementWithValue<string>("is_program_profile_valid", "TRUE");
                    programDescriptionElement.AddElementWithValue<string>("number", profileId.ToString());
                    programDescriptionElement.AddElementWithValue<string>("name", programName);
                    programDescriptionElement.AddElementWithValue<string>("type", isDailyProgram ? "DAILY" : "WEEKLY");
                    programDescriptionElement.AddElementWithValue<string>("is_creation_date_valid", "TRUE");
                    // The "s" format gives yyyy-MM-ddTHH:mm:ss, which is the exact pattern
                    // ReadCreationDate parses back.
                    programDescriptionElement.AddElementWithValue<string>("creation_date", creationDate.Value.ToString("s"));

                // add weekday profiles
                var weekDayElement = programProfileRootElement.AddElement("weekday");

                        // Days are written in a fixed Sunday-to-Saturday order, whatever order the
                        // items list has.
                        SaveDayItems(weekDayElement, WeekDays.Sunday,     items);
                        SaveDayItems(weekDayElement, WeekDays.Monday,     items);
                        SaveDayItems(weekDayElement, WeekDays.Tuesday,    items);
                        SaveDayItems(weekDayElement, WeekDays.Wednesday,  items);
                        SaveDayItems(weekDayElement, WeekDays.Thursday,   items);
                        SaveDayItems(weekDayElement, WeekDays.Friday,     items);
                        SaveDayItems(weekDayElement, WeekDays.Saturday,   items);

                //save file
                DependencyService.Get<ISaveAndLoad>().SaveText(fullFileName, doc.ToString());
                cLogger.TraceIt("ProfileXmlConverterV2 ConvertProjectToXml", doc.ToString(), cLogger.enLoggingType.INFO, Utils.GetCurrentTime());
            }
            catch(Exception e)
            {
                // Callers see only a null result. The exception is not logged here.
                return null;
            }
            return doc.ToString();
        }

        private void SaveDayItems(XContainer weekday, WeekDays weekDay, List<TimelineItem> items)
        {
            // The day element is the lower-case enum name, for example "monday", which matches the
            // lookup in ReadDayTimes.
            var day = weekday.AddElement(weekDay.ToString().ToLower());
            // Items are filtered to this day and sorted by Date, so the slot order follows time
            // even if the list is unsorted.
            var dayItems = items.Where(p => p.Day == weekDay).OrderBy(p => p.Date);
            int i = 0;
            foreach (TimelineItem item in dayItems)
            {
                // Only items with DoSave set are written, and i advances only for those. With
                // three items where the middle one is not saved, the ids are 0 and 1.
                if (item.DoSave)
                {
                    AddTemperatureForDay(day, i, item.TemperaturePreset, item.TimeSpan);
                    i++;
                }
            }
        }

        protected override XElement GetDaysNode(XDocument projectXml)
        {
            // In this layout, the per-day elements sit directly under program_profile/weekday.
            var daysNode = projectXml.With(d => d.Element("program_profile"))
                .With(e => e.Element("weekday"));
            return daysNode;
        }

        protected bool ReadProgramIsValid(XDocument projectXml)
        {
            // Comparison runs after ToUpper, so "true" and "True" also count as valid. Any other
            // text gives false.
            var valid = projectXml.With(d => d.Element("program_profile"))
                                          .With(e => e.Element("program_description"))
                                          .With(p => p.Element("is_program_profile_valid")).Value.ToUpper() == "TRUE";

            if ( !valid )
            {
               return false;
            }

            return true;
        }

        protected override string ReadProgramName(XDocument projectXml)
        {
            var name = projectXml.With(d => d.Element("program_profile"))
                                          .With(e => e.Element("program_description"))
                                          .With(p => p.Element("name"));
            return name.Value;
        }

        protected DateTime ReadCreationDate(XDocument projectXml)
        {
            var dateAsString = projectXml.With(d => d.Element("program_profile"))
                                          .With(e => e.Element("program_description"))
                                          .With(p => p.Element("creation_date")).Value;

            // Exact parse with the invariant culture matches the "s" format written by
            // ConvertProjectToXml. If parsing fails, the current UTC time is used instead.
            if (DateTime.TryParseExact(dateAsString,
                               "yyyy-MM-ddTHH:mm:ss",
                               CultureInfo.InvariantCulture,
                               DateTimeStyles.None,
                               out var dateResult))
            {
                return dateResult;
            }

            return DateTime.UtcNow;
        }

        protected override string ReadProgramType(XDocument projectXml)
        {
            // Reads the text of the type element, which the writer sets to "DAILY" or "WEEKLY".
            var type = projectXml.With(d => d.Element("program_profile"))
                                          .With(e => e.Element("program_description"))
                                          .With(p => p.Element("type"));

            return type.Value;
        }

        protected override List<XmlDayTemperatureEntry> ReadDayTimes(XElement daysNode, WeekDays day)
        {
            List<XmlDayTemperatureEntry> ret = new List<XmlDayTemperatureEntry>();

            // Slots are read in document order from the lower-case day element. Their id attribute
            // is not read, so order comes only from position.
            foreach (XElement temp in daysNode.Elements(day.ToString().ToLower()).Elements("slot"))
            {
                var preset = temp.Attribute("preset");
                var time   = temp.Attribute("time");

                ret.Add(new XmlDayTemperatureEntry
                {
                    TemperaturePresetType = TemperaturePresetTypeUtils.Parse(preset.Value),
                    Time                  = TimeSpan.Parse(time.Value)
                });
            }
            return ret;
        }

        public override AllDaysEntries ConvertXmlToProject(string xmlFile)
        {
            try
            {
                // If the file does not exist, the method logs this and returns null.
                if (DependencyService.Get<ISaveAndLoad>().FileExists(xmlFile))
                {
                    var strFile = DependencyService.Get<ISaveAndLoad>().LoadText(xmlFile);

                    // The loaded text is wrapped in a stream so XDocument.Load can parse it.
                    using (Stream strm = GenerateStreamFromString(strFile))
                    {
                        AllDaysEntries schedule = new AllDaysEntries();
                        XDocument projectXml = XDocument.Load(strm);
                        XElement daysNode = GetDaysNode(projectXml);

                        schedule.ProgramName = ReadProgramName(projectXml);
                    
                        if (ReadProgramType(projectXml) != null)
                        {
                         // ReadProgramType is called a second time here. Its lower-cased value
                         // "daily" selects Daily, and any other value selects Weekly.
                         schedule.ProgramType = ReadProgramType(projectXml).ToLower() == "daily" ? WizardSelectedProgramType.Daily : WizardSelectedProgramType.Weekly;
                        }
                        
                        schedule.CreatedOn   = ReadCreationDate(projectXml);
                        schedule.IsValid     = ReadProgramIsValid(projectXml);

                        // Visits every value of WeekDays and imports that day's parsed entries
                        // into the matching day of the schedule.
                        foreach (WeekDays day in Enum.GetValues(typeof(WeekDays)))
                        {
                            var daySchedule = ReadDayTimes(daysNode, day);
                            schedule.Day(day).ImportItems(daySchedule);
                        }

                        return schedule;
                    }
                }
                else
                {
                    cLogger.TraceIt("ProfileXmlConverterV2 ConvertProjectToXml", xmlFile.ToString() + " Not existing!", cLogger.enLoggingType.INFO, Utils.GetCurrentTime());
                }
            }
            catch (Exception exc)
            {
                // Any failure while loading or parsing, such as a missing element or a bad time
                // string, is logged at ERROR level and gives null.
                cLogger.TraceIt("ProfileXmlConverterV2 ConvertXmlToProject", exc.Message, cLogger.enLoggingType.ERROR, Utils.GetCurrentTime());
                return null;
            }

            return null;
        }

        internal bool ProfileExists(string xmlFile)
        {
            // Checks only that the file exists. It does not parse or validate the content.
            return DependencyService.Get<ISaveAndLoad>().FileExists(xmlFile);
        }

        public static string GetFileNameForProfile(int profileId)
        {
            return string.Format(FileNameFormat, profileId);
        }
    }
}
