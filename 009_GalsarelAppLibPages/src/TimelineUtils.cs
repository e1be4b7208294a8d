using Galsarel.App.LibPages.Commons.Controls;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Whether the thermostat's (Forever) or the whole house's (AllHouseForever) current mode holds
    /// until further notice, and how a program's slots look in a timeline's view or edit mode.
    /// </summary>
    public static class TimelineUtils
    {
        public static bool Forever { get; set; }
        public static bool AllHouseForever { get; set; }

        /// <summary>
        /// Puts a slot back to the program's look for the mode: enabled, in its preset's colour.
        /// </summary>
        public static void SetProgramItem(TimelineItemsDataProvider provider, TimelineViewMode mode, TimelineItem item)
        {
            item.IsEnabled = true;
            item.TimelineViewMode = mode;
            item.Background = provider.TemperatureProvider.GetTemperatureColor(item.TemperaturePreset, provider.IsHeating);
        }

        public static void SetProgramItems(TimelineItemsDataProvider provider, TimelineViewMode mode)
        {
            foreach (TimelineItem item in provider.Items)
            {
                SetProgramItem(provider, mode, item);
            }
        }
    }
}
