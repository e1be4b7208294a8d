/*
 * Static hub for push notifications. Platform code calls the OnPush* methods, which forward to
 * subscribed event handlers. When nothing subscribes to OnMessage, ManageMessage parses the
 * payload into a cPushDataEvent and keeps it in the shared PushDataList. lcMessageShow ties the
 * paths together: each message sets it true, a PLANTCHG message clears it, and
 * OnPushShouldShowNotification returns it when there is no handler to answer.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;



namespace Galsarel.App.Common.Thermostat
{

    /// <summary>
    /// One parsed push message: its gateway, its message code and flags for a status or
    /// configuration change.
    /// </summary>
    public class cPushDataEvent
    {
        private int _GatewayId;
        public int GatewayId
        {
            get { return _GatewayId; }
            set { _GatewayId = value; }
        }
        private string _MessageId = "";
        public string MessageId
        {
            get { return _MessageId; }
            set { _MessageId = value; }
        }
        private bool _ChangeStatus;
        public bool ChangeStatus
        {
            get { return _ChangeStatus; }
            set { _ChangeStatus = value; }
        }
        private bool _ChangeConfig;
        public bool ChangeConfig
        {
            get { return _ChangeConfig; }
            set { _ChangeConfig = value; }
        }


        public cPushDataEvent() { }
    }

    public static class cPushData
    {

        /// <summary>
        /// Shared across the app. ManageMessage appends to it and drops the oldest entry once the
        /// list holds 30.
        /// </summary>
        static private List<cPushDataEvent> lcPushDataList = new List<cPushDataEvent>();
        static public List<cPushDataEvent> PushDataList
        {
            get { return lcPushDataList; }
            set { lcPushDataList = value; }
        }
         /// <summary>
         /// Fallback answer for OnPushShouldShowNotification when that event has no subscriber.
         /// </summary>
         static private bool lcMessageShow = false;



        public delegate void ShouldShowNotificationEventHandler(ref bool Action);
        public static event ShouldShowNotificationEventHandler ShouldShowNotification;
        /// <summary>
        /// With subscribers, every handler receives the same ref argument in turn, so the last one
        /// to write it decides. Without any, Action is overwritten with lcMessageShow.
        /// </summary>
        public static void OnPushShouldShowNotification(ref bool Action)
        {
            var receivedHandler = false;
            // Copying the event into a local keeps the null check and the call on the same
            // delegate even if a handler unsubscribes in between.
            var handler = ShouldShowNotification;
            if (handler != null)
            {
                receivedHandler = true;
                handler(ref Action);
            }

            if (!receivedHandler)
            {
                Action = lcMessageShow;
            }
        }

        public delegate void OnMessageEventHandler(JObject values, int deviceType);
        public static event OnMessageEventHandler OnMessage;
        public static void OnPushMessage(JObject values, int deviceType)
        {
            // Set before dispatch, so the notification fallback returns true unless ManageMessage
            // then sees PLANTCHG.
            lcMessageShow = true;
            var receivedHandler = false;
            var handler = OnMessage;
            if (handler != null)
            {
                receivedHandler = true;
                handler(values, deviceType);
            }

            // ManageMessage runs only when OnMessage has no handler; with a subscriber,
            // PushDataList is not touched here.
            if (!receivedHandler)
            {
                ManageMessage(values);                
            }
        }
        public delegate void OnRegisteredEventHandler(string token, int deviceType);
        public static event OnRegisteredEventHandler OnRegistered;
        public static void OnPushRegistered(string token, int deviceType)
        {
            var handler = OnRegistered;
            if (handler != null)
                handler(token, deviceType);
        }

        public delegate void OnErrorEventHandler(string message, int deviceType);
        public static event OnErrorEventHandler OnError;

        public static void OnPushError(string message, int deviceType)
        {
            var handler = OnError;
            if (handler != null)
                handler(message, deviceType);
        }

        private static void ManageMessage(JObject values)
        {
            // An empty object stores nothing, and a null one throws.
            if (values.Count > 0)
            {
                cPushDataEvent myPushData = new cPushDataEvent();
                // Properties are read in JSON order, and the loop stops at the first recognised
                // id_message. So id_gateway has to come first:
                // {"id_message":"FWAVAIL","id_gateway":5} stores an entry with GatewayId 0.
                foreach (var valuePair in values)
                {
                    switch (valuePair.Key)
                    {
                        case "id_gateway":
                            // A value that cannot be converted to int throws, which abandons the
                            // whole message.
                            myPushData.GatewayId = (int)valuePair.Value;
                            break;
                        case "id_message":
                            string mySwValue = (string)valuePair.Value;
                            // An unrecognised code leaves MessageId empty, so nothing is stored
                            // and the loop goes on to the next keys.
                            switch (mySwValue)
                            {
                                case "PLANTCHG":
                                    // PLANTCHG clears lcMessageShow, so after a plant change the
                                    // notification fallback answers false.
                                    lcMessageShow = false;
                                    myPushData.MessageId = (string)valuePair.Value;
                                    break;
                                case "GWSLEEP":
                                case "FWDLOADERR":
                                case "FWAVAIL":
                                case "FWDLOADED":
                                case "FWINSTGO":
                                case "FWINSTOK":
                                case "FWINSTKO":
                                    myPushData.MessageId = (string)valuePair.Value;
                                    break;
                                case "SNG_EVT_0":
                                case "SNG_EVT_1":
                                case "SNG_EVT_2":
                                case "SNG_EVT_3":
                                case "SNG_EVT_4":
                                case "SNG_EVT_5":
                                case "SNG_EVT_6":
                                case "SNG_EVT_7":
                                    myPushData.MessageId = (string)valuePair.Value;
                                    // SNG_EVT_0 to SNG_EVT_7 mark a status change, which is
                                    // handled below by updating in place instead of appending.
                                    myPushData.ChangeStatus = true;
                                    break;
                            }
                            break;
                    }
                    if (myPushData.MessageId != "")
                    {
                        var dataToUpdate = true;
                        if (myPushData.ChangeStatus)
                        {
                            // For a status change, every existing status entry of the same gateway
                            // takes the new code and nothing is appended. Each gateway therefore
                            // keeps a single status entry once it has one. Other codes are always
                            // appended, duplicates included.
                            var myList = PushDataList.Where(myD => myD.GatewayId == myPushData.GatewayId && myD.ChangeStatus == myPushData.ChangeStatus);
                            if (myList.Count() > 0)
                            {
                                foreach (cPushDataEvent myD in myList)
                                {
                                    myD.MessageId = myPushData.MessageId;
                                    dataToUpdate = false;
                                }
                            }
                        }
                        if (dataToUpdate)
                        {
                            //set data in list PushDataList
                            if (PushDataList.Count >= 30)
                            {
                                // The oldest entry (index 0) is removed before the new one is
                                // added, so once the list has 30 or more entries, appends here no
                                // longer make it longer.
                                PushDataList.RemoveAt(0);
                            }
                            PushDataList.Add(myPushData);
                        }
                        break;
                    }
                }
            }
        }
    }
}
