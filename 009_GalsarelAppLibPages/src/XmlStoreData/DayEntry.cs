/*
 * Holds one weekday and its temperature items. Items stays null until ImportItems copies the given
 * entries into a new list, which replaces any earlier list.
 */
using System.Collections.Generic;
using Galsarel.App.LibPages.Commons.Enums;

namespace Galsarel.App.LibPages.XmlStoreData
{
	public class DayEntry
	{
		private WeekDays day;
		public DayEntry(WeekDays day)
		{
			this.day = day;
		}


		public List <XmlDayTemperatureEntry>Items {
			get;
			private set;
		}

		public WeekDays Day {
			get {
				return day;
			}
		}

		internal void ImportItems (List<XmlDayTemperatureEntry> items)
		{
			Items = new List<XmlDayTemperatureEntry> ();
			foreach (XmlDayTemperatureEntry item in items) {
				Items.Add (item);
			}
		}
	}
}
