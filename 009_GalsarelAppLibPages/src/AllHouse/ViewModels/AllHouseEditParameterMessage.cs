using System;

namespace Galsarel.App.LibPages.AllHouse.ViewModels
{
    /// <summary>
    /// What a whole-house page edits: the end of the command on, and the program in use.
    /// </summary>
    public class AllHouseEditParameterMessage
    {
        public AllHouseEditParameterMessage(DateTime date, TimelineItemsDataProvider dataProvider)
        {
            Date = date;
            DataProvider = dataProvider;
        }

        public DateTime Date { get; }

        public TimelineItemsDataProvider DataProvider { get; }
    }
}
