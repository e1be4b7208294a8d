/*
 * Holds the login settings (user, password, last valid credentials, remember-login choice and
 * analytics value) in one lazily created instance that is saved to UserFiles/login.xml as XML.
 * cAppData's LoadAppDataLogin fills this instance by deserializing a separate copy and passing it
 * to CopyData. SaveAppData and RestoreAppDataLogin share one static busy flag. Both set the
 * singleton's IsCoherent to true before writing. Setting User raises UserNameChanged, which is
 * kept out of the XML.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Galsarel.App.Common.Thermostat;
using static Galsarel.App.Common.Thermostat.Constants;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Plugin.Geolocator;
using Galsarel.App.Common.CustomApp;

namespace Galsarel.App.Common
{
    /// <summary>
    /// Class that hosts the XML login settings - singleton pattern
    /// </summary>
    public class cAppDataLogin
    {
        #region Public Variables

        /// <summary>
        /// Busy flag for save and restore
        /// </summary>
        private static int isBusy;

        /// <summary>
        /// Istance that host the class value
        /// </summary>
        private static cAppDataLogin _instance;

        #endregion

        #region Public Properties

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Last valid user
        /// </summary>
        public string LastValidUser { get; set; }

        public string LastValidPassword { get; set; }


        #endregion

        #region Phase 3 variables
        public int RememberLogin { get; set; }

        #endregion

        #region Phase 9 - variables

        /// <summary>
        /// Set to true by CleanData and by every save or restore call on the singleton, before the
        /// XML is written.
        /// </summary>
        public bool IsCoherent { get; set; }

        /// <summary>
        /// Plain accessor over the public _analytics field, which starts at 1 and is set back to 1
        /// by CleanData.
        /// </summary>
        public int Analytics
        {
            get { return _analytics; }
            set { _analytics = value; }
        }
        #endregion

        #region Enriched areas variables

        /// <summary>
        /// Copies every stored field from another instance into this one, so references to the
        /// singleton stay valid; User goes through its setter and raises UserNameChanged.
        /// </summary>
        public void CopyData(cAppDataLogin anotherInstance)
        {
            this.Password = anotherInstance.Password;
            this.LastValidUser = anotherInstance.LastValidUser;
            this.LastValidPassword = anotherInstance.LastValidPassword;
            this.RememberLogin = anotherInstance.RememberLogin;
            this.User = anotherInstance.User;
            this.IsCoherent = anotherInstance.IsCoherent;
            this.Analytics = anotherInstance.Analytics;
        }

        /// <summary>
        /// Created on first read; the public constructor also allows separate instances, such as
        /// the one LoadAppDataLogin deserializes before copying it in.
        /// </summary>
        public static cAppDataLogin Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new cAppDataLogin();
                }
                return _instance;
            }
        }
      

        /// <summary>
        /// Current user
        /// </summary>
        public string User
        {
            get { return _user; }
            set
            {
                _user = value;
                if (UserNameChanged != null)
                {
                    this.UserNameChanged(this, null);
                }
            }
        }

        /// <summary>
        /// User name changed event
        /// </summary>
        [XmlIgnore]
        public EventHandler UserNameChanged { get; set; }

        #endregion

        #region Private Variables

        public int _analytics = 1;

        #endregion

        #region Private data

        /// <summary>
        /// Class name for cLogger
        /// </summary>
        private string _className = "cAppDataLogin";

        /// <summary>
        /// Cached user
        /// </summary>
        private string _user;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public cAppDataLogin()
        {
        }
        #endregion

        #region Utils

        /// <summary>
        /// Clean Login Data
        /// </summary>
        public void CleanData()
        {
            cLogger.TraceIt(_className + ".CleanData",
                         "Clean MAC,User,Pwd,GwID,HouseName,PlantGwInfo,PlantID,Token...",
                         cLogger.enLoggingType.InfoLogging,
                         DateTime.Now.Hour.ToString("00") + ":" +
                         DateTime.Now.Minute.ToString("00") + ":" +
                         DateTime.Now.Second.ToString("00") + "." +
                         DateTime.Now.Millisecond.ToString("000"));

            // Resets the credentials and sets IsCoherent back to true and Analytics back to 1. It
            // then reports app_clear_dataLogin through the platform ICustomApp service.
            this.LastValidPassword = string.Empty;
            this.LastValidUser = string.Empty;
            this.User = string.Empty;
            this.Password = string.Empty;
            this.IsCoherent = true;
            this.RememberLogin = 0;
            this.Analytics = 1;
            DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.app_clear_dataLogin, "", "");
        }

        #endregion

        #region Serialization and deserialization

        /// <summary>
        /// Save AppDataLogin
        /// </summary>
        /// <param name="appData">AppDataLogin</param>
        /// <returns>true if succeeded, false otherwise</returns>
        public static bool SaveAppData(cAppDataLogin appData)
        {
            // Claims the busy flag shared with RestoreAppDataLogin; a call made while the other
            // holds it gets false without writing.
            if (Interlocked.CompareExchange(ref isBusy, 1, 0) == 1)
            {
                return false;
            }
            // Marks the singleton, which is not necessarily appData; when appData is the
            // singleton, the saved XML carries true.
            Instance.IsCoherent = true;

            var xmlSerializer = new XmlSerializer(typeof(cAppDataLogin));

            StringWriter writer = new StringWriter();
            
            var loginPath = Path.Combine("UserFiles", @"login.xml");
            if (!string.IsNullOrEmpty(loginPath))
            {
                try
                {
                        // Serialization runs before the platform write, so a failure leaves
                        // login.xml as it was, and the catch releases the busy flag.
                        xmlSerializer.Serialize(writer, appData);
                        DependencyService.Get<ISaveAndLoad>().SaveSettings(loginPath, writer.ToString());
                        cLogger.TraceIt("Settings.SaveAppDataLogin", "Saving appDataLogin to " + loginPath, cLogger.enLoggingType.InfoLogging, Utils.GetCurrentTime());
                }
                catch (Exception ex)
                {
                    cLogger.TraceIt("Settings.SaveAppDataLogin", "Exception while saving settings!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);
                    isBusy = 0;
                    return false;
                }
            }
            isBusy = 0;

            return true;
        }

        /// <summary>
        /// Restore AppDataLogin
        /// </summary>
        /// <param name="appDataLogin">AppDataLogin</param>
        /// <returns>true if succeeded, false otherwise</returns>
        public static bool RestoreAppDataLogin(cAppDataLogin appDataLogin)
        {
            if (Interlocked.CompareExchange(ref isBusy, 1, 0) == 1)
            {
                return false;
            }
            Instance.IsCoherent = true;

            var xmlSerializer = new XmlSerializer(typeof(cAppDataLogin));

            StringWriter writer = new StringWriter();

            try
            {
                // Serializes before the delete, so an exception leaves the existing login file in
                // place. Then the file at the platform login path is removed and the given
                // instance is written to UserFiles/login.xml.
                xmlSerializer.Serialize(writer, appDataLogin);

                string lastFilePath = DependencyService.Get<ISaveAndLoad>().GetLoginPath();
                DependencyService.Get<ISaveAndLoad>().DeleteSettings(lastFilePath);

                DependencyService.Get<ISaveAndLoad>().SaveSettings(Path.Combine("UserFiles", @"login.xml"), writer.ToString());
                cLogger.TraceIt("Settings.SaveAppDataLogin", "Saving appDataLogin to " + lastFilePath, cLogger.enLoggingType.InfoLogging, Utils.GetCurrentTime());
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("RestoreAppDataLogin", "Exception while saving settings!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);   
                isBusy = 0;
                return false;
            }

            isBusy = 0;

            return true;
        }
        #endregion
    }
}
