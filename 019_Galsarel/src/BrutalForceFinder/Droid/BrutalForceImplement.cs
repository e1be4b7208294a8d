/*
 * Declares an empty internal class with only a parameterless constructor, so it holds no state and
 * does no work yet.
 */
using Android;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.Thermostat.Droid.Helpers;
using Java.IO;
using Java.Lang;
using Java.Lang.Reflect;
using Java.Net;
using Xamarin.Essentials;

namespace BrutalForceFinder.Droid
{
    class BrutalForceImplement
    {
        public BrutalForceImplement()
        {
        }
    }
}
