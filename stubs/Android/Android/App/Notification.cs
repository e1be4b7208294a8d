// Stand-in for Mono.Android's notifications (Notification and its builder, channels, the
// notification manager, PendingIntent): the notification manager keeps what is shown, by id.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public sealed class Notification : Java.Lang.Object
    {
        internal Notification(string channelId, string title, string text)
        {
            ChannelId = channelId;
            Title = title;
            Text = text;
        }

        public string ChannelId { get; }

        public string Title { get; }

        // The content text, or the big text when the notification has the big text style.
        public string Text { get; }

        public abstract class Style : Java.Lang.Object
        {
            internal string Text;
        }

        public sealed class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }
        }

        public sealed class Builder : Java.Lang.Object
        {
            string title;
            string text;
            string channelId;
            Style style;

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                this.style = style;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                this.channelId = channelId;
                return this;
            }

            // Icon and auto-cancel change how a notification looks and goes, not what it says.
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Notification Build() => new Notification(channelId, title, style?.Text ?? text);
        }
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }

        public string Description { get; set; }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        // The notifications shown, by id: a notification replaces the one with its id.
        public readonly Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();

        internal NotificationManager()
        {
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                channels[channel.Id] = channel;
            }
        }

        // From Android 8, a notification with no channel is not shown.
        public void Notify(int id, Notification notification)
        {
            if (notification.ChannelId == null && OS.Build.VERSION.SdkInt >= OS.BuildVersionCodes.O)
            {
                return;
            }
            lock (Notifications)
            {
                Notifications[id] = notification;
            }
        }
    }

    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }
}
