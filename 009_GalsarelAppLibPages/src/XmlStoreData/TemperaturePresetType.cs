/*
 * The four temperature presets: protection, day, night and away.
 */
namespace Galsarel.App.LibPages.XmlStoreData
{
    public enum TemperaturePresetType
    {
        Protection,
        Day,
        Night,
        Away
    }
}
