using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Galsarel.App.Common.Thermostat;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Galsarel.Tests
{
    // Base of the tests that run Forms code: each test gets the headless platform afresh, a new app folder,
    // no current Application, no MessagingCenter subscribers and no DependencyService registrations but
    // the app's own.
    public abstract class FormsTest : IDisposable
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;
        readonly string appDir = Directory.CreateTempSubdirectory("galsarel-app-").FullName;

        protected FormsTest()
        {
            Environment.SetEnvironmentVariable("GALSAREL_APP_DIR", appDir);
            // The app's private folder, as the host sets it (Environment.SpecialFolder.Personal).
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", appDir);
            // The phone's internet probe asks this machine (tests with the cloud stand-in point it there).
            Environment.SetEnvironmentVariable("GALSAREL_PROBE_URL", "http://127.0.0.1:9/");
            Application.ClearCurrent();
            // A new process: the app's static flags and static events start afresh, and no popup of an earlier run is on screen.
            (Constants._IsStatusPageRequestProcessing, Constants.RetrievingPlants, Constants.RetrievedPlants, Constants.PlantChanged, Constants.DashBarInconsistent) = (false, false, false, false, false);
            foreach (var e in typeof(cPushData).GetEvents())
                typeof(cPushData).GetField(e.Name, Hidden).SetValue(null, null);
            ((IList)SfPopupLayout.OpenPopups).Clear();
            ((IList)PopupNavigation.Instance.PopupStack).Clear();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", Hidden).Invoke(null, null);
            ((IList)typeof(DependencyService).GetField("DependencyTypes", Hidden).GetValue(null)).Clear();
            ((IDictionary)typeof(DependencyService).GetField("DependencyImplementations", Hidden).GetValue(null)).Clear();
            typeof(DependencyService).GetField("s_initialized", Hidden).SetValue(null, false);
            // The Android head (019) is loaded: DependencyService finds its implementations as in the app.
            Assembly.Load("Galsarel.Droid");
            Forms.Init(null, null);
        }

        // The app may still be writing its settings from a background task.
        public void Dispose()
        {
            for (int i = 0; i < 20 && Directory.Exists(appDir); i++)
            {
                try { Directory.Delete(appDir, true); } catch (IOException) { System.Threading.Thread.Sleep(100); }
            }
        }
    }
}
