/*
 * Contract for storing, removing and looking up Android Typeface objects by string key.
 */
using Android.Graphics;

namespace Galsarel.App.Thermostat.Droid.Extensions
{
    public interface ITypefaceCache
    {
        void StoreTypeface (string key, Typeface typeface);
        void RemoveTypeface (string key);
        Typeface RetrieveTypeface (string key);
    }
}
