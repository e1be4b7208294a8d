/*
 * Snapshots the Java runtime's maximum, free and total heap sizes into a new MemoryInfo on each
 * call. The figures describe this process's Java heap, not device RAM.
 */
using Android.Content;
using Android.OS;
using Android.App;

using Java.Lang;
using Galsarel.App.LibPages;

namespace Galsarel.App.Thermostat.Droid
{
    public class MemoryHelper
    {
        public static MemoryInfo GetMemoryInfo(Context context)
        {
            MemoryInfo mi = new MemoryInfo();

            mi.MaxMemory = Java.Lang.Runtime.GetRuntime().MaxMemory();
            mi.FreeMemory = Java.Lang.Runtime.GetRuntime().FreeMemory();
            mi.TotalMemory = Java.Lang.Runtime.GetRuntime().TotalMemory();

            return mi;
        }
    }
}
