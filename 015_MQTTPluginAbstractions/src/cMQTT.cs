/*
 * Provides the shared base for MQTT plugins: the QoS and logging enums, an abstract class that
 * leaves connecting, subscribing and publishing to subclasses, and the event argument types. Each
 * instance gets its own random ID_Marker when it is constructed, and callers may overwrite it.
 * Subclasses report activity by calling the protected OnConnect, OnDisconnect, OnPublishArrived
 * and OnLogIt methods. Each of these raises the matching public event to any attached handlers,
 * with the instance as sender.
 */
using System;

namespace MQTT.Plugin.Abstractions
{
    /// <summary>
    /// The values match MQTT's wire levels 0, 1 and 2. AtMostOnce is an alias of BestEfforts, so
    /// both equal 0.
    /// </summary>
    public enum QoS_ : byte
    {
        BestEfforts = 0,
        AtMostOnce = BestEfforts,
        AtLeastOnce = 1,
        OnceAndOnceOnly = 2
    }
    /// <summary>
    /// Information is an alias of InfoLogging, so the two compare equal. NoLogging is 0, which
    /// makes it the default for an unset level.
    /// </summary>
    public enum enLoggingType
    {
        NoLogging,
        InfoLogging,
        ErrorLogging,
        Information = InfoLogging
    }

    public abstract class cMQTT : IMQTT
    {
        private Guid _ID_Marker = Guid.NewGuid();
        enLoggingType _LoggingLevel;
        protected cMQTT()
        {
        }

        public Guid ID_Marker { get => _ID_Marker; set => _ID_Marker = value; }
        public enLoggingType LoggingLevel { get => _LoggingLevel; set => _LoggingLevel = value; }

        public abstract bool DisconnectServer();

        public abstract bool Publish(string Topic, string Payload, QoS_ QoS, bool retained);
        public abstract bool RegisterSubscriptions(string Topic, QoS_ QoS);
        public abstract bool TryConnect(string ConnectionString, string clientId, string username = null, string password = null, bool enableTls = false, byte[] pfxCertificate = null, string pfxPassword = null);
        public abstract bool UnRegisterSubscriptions(string Topic);

        public event EventHandler<ConnectEventArgs> Connect;

        /// <summary>
        /// The delegate is copied into a local before the null check. This stops a handler that is
        /// removed on another thread between the check and the call from causing a
        /// NullReferenceException. With no subscribers, nothing happens.
        /// </summary>
        protected virtual void OnConnect(ConnectEventArgs connectEventArgs)
        {
            EventHandler<ConnectEventArgs> handler = Connect;
            if (null != handler) handler(this, connectEventArgs);
        }

        public event EventHandler<DisconnectEventArgs> Disconnect;
        protected virtual void OnDisconnect(DisconnectEventArgs disconnectEventArgs)
        {
            EventHandler<DisconnectEventArgs> handler = Disconnect;
            if (null != handler) handler(this, disconnectEventArgs);
        }

        public event EventHandler<PublishArrivedEventArgs> PublishArrived;
        protected virtual void OnPublishArrived(PublishArrivedEventArgs publishArrivedEventArgs)
        {
            EventHandler<PublishArrivedEventArgs> handler = PublishArrived;
            if (null != handler) handler(this, publishArrivedEventArgs);
        }

        public event EventHandler<LogItEventArgs> LogIt;
        protected virtual void OnLogIt(LogItEventArgs logItEventArgs)
        {
            EventHandler<LogItEventArgs> handler = LogIt;
            if (null != handler) handler(this, logItEventArgs);
        }
    }
    public class ConnectEventArgs : EventArgs
    {
        public ConnectEventArgs(Guid id_marker)
        {
            ID_Marker = id_marker;
        }

        public Guid ID_Marker { get; private set; }
    }

    public class DisconnectEventArgs : EventArgs
    {
        /// <summary>
        /// The wrapped EventArgs is optional, so EVT is null when a disconnect is reported without
        /// an underlying event.
        /// </summary>
        public DisconnectEventArgs(Guid id_marker, EventArgs e = null)
        {
            ID_Marker = id_marker;
            EVT = e;
        }

        public Guid ID_Marker { get; private set; }
        public EventArgs EVT { get; private set; }
    }
    public class PublishArrivedEventArgs : EventArgs
    {
        /// <summary>
        /// Topic and payload are carried as strings, and the ID_Marker is whatever value the caller
        /// passes in.
        /// </summary>
        public PublishArrivedEventArgs(Guid id_marker,string topic, string payload)
        {
            ID_Marker = id_marker;
            Topic = topic;
            Payload = payload;
        }

        public Guid ID_Marker { get; private set; } 
        public string Topic { get; private set; }
        public string Payload { get; private set; }
    }
    public class LogItEventArgs : EventArgs
    {
        public LogItEventArgs(Guid id_marker,enLoggingType loggingtype, string message)
        {
            ID_Marker = id_marker;
            LoggingType = loggingtype;
            Message = message;
   }
        public Guid ID_Marker { get; private set; }
        public enLoggingType LoggingType { get; private set; }
        public string Message { get; private set; }
    }
}
