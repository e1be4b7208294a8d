// Stand-in for the AndroidX packages the app calls: runtime permissions (every Android permission is
// granted on this device; anything else is not a permission and is denied), notification compat
// builders (to the platform notifications), drawables, file provider addresses, ViewPager.
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        internal static Permission Check(string permission) => permission.StartsWith("android.permission.") ? Permission.Granted : Permission.Denied;

        public static Permission CheckSelfPermission(Context context, string permission) => Check(permission);

        // The drawable of an app resource; nothing draws it.
        public static Drawable GetDrawable(Context context, int id) => new Drawable();
    }

    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        // Answered at once: the result comes to the activity on the main thread.
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(AndroidX.Core.Content.ContextCompat.Check).ToArray();
            Looper.OnMainThread(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        // A granted permission needs no rationale.
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => AndroidX.Core.Content.ContextCompat.Check(permission) != Permission.Granted;
    }

    public static class NotificationCompat
    {
        public abstract class Style : Java.Lang.Object
        {
            internal string Title;
            internal string Text;
        }

        public sealed class BigTextStyle : Style
        {
            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }

            public BigTextStyle SetBigContentTitle(string title)
            {
                Title = title;
                return this;
            }
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification.Builder builder;
            readonly string channelId;
            Style style;

            public Builder(Context context, string channelId)
            {
                builder = new Notification.Builder(context);
                this.channelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                builder.SetContentTitle(title);
                return this;
            }

            public Builder SetContentText(string text)
            {
                builder.SetContentText(text);
                return this;
            }

            public Builder SetStyle(Style style)
            {
                this.style = style;
                return this;
            }

            // How the notification looks, goes and what tapping it opens; nobody taps here.
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            public Notification Build()
            {
                var built = builder.Build();
                return new Notification(channelId, style?.Title ?? built.Title, style?.Text ?? built.Text);
            }
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public class ViewPager : Android.Views.ViewGroup
    {
        public ViewPager(Context context) : base(context)
        {
        }
    }
}
