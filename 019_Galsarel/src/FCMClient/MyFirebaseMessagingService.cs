/*
 * Receives Firebase push messages, forwards their data to the app's push handlers and shows them
 * as system notifications. OnMessageReceived takes the text and ids from the notification payload
 * or the data map, lets cPushData decide whether to show it, and either posts a notification or,
 * for the threshold message id, reloads and saves app data. Trace lines go into a static in-memory
 * list shared by all static helpers under a lock; that list is flushed to a daily text file
 * through ISaveAndLoad and emptied once the save succeeds.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.UserManager;
using Firebase.Messaging;
using Galsarel.App.Thermostat.Droid;
using it.calravia.thermostat;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace FCMClient
{
    [Service(Enabled = true, Exported  = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT", "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {        
        private static string logFileName = "Galsarel_Thermostat_LocSrvLog";
        // Shared log buffer; every access locks the list itself. LogInCache trims it and
        // SaveLogFileInDocuments empties it after a successful save.
        private static List<string> _cachedLog = new List<string>();
        private static string _className = "MyFirebaseMessagingService";
        private const string TAG = "MyFirebaseMsgService";
        private const int MAX_LOG_MESSAGES = 3000;
        private const int LOG_MESSAGES_TO_REMOVE = 1500;

        private static readonly string CHANNEL_ID = "location_notification";
        public override void OnMessageReceived(RemoteMessage message)
        {            
            try
            {
                string from = message.From;
                string msg = "";
                string messageId = "";                
                string gateway = "";
                bool notify = false;


                // Runs on every message, before SendNotification can post to the channel.
                CreateNotificationChannel();

                // A notification payload supplies only the body and Firebase's message id, so
                // gateway stays empty; otherwise each data key is read only if present, leaving
                // absent ones empty.
                RemoteMessage.Notification notification = message.GetNotification();
                if (notification != null)
                {
                    msg = notification.Body;
                    messageId = message.MessageId;
                }
                else
                {
                    IDictionary<string, string> data = message.Data;
                    if (data != null)
                    {
                        if (data.ContainsKey("id_gateway"))
                        {
                            gateway = data["id_gateway"];
                        }
                        if (data.ContainsKey("id_message"))
                        {
                            messageId = data["id_message"];
                        }
                        if (data.ContainsKey("message"))
                        {
                            msg = data["message"];
                        }
                    }
                }
                             
                // The app's push handlers (App, cAppManagerThermostat.OnPushMessage) get the message's data and say whether it is shown.
                cPushData.OnPushMessage(Newtonsoft.Json.Linq.JObject.FromObject(message.Data), 0);
                // show begins true and can only be changed through the ref argument.
                bool show = true;
                cPushData.OnPushShouldShowNotification(ref show);

                if (IsGatewayManaged(gateway))
                {
                    // A message whose id matches Constants.PushThresholdId is handled silently:
                    // app data is reloaded from settings, PlantListLocTBupdate is flagged, the
                    // data saved, and notify blocks the system notification.
                    if (messageId != null && messageId.ToString() == Constants.PushThresholdId.ToString())
                    {
                        notify = true;
                        cAppData.Instance.CopyData(Galsarel.App.Thermostat.Settings.LoadAppData());
                        cAppData.Instance.PlantListLocTBupdate = true;
                        cAppData.SaveAppData(cAppData.Instance);
                    }

                    if (msg != null && !notify && show)
                    {
                        SendNotification(msg);
                    }

                    if (from != null)
                    {
                        TraceIt("MyFirebaseMessagingService", String.Format("Push message received from: {0}", from), cLogger.enLoggingType.Debug);
                    }

                    if (msg != null)
                    {
                        TraceIt("MyFirebaseMessagingService", String.Format("Message: {0}", msg), cLogger.enLoggingType.Debug);
                    }

                    if (messageId != null)
                    {
                        TraceIt("MyFirebaseMessagingService", String.Format("IdMessage: {0}", messageId), cLogger.enLoggingType.Debug);
                    }

                    // write log to file on device
                    string logFullFileName = logFileName + DateTime.Now.Year.ToString("0000") + "_" + DateTime.Now.Month.ToString("00") + "_" + DateTime.Now.Day.ToString("00") + ".txt";
                    String mylogMessage = "";
                    // Flushes everything buffered, including the trace lines just added, into
                    // today's file, named by the prefix plus year, month and day padded to four,
                    // two and two digits.
                    SaveLogFileInDocuments(logFullFileName, false, mylogMessage);
                }
                else
                {
                    TraceIt("MyFirebaseMessagingService", String.Format("Push not notified because gatewayId is not managed!"), cLogger.enLoggingType.Error, new Exception());
                }

            }
            catch (Exception ex)
            {
                TraceIt("MyFirebaseMessagingService", String.Format("Error managing push: "), cLogger.enLoggingType.Error, ex);
            }
        }

        // Accepts every gateway id, including the empty one left when the data lacks id_gateway.
        private bool IsGatewayManaged(string gateway)
        {
            return true;
        }

        // Create a Notification with body sent from the push service
        void SendNotification(string message)
        {            
            // Create a pending intent that points to the activity you'll be sending the notification to
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            // The intent reopens MainActivity with ClearTop, and OneShot lets the pending intent
            // fire only once.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);
            var bigTextStyle = new NotificationCompat.BigTextStyle();
            bigTextStyle.BigText(message);
            bigTextStyle.SetBigContentTitle("Thermostat");

            // A fixed id means each new push replaces the previous notification rather than
            // stacking.
            int notificationId = 1000;
            var locChannelId = "location_notification";

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel("my_channel_01", "Default", NotificationImportance.High);

                notificationManager.CreateNotificationChannel(channel);
            }

            // Posts to the location_notification channel that CreateNotificationChannel made on
            // API 26 and later; the big-text style shows the whole message when expanded.
            var notificationBuilder = new NotificationCompat.Builder(this, locChannelId)
                .SetSmallIcon(Resource.Drawable.gcm)
                .SetContentTitle("Thermostat")
                .SetContentText(message)
                .SetStyle(bigTextStyle)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }

        // Registers the location_notification channel with default importance; repeating the call
        // with the same id does not create a duplicate.
        private void CreateNotificationChannel() 
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            string name           = "Local Notifications";
            string notDescription = "Prova";          
                       
            NotificationChannel channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.Default)
            {
                Description = notDescription
            };

            var notificationManager = (NotificationManager) GetSystemService(Context.NotificationService);

            notificationManager.CreateNotificationChannel(channel);
        }


        #region Private Methods

        #region private static void TraceIt(string Sender, string Message, cLogger.enLoggingType LoggingType, Exception e = null)
        // Only entries carrying an exception are flushed to the daily file at once, after the
        // exception message and any inner message are appended; plain entries wait in the buffer
        // for the next flush.
        private static void TraceIt(string Sender, string Message, cLogger.enLoggingType LoggingType, Exception e = null)
        {
            if (e != null)
            {
                Message = string.Format("{0}. Message:{1}", Message, e.Message);

                if (e.InnerException != null)
                    Message += string.Format(" InnerException: {0}", e.InnerException.Message);

                LogInCache(LoggingType, string.Format("[{0}] {1}", Sender, Message), Utils.GetCurrentTime());
                string logFullFileName = logFileName + DateTime.Now.Year.ToString("0000") + "_" + DateTime.Now.Month.ToString("00") + "_" + DateTime.Now.Day.ToString("00") + ".txt";
                String mylogMessage = "";

                SaveLogFileInDocuments(logFullFileName, false, mylogMessage);
            }
            else
                LogInCache(LoggingType, string.Format("[{0}] {1}", Sender, Message), Utils.GetCurrentTime());
        }
        #endregion

        #region private static void LogInCache(cLogger.enLoggingType LoggingType, string Message, string TimeStamp)
        private static void LogInCache(cLogger.enLoggingType LoggingType, string Message, string TimeStamp)
        {
            try
            {
                if (Message == null || Message == string.Empty)
                    return;

                // Gives one line per entry, since GetLogFileAsString joins entries without
                // separators.
                if (!Message[Message.Length - 1].Equals('\n'))
                    Message += "\n";

                // Fields come out as bracketed timestamp, bracketed logging type, then the
                // message, separated by tabs.
                string logMessage = String.Format("[{0}]\t[{2}]\t{1}", TimeStamp, Message, LoggingType.ToString());
                lock (_cachedLog)
                {
                    // Example: with 3001 lines buffered, the first 1500 are removed, leaving 1501,
                    // and the new line makes 1502.
                    if (_cachedLog.Count > MAX_LOG_MESSAGES)
                        _cachedLog.RemoveRange(0, LOG_MESSAGES_TO_REMOVE);

                    _cachedLog.Add(logMessage);
                }
            }
            catch (Exception ex)
            {
                LogInCache(cLogger.enLoggingType.Error, "Exception while trying to log in cache! Exception message: " + ex.Message, TimeStamp);
            }
        }
        #endregion

        #region private static void SaveLogFileInDocuments()
        private static void SaveLogFileInDocuments(string filename, bool sendLogToServer = false, string logMsg = "")
        {
            try
            {
                // Any exception, including one rethrown by GetLogFileAsString, is swallowed and
                // the buffered lines stay for the next flush.
                string fileContent = GetLogFileAsString();

                bool result = Xamarin.Forms.DependencyService.Get<ISaveAndLoad>().SaveTextInDocumentsFolder(filename, fileContent, true);

                //Delete the content of _cachedLog if it has been saved in the file
                if (result)
                {
                    lock (_cachedLog)
                    {
                        _cachedLog.Clear();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region private static string GetLogFileAsString()
        // Concatenates all buffered entries in order under the lock; an exception is traced and
        // rethrown to the caller.
        private static string GetLogFileAsString()
        {
            string logFileContent = "";

            try
            {
                lock (_cachedLog)
                {
                    foreach (string line in _cachedLog)
                        logFileContent += line;
                }
            }
            catch (Exception ex)
            {
                TraceIt(_className + ".GetLogFileAsString", "Exception while trying to retrieve cached log content", cLogger.enLoggingType.Error, ex);

                throw ex;
            }

            return logFileContent;
        }
        #endregion

        #endregion
    }
}
