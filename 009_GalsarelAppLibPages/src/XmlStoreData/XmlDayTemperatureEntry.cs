/*
 * Pairs a temperature preset type with a TimeSpan time.
 */
using System;
namespace Galsarel.App.LibPages.XmlStoreData
{
	public class XmlDayTemperatureEntry
	{
		public TemperaturePresetType TemperaturePresetType
		{
			get;
			set;
		}

		public TimeSpan Time
		{
			get;
			set;
		}
	}
}
