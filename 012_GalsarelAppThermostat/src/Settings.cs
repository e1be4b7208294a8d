/*
 * Keeps general app settings in two places: the logging level and marker in the cross-platform
 * settings store, and the cAppData singleton read as XML text from the settings path an
 * ISaveAndLoad platform service supplies. LoadAppData copies the deserialized data into
 * cAppData.Instance, or fills defaults when the path is empty. If anything fails, it deletes the
 * stored file and fills the defaults. All methods act on the single shared Instance, so every
 * caller sees each change.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using System.Collections.Generic;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Xamarin.Forms;

namespace Galsarel.App.Thermostat
{
    public static class Settings
    {
        readonly static int LoggingLevelDefault = 0;
        /// <summary>
        /// A new GUID is made once per process run. Until Marker is stored, each launch reads a
        /// different value, while reads within one run agree.
        /// </summary>
        readonly static string MarkerDefault = Guid.NewGuid().ToString();

        /// <summary>
        /// These keys are the same strings Login uses in the same CrossSettings.Current store, so
        /// the two classes share these values.
        /// </summary>
        const string LoggingLevelKey = "LoggingLevel";
        const string MarkerKey = "Marker";

        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static int LoggingLevel
        {
            get
            {
                return AppSettings.GetValueOrDefault(LoggingLevelKey, LoggingLevelDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LoggingLevelKey, value);
            }
        }

        public static string Marker
        {
            get
            {
                return AppSettings.GetValueOrDefault(MarkerKey, MarkerDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(MarkerKey, value);
            }
        }
        
        public static bool SaveAppData(cAppData appData)
        {
            return cAppData.SaveAppData(cAppData.Instance);
        }

        public static cAppData LoadAppData()
        {
            // This stays true unless every step in the try block succeeds, and so it decides
            // whether the reset below runs.
            bool lbException = true;

            try
            {
                XmlSerializer cs = new XmlSerializer(typeof(cAppData));
                string lFolderPath = DependencyService.Get<ISaveAndLoad>().GetSettingsPath();
                if (!string.IsNullOrEmpty(lFolderPath))
                {
                    // The path is logged before reading, so a failure logged just after can be
                    // tied to the file it came from.
                    cLogger.TraceIt("Settings.LoadAppdata", "Loading settings from " + lFolderPath, cLogger.enLoggingType.Status, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), null);
                    TextReader textReader = new StringReader(DependencyService.Get<ISaveAndLoad>().LoadSettings(lFolderPath));
                    // Copying into the existing Instance keeps references already held elsewhere
                    // valid, and they see the loaded values.
                    cAppData.Instance.CopyData((cAppData)cs.Deserialize(textReader));
                }
                else
                {
                    // A missing path is a normal case: defaults are filled and no reset follows.
                    GetDefaultAppData();
                }
                lbException = false;
            }
            catch (Exception loE)
            {
                cLogger.TraceIt("Settings.LoadAppData", "Exception while loading settings, clean!", cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), loE);
            }

            // The stored file is deleted before the defaults are set so that the next launch does
            // not fail on the same data again. An exception here is only logged, and Instance is
            // returned as it stands.
            if (lbException)
            {
                try
                {
                    string lFolderPath = DependencyService.Get<ISaveAndLoad>().GetSettingsPath();
                    DependencyService.Get<ISaveAndLoad>().DeleteSettings(lFolderPath);
                    GetDefaultAppData();
                }
                catch (Exception loE)
                {
                    cLogger.TraceIt("Settings.LoadAppData", "Exception while reset settings!", cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), loE);
                }
            }
            return cAppData.Instance;
        }

        /// <summary>
        /// Returns true only when the path is non-empty and DeleteSettings succeeds. An empty path
        /// or a thrown exception returns false.
        /// </summary>
        public static bool DeleteAppData(cAppData appData)
        {
            var cs = new XmlSerializer(typeof(cAppData));
            string lFolderPath = DependencyService.Get<ISaveAndLoad>().GetSettingsPath();
            bool lbResult = false;
            if (!string.IsNullOrEmpty(lFolderPath))
            {
                try
                {
                    lbResult = DependencyService.Get<ISaveAndLoad>().DeleteSettings(lFolderPath);
                }
                catch (Exception loE)
                {
                    cLogger.TraceIt("Settings.DeleteAppData", "Exception while deleting settings!", cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), loE);
                    return false;
                }
            }
            else
            {
                return false;
            }
            return lbResult;
        }

        /// <summary>
        /// Overwrites only these fields on the shared Instance, in place: the token, user, password
        /// and last valid user become blank, and the project key and device name get fixed values.
        /// Other fields keep whatever they held before.
        /// </summary>
        private static cAppData GetDefaultAppData()
        {
            cAppData result = cAppData.Instance;
            result.Token = "";
            result.ProjectKey = "CRO";
            result.Dev_Name = "Thermostat";
            result.User = "";
            result.Password = "";
            result.LastValidUser = "";
            
            return result;
        }
    }
}
