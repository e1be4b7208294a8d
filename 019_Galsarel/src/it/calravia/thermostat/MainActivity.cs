/*
 * Hosts the thermostat's Xamarin.Forms app on Android and connects it to platform services.
 * OnCreate sets global constants, restores the last saved thermostat status from shared
 * preferences into _startStatus, builds the shared App with that status, and then subscribes to
 * the App's events so it can persist data, ping a host and show local notifications. Static state
 * shared with the rest of the program lives in NotManagedFields, cAppData and Connection, and it
 * is written back to preferences by SaveConf and SavePortal. The location check builds a static
 * Google API client and settings request, then blocks until OnActivityResult signals the user's
 * answer. The static job helpers schedule and cancel periodic location services.
 */
#region " Using "
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Crashlytics;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.Thermostat.Droid;
using Firebase;
using Firebase.Iid;
using RESTsrv.Client;
using Rg.Plugins.Popup.Services;
using static Galsarel.App.Common.Thermostat.Constants;
using static Galsarel.App.Thermostat.App;
using FirebaseInstanceId = Firebase.Iid.FirebaseInstanceId;
#endregion " Using "

namespace it.calravia.thermostat
{
    /// <summary>
    /// ConfigurationChanges tells Android that the activity handles screen size and orientation
    /// changes itself, so rotation does not recreate it and rerun OnCreate; the screen is also
    /// locked to portrait.
    /// </summary>
    [Activity(Label = "Thermostat", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsApplicationActivity, 
        GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener, Android.Gms.Location.ILocationListener
    {
        #region " Var "

        /// <summary>
        /// This status object is filled by LoadStatus from shared preferences before being passed
        /// to the App constructor, so the first page starts from the last saved state.
        /// </summary>
        private readonly cThermostatStatus _startStatus = new cThermostatStatus();
        /// <summary>
        /// The same channel id is used to create the notification channel and to tag each local
        /// notification on API 26 and later; the two must match or notifications are not shown
        /// there.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;
        readonly string[] Permissions = {
            Android.Manifest.Permission.ReadPhoneState,
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.AccessCoarseLocation
        };
        /// <summary>
        /// This is the Forms application instance built in OnCreate; its SaveData, SavePortal,
        /// RequestPing and LocalMessage events are routed to methods of this activity.
        /// </summary>
        private Galsarel.App.Thermostat.App _belsavo;

        /// <summary>
        /// This is the location update interval in milliseconds (10 s). The fastest interval below
        /// is half of it, 5000 ms, so updates from other requesters are accepted at most every 5 s.
        /// </summary>
        public const long UPDATE_INTERVAL_IN_MILLISECONDS = 10000;
        public const long FASTEST_UPDATE_INTERVAL_IN_MILLISECONDS = UPDATE_INTERVAL_IN_MILLISECONDS / 2;
        /// <summary>
        /// The request code passed to StartResolutionForResult; OnActivityResult uses it to tell
        /// the location-settings dialog result apart from other results.
        /// </summary>
        protected const int REQUEST_CHECK_SETTINGS = 1;
        static JobScheduler _jobScheduler;
        /// <summary>
        /// These static fields are built in sequence by CheckLocationEnabled and read by
        /// CheckLocationSettings through the class name, so they must be set before the check runs.
        /// </summary>
        protected static GoogleApiClient mGoogleApiClient;
        protected static LocationRequest mLocationRequest;
        protected static LocationSettingsRequest mLocationSettingsRequest;
        /// <summary>
        /// This event is created unsignalled in HandleResult and blocks that thread until
        /// OnActivityResult sets it for any result of the settings dialog.
        /// </summary>
        protected static System.Threading.ManualResetEvent waitForUser;
        /// <summary>
        /// This flag is set to true only when the settings dialog returns Result.Ok; HandleResult
        /// resets it before showing the dialog and returns it afterwards.
        /// </summary>
        private static bool hasUserAcceptedLocationEnable = false;

        /// <summary>
        /// The wake lock is created once in OnCreate and acquired or released by the battery
        /// drainer messages; OnDestroy releases it if it is still held.
        /// </summary>
        PowerManager _powerManager;
        PowerManager.WakeLock _wakeLock;

        #endregion " Var "

        #region " Method "

        protected override void OnCreate(Bundle bundle)
        {
            Constants.ProjectNumber = "YOUR_PROJECT_NUMBER";
            // The project number changes only when the running package name contains the given
            // text; otherwise the default assigned just above stays.
            if (Android.App.Application.Context.PackageName.Contains("calberix"))
            {
                Constants.ProjectNumber = "YOUR_ALTERNATE_PROJECT_NUMBER";
            }
            // If reading the Bluetooth name from secure settings throws, the device name already
            // held in NotManagedFields is used as the description instead.
            try
            {
                NotManagedFields.DeviceDescri = Android.Provider.Settings.Secure.GetString(this.ContentResolver, "bluetooth_name");
            }
            catch (Exception)
            {
                NotManagedFields.DeviceDescri = NotManagedFields.DeviceName;
            }
            // With the compile mode set to integration, LoadStatus skips its developer branch and
            // always selects the Production portal.
            Constants.enCompileModeType = Constants.enCompileMode.integration;
            // The maps, dialogs and Essentials initialisation surround base.OnCreate, and
            // Forms.Init runs before LoadApplication, which needs Forms to be initialised.
            Xamarin.FormsMaps.Init(this, bundle);
            InitAritchie();
            base.OnCreate(bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);
            Rg.Plugins.Popup.Popup.Init(this);
            Fabric.Fabric.With(this, new Fabric.Kit[] { new Crashlytics.Crashlytics() });
            // The handler is added to the process-wide ServicePointManager, so every later HTTPS
            // connection made through it is validated by RemoteCertificateValidationCallback.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidationCallback;
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Forms.Forms.SetTitleBarVisibility(this, Xamarin.Forms.AndroidTitleBarVisibility.Default);
            Syncfusion.XForms.Android.PopupLayout.SfPopupLayoutRenderer.Init();
            
            DisplayMetrics metrics = new DisplayMetrics();
            Constants.LocalTimeZone = TimeZoneInfo.Local.Id;
            Constants.GoogleApiKey = "YOUR_GOOGLE_API_KEY";
            // The display density is copied into the shared DensityHelper so Forms code can
            // convert sizes without access to Android metrics.
            WindowManager.DefaultDisplay.GetMetrics(metrics);
            global::Galsarel.App.Common.DensityHelper.Density = metrics.Density;

            // LoadStatus must run before the App is built because it fills _startStatus.
            // SetDeviceIdDescri comes after it because it fills only device fields that are still
            // empty after loading.
            LoadStatus();
            SetDeviceIdDescri();
            _belsavo = new Galsarel.App.Thermostat.App(_startStatus);
            LoadApplication(_belsavo);

            CheckPermissions();

            // The handlers are attached after LoadApplication, so events raised while the App is
            // being constructed are not received here.
            _belsavo.SaveData += SaveConf;
            _belsavo.SavePortal += SavePortal;
            _belsavo.RequestPing += Belsavo_RequestPing;
            _belsavo.LocalMessage += AskLocalMessage;

            // A menu item sends a Boolean through MessagingCenter; true shows the Android title
            // bar and false hides it through ShowMenu.
            Xamarin.Forms.MessagingCenter.Subscribe<Galsarel.App.Thermostat.cMenuItem, Boolean>(this, CommunicationMessage.MenuBarVisible.ToString(), (source, show) =>
            {
                ShowMenu(show);
            });

            HideCIcon();

            // The current activity is handed to the identity helper as its UI parent;
            // OnActivityResult forwards unhandled results to the authentication continuation
            // helper.
            MicrosoftIdentityHelper.UiParent = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;


            //Broadcast for net change :
            RegisterReceiver(receiver: new ConnectivityReceiver(), new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));

            CreateNotificationChannel();
            // The current Firebase token is stored at start-up so the shared data holds a push
            // token before the App uses it.
            cAppData.Instance.CurrentPushToken = FirebaseInstanceId.Instance.Token;
            // Convert.ToBoolean parses the stored analytics value; a string that is not a boolean
            // would throw here and stop the rest of OnCreate.
            cGlobalConst.isAnalyticsEnabled = Convert.ToBoolean(cAppDataLogin.Instance.Analytics);
            _powerManager = GetSystemService(Context.PowerService) as PowerManager;
            // The wake lock is created with the null-conditional operator, so it stays null if the
            // power service is not available, and both message handlers check for null.
            _wakeLock = _powerManager?.NewWakeLock(WakeLockFlags.Full, "BatteryDrainer");

            // Suscribe to Carousel Toggle Battery DRainer
            Xamarin.Forms.MessagingCenter.Subscribe<string>(this, CommunicationMessage.BatteryDrainerOn.ToString(), result =>
            {
                // Android wake locks count references by default, so acquiring only when not held
                // keeps at most one acquisition, and a single Release fully frees it.
                if (_wakeLock != null && !_wakeLock.IsHeld)
                {
                    _wakeLock.Acquire();
                }
            });

            // Suscribe to Carousel Toggle Battery DRainer
            Xamarin.Forms.MessagingCenter.Subscribe<string>(this, CommunicationMessage.BatteryDrainerOff.ToString(), result =>
            {
                // Releasing only when held avoids the exception Android raises when a wake lock
                // that is not held is released.
                if (_wakeLock != null && _wakeLock.IsHeld)
                {
                    _wakeLock.Release();
                }
            });
        }
        
        /// <summary>
        /// OnDestroy marks the app as no longer running and, when background mode was forced, asks
        /// the platform service to kill the process before the base call.
        /// </summary>
        protected override void OnDestroy()
        {
            NotManagedFields.isAppRunning = false;
            if (cAppData.Instance.IsForcedBackground)
            {
                Xamarin.Forms.DependencyService.Get<ICustomApp>().KillApp();
            }

            if (_wakeLock != null && _wakeLock.IsHeld)
            {
                _wakeLock?.Release();
            }

            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Only the location-settings request code is handled here. Every outcome signals
            // waitForUser so the thread blocked in HandleResult resumes, and only Result.Ok sets
            // the accepted flag.
            if (requestCode == REQUEST_CHECK_SETTINGS)
            {
                switch (resultCode)
                {
                    case Result.Ok:
                        {
                            //we are cool
                            hasUserAcceptedLocationEnable = true;
                            waitForUser.Set();
                            break;
                        }
                    case Result.Canceled:
                        {
                            //At least the user was asked
                            waitForUser.Set();
                            break;
                        }
                    default:
                        {
                            // handle other stuff
                            waitForUser.Set();
                            break;
                        }
                }
            }
            else
            {
                // Any other request code goes to the base implementation and then to the identity
                // library, which needs the result to complete an interactive sign-in.
                base.OnActivityResult(requestCode, resultCode, data);
                Microsoft.Identity.Client.AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// On Android 6 and later this asks once to exempt the app from battery optimisation, on a
        /// background task. The AlreadyAsked flag is set only after the settings screen has been
        /// started, so a user who refuses is not asked again.
        /// </summary>
        private void CheckPermissions()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                Task.Factory.StartNew(new Action(() =>
                {
                    try
                    {
                        // LollipopMr1 is API 22, so this test passes on the same API 23 and later
                        // devices as the outer check.
                        if (Build.VERSION.SdkInt > BuildVersionCodes.LollipopMr1)
                        {
                            if (!cAppData.Instance.IgnoreBatteryOptimizationsAlreadyAsked)
                            {
                                PowerManager pm = GetSystemService(Context.PowerService) as PowerManager;
                                if (pm != null && !pm.IsIgnoringBatteryOptimizations(Android.App.Application.Context.PackageName))
                                {
                                    Intent intent = new Intent(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
                                    // The intent data must be a package: URI for the app's own
                                    // package so the system dialog targets this app.
                                    intent.SetData(global::Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                                    Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.StartActivity(intent);

                                    cAppData.Instance.IgnoreBatteryOptimizationsAlreadyAsked = true;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }     
        }

        /// <summary>
        /// Only request code 0 is handled. A denial in the first result marks the phone-state
        /// permission as missing and saves the flag; otherwise the flag is cleared, the device
        /// fields are refreshed now that they can be read, and the data is saved.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == 0)
            {
                if (grantResults != null && grantResults[0] == Android.Content.PM.Permission.Denied)
                {
                    cAppData.Instance.ReadPhoneStateIsMissing = true;
                    cAppData.SaveAppData(cAppData.Instance);
                }
                else
                {
                    cAppData.Instance.ReadPhoneStateIsMissing = false;
                    SetDeviceIdDescri();
                    Galsarel.App.Thermostat.Settings.SaveAppData(cAppData.Instance);
                }
            }
        }

        /// <summary>
        /// AskLocalMessage builds a local notification from a loosely typed dictionary, using
        /// defaults for any missing key. The error code doubles as the notification id, so a second
        /// message with the same code replaces the first. A missing or non-numeric code gives 0
        /// through TryParse.
        /// </summary>
        public static void AskLocalMessage(Dictionary<string, object> messagePar)
        {
            try
            {
                // A value that is present but is not a string makes the casts below throw; the
                // outer catch logs this and no notification is shown.
                string title = "Warning";
                if (messagePar.ContainsKey(Galsarel.App.Common.Thermostat.Constants.LocalTitle))
                {
                    title = (string)messagePar[Galsarel.App.Common.Thermostat.Constants.LocalTitle];
                }
                string strMessage = "empty message";
                if (messagePar.ContainsKey("StringMessage"))
                {
                    strMessage = (string)messagePar["StringMessage"];
                }
                bool strMessageIsMultiline = false;
                if (messagePar.ContainsKey(Galsarel.App.Common.Thermostat.Constants.LocalMsgIsMultiline))
                {
                    // Only the exact string "1" selects the multi-line style; any other value,
                    // such as "true", yields a single-line notification.
                    strMessageIsMultiline = (string)messagePar[Galsarel.App.Common.Thermostat.Constants.LocalMsgIsMultiline] == "1";
                }
                int messageCode = 0;
                if (messagePar.ContainsKey("error_code"))
                {
                    int.TryParse((string)messagePar["error_code"], out messageCode);
                }

                Notification.Builder builder = new Notification.Builder(Android.App.Application.Context);
                // BigTextStyle lets a long message expand in the shade, while SetContentText shows
                // a single truncated line. Both use AutoCancel, so tapping the notification
                // dismisses it.
                if (strMessageIsMultiline)
                {
                    builder = new Notification.Builder(Android.App.Application.Context)
                        .SetContentTitle(title)
                        .SetStyle(new Notification.BigTextStyle()
                        .BigText(strMessage))
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.logo_calravia);
                }
                else
                {
                    builder = new Notification.Builder(Android.App.Application.Context)
                        .SetContentTitle(title)
                        .SetContentText(strMessage)
                        .SetAutoCancel(true)
                        .SetSmallIcon(Resource.Drawable.logo_calravia);
                }

                // On API 26 and later a notification without a channel is not shown, so the
                // channel created in CreateNotificationChannel is attached here.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    builder.SetChannelId(CHANNEL_ID);
                }
                Notification notification = builder.Build();
                if (Android.App.Application.Context.GetSystemService("notification") is NotificationManager notificationManager)
                {
                    notificationManager.Notify(messageCode, notification);
                }
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("MainActivity.AskLocalMessage", "Error while throw localmsg:", cLogger.enLoggingType.Exception, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }
        }

        /// <summary>
        /// The icon is made transparent only when the application context is a MainActivity
        /// instance; otherwise the method does nothing.
        /// </summary>
        public void HideCIcon()
        {
            if (Android.App.Application.Context is MainActivity mainActivity)
            {
                mainActivity.ActionBar.SetIcon(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent));
            }
        }

        private void ShowMenu(Boolean show)
        {
            if (show)
            {
                Xamarin.Forms.Forms.SetTitleBarVisibility(this, Xamarin.Forms.AndroidTitleBarVisibility.Default);
            }
            else
            {
                Xamarin.Forms.Forms.SetTitleBarVisibility(this, Xamarin.Forms.AndroidTitleBarVisibility.Never);
            }
        }

        private void InitAritchie()
        {
            Acr.UserDialogs.UserDialogs.Init(this);
        }

        private void Belsavo_RequestPing(string key, string ipAddress)
        {
            PingImplement ping = new PingImplement();
            ping.PingHost(ipAddress);
        }

        /// <summary>
        /// RemoteCertificateValidationCallback is used for every HTTPS connection made through
        /// ServicePointManager. Outside Production, a certificate is accepted only with no policy
        /// errors.
        /// </summary>
        public bool RemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (NotManagedFields.portal != Constants.enPortal.Production)
            {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            }
            // In Production, an error-free certificate is accepted, and a name mismatch is
            // accepted only when the certificate subject equals the fixed subject string exactly.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch && certificate.Subject == "CN=www.portal.example, OU=DSI, O=Sample Company, L=Sample City, S=Sample City, C=IT")
            {
                return true;
            }
            else if (((int)sslPolicyErrors & (int)System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0 && NotManagedFields.portal != Constants.enPortal.Production)
            {
                if (chain?.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus x509ChainStatus in chain.ChainStatus)
                    {
                        if ((certificate.Subject != certificate.Issuer) || (x509ChainStatus.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            if (x509ChainStatus.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            // Any other Production case reaches this line and returns false, which rejects the
            // connection.
            return (NotManagedFields.portal != Constants.enPortal.Production);
        }

        /// <summary>
        /// Back is passed to the base activity only when no popup is open; while a popup is on the
        /// stack the key press is consumed here and nothing happens.
        /// </summary>
        public override void OnBackPressed()
        {
            if (PopupNavigation.Instance.PopupStack.Count <= 0)
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// SaveConf writes the whole status plus the shared static fields to default shared
        /// preferences. Apply commits in memory at once and writes to disk in the background, so
        /// the method does not block. Null or empty strings are skipped, so the previously stored
        /// value for those keys remains.
        /// </summary>
        private void SaveConf(string key, cThermostatStatus value)
        {
            try
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                ISharedPreferencesEditor editor = prefs.Edit();

                // Decimal values are stored as floats, so precision is reduced; LoadStatus
                // converts them back to decimal.
                editor.PutFloat(Ambient_temperature_value, (float)value.Ambient_temperature_value);
                editor.PutString(Mode, value.Mode.ToString());
                editor.PutString(LoadStateCooling, value.LoadState_Cooling.ToString());
                editor.PutString(LoadStateHeating, value.LoadState_Heating.ToString());
                editor.PutString(Function, value.Function.ToString());
                if (!string.IsNullOrEmpty(value.HouseName))
                {
                    editor.PutString(HouseName, value.HouseName);
                }
                editor.PutFloat(Relative_humidity_value, (float)value.Relative_humidity_value);
                editor.PutInt(Program_number, value.Program_number);
                editor.PutFloat(TempExt, (float)value.TempExt);
                editor.PutFloat(TempSetpoint, (float)value.TempSetpoint);
                if (!string.IsNullOrEmpty(value.ThermostatName))
                {
                    editor.PutString(ThermostatName, value.ThermostatName);
                }
                editor.PutString(TsConf, value.TS_Conf);
                editor.PutString(IsDeviceDateAndTimeValid, value.Is_device_date_and_time_valid.ToString());
                editor.PutString(IsAmbientTemperatureValid, value.Is_ambient_temperature_valid.ToString());
                editor.PutString(IsRelativeHumidityValid, value.Is_relative_humidity_valid.ToString());
                editor.PutString(UseDateAndTimeValidity, value.Use_date_and_time_validity.ToString());
                if (!string.IsNullOrEmpty(value.TS_Status))
                {
                    editor.PutString(TsStatus, value.TS_Status);
                }
                if (!string.IsNullOrEmpty(value.TSTimedOff))
                {
                    editor.PutString(TsTimedOff, value.TSTimedOff);
                }
                if (!string.IsNullOrEmpty(value.TSTimedOn))
                {
                    editor.PutString(TsTimedOn, value.TSTimedOn);
                }
                editor.PutString(Uom, value.UOM.ToString());
                editor.PutString(Weather, value.Weather.ToString());
                editor.PutString(Portal, NotManagedFields.portal.ToString());
                // When the same key is written twice in one editor, the later put wins. Weather is
                // therefore stored from NotManagedFields.weather, and TempExt below from
                // NotManagedFields.externalTemp.
                editor.PutString(Weather, NotManagedFields.weather.ToString());
                editor.PutString(IpAddress, Connection._ipAddress);

                editor.PutFloat(TempExt, (float)NotManagedFields.externalTemp);
                editor.PutBoolean(WeatherIsValid, NotManagedFields.weatherIsValid);
                // Dates are stored with DateTime.ToString and parsed back in LoadStatus with
                // DateTime.TryParse, so both use the current culture's format.
                editor.PutString(WeatherTstamp, NotManagedFields.weatherTstamp.ToString());
                editor.PutString(WeatherDescri, NotManagedFields.weatherDescri);
                editor.PutString(WeatherIcon, NotManagedFields.weatherIcon);
                editor.PutFloat(Latitude, NotManagedFields.latitude);
                editor.PutFloat(Longitude, NotManagedFields.longitude);
                editor.PutString(DeviceID, NotManagedFields.DeviceID);
                editor.PutString(DeviceName, NotManagedFields.DeviceName);
                editor.PutString(DeviceDescri, NotManagedFields.DeviceDescri);
                editor.PutString(DisabledUserTstamp, NotManagedFields.disabledUserTstamp.ToString());
                editor.PutString(DisabledUserMail, NotManagedFields.disabledUserMail);

                // Nothing is written if any step above throws, because Apply is never reached; the
                // exception is only logged.
                editor.Apply();
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("MainActivity.SaveConf", "Error while saving status:", cLogger.enLoggingType.Exception, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }
        }

        /// <summary>
        /// SavePortal stores only the portal key, so a portal change persists without resaving the
        /// whole status. LoadStatus reads it back only in developer compile mode.
        /// </summary>
        private void SavePortal()
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString(Portal, NotManagedFields.portal.ToString());
            editor.Apply();
        }

        /// <summary>
        /// Returns true only when Play Services reports success. If the error cannot be resolved by
        /// the user, the activity is finished before returning false.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (!GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Finish();
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Creating a channel that already exists with the same id does not duplicate it, so
        /// calling this on every OnCreate is harmless.
        /// </summary>
        private void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var channel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// LoadStatus treats "np" as "key not stored" and keeps the status object's current value
        /// in that case. Enum.Parse ignores case but throws on an unknown name; the outer catch
        /// then logs and stops, leaving the fields read so far set and the rest at their defaults.
        /// </summary>
        public void LoadStatus()
        {
            try
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);

                string stringLoadStateCooling = prefs.GetString(LoadStateCooling, "np");
                if (!stringLoadStateCooling.Equals("np", StringComparison.OrdinalIgnoreCase))
                {
                    _startStatus.LoadState_Cooling = (Constants.enLoadState)Enum.Parse(typeof(Constants.enLoadState), prefs.GetString(LoadStateCooling, "np"), true);
                }
                string stringLoadStateHeating = prefs.GetString(LoadStateHeating, "np");
                if (!stringLoadStateHeating.Equals("np", StringComparison.OrdinalIgnoreCase))
                {
                    _startStatus.LoadState_Heating = (Constants.enLoadState)Enum.Parse(typeof(Constants.enLoadState), prefs.GetString(LoadStateHeating, "np"), true);
                }
                string stringFunction = prefs.GetString(Function, "np");
                if (!stringFunction.Equals("np", StringComparison.OrdinalIgnoreCase))
                {
                    _startStatus.Function = (Constants.enFunction)Enum.Parse(typeof(Constants.enFunction), prefs.GetString(Function, "np"), true);
                }

                string stringUOM = prefs.GetString(Uom, "np");
                // Celsius is set first so a missing unit-of-measure key still leaves a defined
                // unit.
                _startStatus.UOM = Constants.enUnitOfMeasure.Celsius;
                if (!stringUOM.Equals("np", StringComparison.OrdinalIgnoreCase))
                {
                    _startStatus.UOM = (Constants.enUnitOfMeasure)Enum.Parse(typeof(Constants.enUnitOfMeasure), prefs.GetString(Uom, "np"), true);
                }
                // Example: in integration mode stringPortal stays "Production". In developer mode
                // it starts as Dev_stable and is replaced by any portal saved by SavePortal.
                // SetApiUrlsAndConstants then configures the API URLs for that portal and returns
                // the enum value used below.
                string stringPortal = Constants.enPortal.Production.ToString();
                if (enCompileModeType == Constants.enCompileMode.developer)
                {
                    stringPortal = Constants.enPortal.Dev_stable.ToString();
                    string backupPortal = prefs.GetString(Portal, "np");
                    if (!backupPortal.Equals("np", StringComparison.OrdinalIgnoreCase))
                    {
                        stringPortal = backupPortal;
                    }
                }
                Constants.enPortal portal = Constants.enPortal.Production;
                portal = Utils.SetApiUrlsAndConstants(stringPortal);

                string stringWeather = prefs.GetString(Weather, "np");
                if (!stringWeather.Equals("np", StringComparison.OrdinalIgnoreCase))
                {
                    _startStatus.Weather = (Constants.enWeather)Enum.Parse(typeof(Constants.enWeather), prefs.GetString(Weather, "np"), true);
                }
                string stringMode = prefs.GetString(Mode, "np");
                if (!stringMode.Equals("np", StringComparison.OrdinalIgnoreCase))
                {
                    _startStatus.Mode = (enMode)Enum.Parse(typeof(Constants.enMode), prefs.GetString(Mode, Constants.enMode.None.ToString()), true);
                }
                // The validity fields default to invalid when their keys are missing, so a first
                // run treats sensor and clock data as not valid.
                _startStatus.Is_device_date_and_time_valid = (Constants.enValidity)Enum.Parse(typeof(Constants.enValidity), prefs.GetString(IsDeviceDateAndTimeValid, Constants.enValidity.invalid.ToString()), true);
                _startStatus.Is_ambient_temperature_valid = (Constants.enValidity)Enum.Parse(typeof(Constants.enValidity), prefs.GetString(IsAmbientTemperatureValid, Constants.enValidity.invalid.ToString()), true);
                _startStatus.Is_relative_humidity_valid = (Constants.enValidity)Enum.Parse(typeof(Constants.enValidity), prefs.GetString(IsRelativeHumidityValid, Constants.enValidity.invalid.ToString()), true);
                // Missing string keys load as the literal "np", which SaveConf will store back
                // unless another value replaces it.
                _startStatus.TS_Status = prefs.GetString(TsStatus, "np");
                _startStatus.TS_Conf = prefs.GetString(TsConf, "np");
                _startStatus.TSTimedOn = prefs.GetString(TsTimedOn, "np");
                _startStatus.TSTimedOff = prefs.GetString(TsTimedOff, "np");
                _startStatus.HouseName = prefs.GetString(HouseName, "np");
                _startStatus.ThermostatName = prefs.GetString(ThermostatName, "np");
                _startStatus.HouseName = "Milan house";
                _startStatus.ThermostatName = "Living room";
                // Missing numeric keys load as 0 through the float default, converted to decimal.
                _startStatus.Relative_humidity_value = (decimal)prefs.GetFloat(Relative_humidity_value, 0.0f);
                _startStatus.Program_number = prefs.GetInt(Program_number, 0);
                _startStatus.TempExt = (decimal)prefs.GetFloat(TempExt, 0.0f);
                _startStatus.Ambient_temperature_value = (decimal)prefs.GetFloat(Ambient_temperature_value, 0.0f);
                _startStatus.TempSetpoint = (decimal)prefs.GetFloat(TempSetpoint, 0.0f);
                _startStatus.Use_date_and_time_validity = (Constants.enValidity)Enum.Parse(typeof(Constants.enValidity), prefs.GetString(UseDateAndTimeValidity, Constants.enValidity.invalid.ToString()), true);

                //weather data
                _startStatus.WeatherIsValid = prefs.GetBoolean(WeatherIsValid, false);
                string weatherDate = prefs.GetString(WeatherTstamp, "np");
                if (!weatherDate.Equals("np", StringComparison.OrdinalIgnoreCase))
                {
                    // If the stored text cannot be parsed, TryParse leaves parsedDate at
                    // DateTime.MinValue and that is assigned.
                    DateTime.TryParse(prefs.GetString(WeatherTstamp, null), out DateTime parsedDate);
                    _startStatus.WeatherTstamp = parsedDate;
                }
                _startStatus.WeatherDescri = prefs.GetString(WeatherDescri, "np");
                _startStatus.WeatherIcon = prefs.GetString(WeatherIcon, "np");


                // The loaded weather values are copied into the static NotManagedFields so the
                // rest of the app reads them without the status object; these same fields are what
                // SaveConf writes back.
                NotManagedFields.portal = portal;
                NotManagedFields.weather = _startStatus.Weather;
                NotManagedFields.weatherDescri = _startStatus.WeatherDescri;
                NotManagedFields.weatherIcon = _startStatus.WeatherIcon;
                NotManagedFields.externalTemp = _startStatus.TempExt;
                NotManagedFields.weatherIsValid = _startStatus.WeatherIsValid;
                NotManagedFields.weatherTstamp = _startStatus.WeatherTstamp;
                NotManagedFields.latitude = prefs.GetFloat(Latitude, 0.0f);
                NotManagedFields.longitude = prefs.GetFloat(Longitude, 0.0f);
                Connection._ipAddress = prefs.GetString(IpAddress, "np");
                // Device fields default to empty strings, which lets SetDeviceIdDescri detect that
                // they still have to be filled.
                NotManagedFields.DeviceID = prefs.GetString(DeviceID, "");
                NotManagedFields.DeviceName = prefs.GetString(DeviceName, "");
                NotManagedFields.DeviceDescri = prefs.GetString(DeviceDescri, "");
                string weatherDateDisabledUserDate = prefs.GetString(DisabledUserTstamp, "np");
                if (!weatherDateDisabledUserDate.Equals("np", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime.TryParse(prefs.GetString(DisabledUserTstamp, null), out DateTime parsedDateDisabledUser);
                    NotManagedFields.disabledUserTstamp = parsedDateDisabledUser;
                }
                NotManagedFields.disabledUserMail = prefs.GetString(DisabledUserMail, "");
            }
            catch (Exception ex)
            {
                Galsarel.App.Common.cLogger.TraceIt("MainActivity.LoadStatus", "Error while loading status:", Galsarel.App.Common.cLogger.enLoggingType.Exception, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }
        }
        /// <summary>
        /// StartJobSchedulerForLoc schedules the location service as job id 1, repeating every 15 *
        /// 60 * 1000 = 900000 ms (15 minutes), which is the shortest period Android allows.
        /// SetPersisted keeps the job across reboots. StopJobSchedulerForLoc cancels by the same
        /// id, so the two must stay equal.
        /// </summary>
        internal static void StartJobSchedulerForLoc()
        {
            _jobScheduler = (JobScheduler)global::Android.App.Application.Context.GetSystemService("jobscheduler");

            global::Android.OS.PersistableBundle persistableBundle = new global::Android.OS.PersistableBundle();

            Java.Lang.Class jobScheduler = Java.Lang.Class.FromType(typeof(locationService));
            ComponentName component = new ComponentName(global::Android.App.Application.Context, jobScheduler);

            JobInfo jobinfo = new JobInfo.Builder(1, component)
                        .SetPeriodic(15 * 60 * 1000)
                        .SetPersisted(true)
                        .Build();

            // Schedule returns ResultSuccess or ResultFailure; either outcome is only logged, and
            // the caller is not told.
            int result = _jobScheduler.Schedule(jobinfo);
            if (result != JobScheduler.ResultSuccess)
            {
                cLogger.TraceIt("MainApplication.OnCreate", "LocationJob not scheduled correctly: " + result, cLogger.enLoggingType.Log, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), null);
            }
            else
            {
                cLogger.TraceIt("MainApplication.OnCreate", "LocationJob scheduled correctly!", cLogger.enLoggingType.Log, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), null);
            }
        }
        /// <summary>
        /// Cancelling an id that has no job scheduled does nothing, so this can be called without
        /// checking first.
        /// </summary>
        internal static void StopJobSchedulerForLoc()
        {
            _jobScheduler = (JobScheduler)global::Android.App.Application.Context.GetSystemService("jobscheduler");

            _jobScheduler.Cancel(1);
            cLogger.TraceIt("MainActivity.StopJobSchedulerForLoc", "LocationJob deleted correctly!", cLogger.enLoggingType.Log, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), null);
        }

        /// <summary>
        /// StartJobSchedulerForLocOldTv uses Firebase JobDispatcher on a Play Services driver. It
        /// sets a recurring job that runs 800 to 900 seconds after each trigger, only with a
        /// network connection, and retries with exponential backoff. ReplaceCurrent replaces any
        /// job with the same tag, and the tag must match the one passed to Cancel in the stop
        /// method.
        /// </summary>
        internal static void StartJobSchedulerForLocOldTv()
        {
            Firebase.JobDispatcher.FirebaseJobDispatcher dispatcher = new Firebase.JobDispatcher.FirebaseJobDispatcher(new Firebase.JobDispatcher.GooglePlayDriver(Android.App.Application.Context));

            Firebase.JobDispatcher.JobTrigger.ExecutionWindowTrigger executionWindowTrigger = new Firebase.JobDispatcher.JobTrigger.ExecutionWindowTrigger(800, 900);

            Firebase.JobDispatcher.Job myJob = dispatcher
                            .NewJobBuilder()
                    .SetService(Java.Lang.Class.FromType(typeof(locationServiceOldTv)))
                    .SetRecurring(true)
                    .SetLifetime(2)
                    .SetTag("locationServiceOldTv")
                    .SetTrigger(executionWindowTrigger)
                    .SetConstraints((new int[] { Firebase.JobDispatcher.Constraint.OnAnyNetwork }))
                    .SetRetryStrategy(Firebase.JobDispatcher.RetryStrategy.DefaultExponential)
                    .SetReplaceCurrent(true)
                    .Build();

            int result = dispatcher.Schedule(myJob);
            if (result == Firebase.JobDispatcher.FirebaseJobDispatcher.ScheduleResultSuccess)
            {
                cLogger.TraceIt("MainApplication.OnCreate", "LocationJob scheduled correctly!", cLogger.enLoggingType.Log, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), null);
            }
            else
            {
                cLogger.TraceIt("MainApplication.OnCreate", "LocationJob not scheduled correctly: " + result, cLogger.enLoggingType.Log, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), null);
            }
        }
        internal static void StopJobSchedulerForLocOldTv()
        {
            Firebase.JobDispatcher.FirebaseJobDispatcher dispatcher = new Firebase.JobDispatcher.FirebaseJobDispatcher(new Firebase.JobDispatcher.GooglePlayDriver(Android.App.Application.Context));

            dispatcher.Cancel("locationServiceOldTv");
            cLogger.TraceIt("MainActivity.StopJobSchedulerForLoc", "LocationJob deleted correctly!", cLogger.enLoggingType.Log, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), null);
        }

        /// <summary>
        /// SetDeviceIdDescri fills only empty device fields, so values loaded from preferences are
        /// kept. Example: manufacturer "Acme" and model "X1" give a DeviceName of "Acme-X1-"
        /// followed by the MD5 text of DeviceID. Any exception is logged and leaves the remaining
        /// fields unchanged.
        /// </summary>
        public static void SetDeviceIdDescri()
        {
            try
            {
                if (string.IsNullOrEmpty(NotManagedFields.DeviceID))
                {
                    NotManagedFields.DeviceID = Plugin.DeviceInfo.CrossDevice.Device.DeviceId;
                }
                string md5 = Xamarin.Forms.DependencyService.Get<BrutalForceDriver.cBrutalForceDriver>().MakeMD5(NotManagedFields.DeviceID);
                if (string.IsNullOrEmpty(NotManagedFields.DeviceName))
                {
                    NotManagedFields.DeviceName = Plugin.DeviceInfo.CrossDevice.Device.Manufacturer + "-" + Plugin.DeviceInfo.CrossDevice.Device.Model + "-" + md5;
                }
                if (string.IsNullOrEmpty(NotManagedFields.DeviceDescri))
                {
                    // The global device_name setting is used for the description when present;
                    // otherwise the composed DeviceName is used.
                    NotManagedFields.DeviceDescri = Android.Provider.Settings.Global.GetString(Xamarin.Essentials.Platform.AppContext.ContentResolver, "device_name");
                    if (string.IsNullOrEmpty(NotManagedFields.DeviceDescri))
                    {
                        NotManagedFields.DeviceDescri = NotManagedFields.DeviceName;
                    }
                }
                if (string.IsNullOrEmpty(cAppData.Instance.CurrentDeviceName))
                {
                    cAppData.Instance.CurrentDeviceName = NotManagedFields.DeviceName;
                }
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("MainActivity.SetDeviceIdDescri", "Error while SetDeviceIdDescri:", cLogger.enLoggingType.Exception, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }
        }

        /// <summary>
        /// CheckLocationEnabled builds the static client, request and settings request in the order
        /// CheckLocationSettings needs, then awaits the check. Connect is asynchronous and is not
        /// awaited here. Any exception is logged and reported as false.
        /// </summary>
        public async Task<bool> CheckLocationEnabled()
        {
            bool isLocationenabled = false;
            try
            {
                BuildGoogleApiClient();
                mGoogleApiClient.Connect();
                // CreateLocationRequest must run before BuildLocationSettingsRequest, which adds
                // mLocationRequest to the builder.
                CreateLocationRequest();
                BuildLocationSettingsRequest();
                isLocationenabled = await CheckLocationSettings();
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("MainActivity.CheckLocationEnabled", "Error while CheckLocationEnabled:", cLogger.enLoggingType.Exception, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }
            return isLocationenabled;
        }

        /// <summary>
        /// The activity itself is registered for connection callbacks and failures; its handlers
        /// below simply return.
        /// </summary>
        protected void BuildGoogleApiClient()
        {
            mGoogleApiClient = new GoogleApiClient.Builder(Android.App.Application.Context)
                .AddConnectionCallbacks(this)
                .AddOnConnectionFailedListener(this)
                .AddApi(Android.Gms.Location.LocationServices.API)
                .Build();
        }
        protected void CreateLocationRequest()
        {
            mLocationRequest = new LocationRequest();
            mLocationRequest.SetInterval(UPDATE_INTERVAL_IN_MILLISECONDS);
            mLocationRequest.SetFastestInterval(FASTEST_UPDATE_INTERVAL_IN_MILLISECONDS);
            mLocationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
        }
        protected void BuildLocationSettingsRequest()
        {
            LocationSettingsRequest.Builder builder = new LocationSettingsRequest.Builder();
            builder.AddLocationRequest(mLocationRequest);
            // SetAlwaysShow makes the resolution dialog ask only to turn location on, without the
            // option to skip it.
            builder.SetAlwaysShow(true);
            mLocationSettingsRequest = builder.Build();
        }
        protected async Task<bool> CheckLocationSettings()
        {
            LocationSettingsResult locationSettingsResult = await Android.Gms.Location.LocationServices
                .SettingsApi.CheckLocationSettingsAsync(MainActivity.mGoogleApiClient, MainActivity.mLocationSettingsRequest);
            return HandleResult(locationSettingsResult);
        }
        //its a simple switch statement to decipher what to do with each result
        public bool HandleResult(LocationSettingsResult locationSettingsResult)
        {
            var status = locationSettingsResult.Status;
            switch (status.StatusCode)
            {
                case LocationSettingsStatusCodes.Success:
                    {
                        //we are cool
                        return true;
                    }
                case LocationSettingsStatusCodes.ResolutionRequired:
                    {
                        // Location settings are not satisfied. But could be fixed by showing the
                        // user a dialog.
                        //we will show a dialog to fix the issue
                        try
                        {
                            hasUserAcceptedLocationEnable = false;
                            // The dialog is started on the current foreground activity with
                            // REQUEST_CHECK_SETTINGS, so its result comes back to OnActivityResult
                            // under that code.
                            status.StartResolutionForResult(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, REQUEST_CHECK_SETTINGS);
                            MainActivity.waitForUser = new System.Threading.ManualResetEvent(false);
                            waitForUser.WaitOne();
                        }
                        catch (IntentSender.SendIntentException)
                        {
                            return false;
                        }
                        return hasUserAcceptedLocationEnable;
                    }
                case LocationSettingsStatusCodes.SettingsChangeUnavailable:
                    {
                        // Location settings are not satisfied. However, we have no way to fix the
                        // settings so we won't show the dialog.
                        return false;
                    }
                default:
                    {
                        //for a device that does not have location enabled
                        return false;
                    }
            }
        }

        /// <summary>
        /// Required by the GoogleApiClient and location listener interfaces; the location check
        /// does not depend on these callbacks, so they do nothing.
        /// </summary>
        public void OnConnected(Android.OS.Bundle connectionHint)
        {
            return;
        }

        public void OnConnectionSuspended(int cause)
        {
            return ;
        }

        public void OnConnectionFailed(ConnectionResult result)
        {
            return;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            return;
        }

        #endregion
    }
}
