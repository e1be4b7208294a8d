// Stand-in for Mono.Android's Android.Content.Intent and what goes with it (IntentFilter,
// ComponentName, ActivityFlags, IntentSender): what the app asks the device to do, kept as given.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, Java.Lang.Class.FromType(type));
        }

        /// <summary>
        /// Action is fixed by the constructor, while the library's Intent can also change it
        /// afterwards.
        /// </summary>
        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public ComponentName Component { get; }

        public ICollection<string> Categories { get; } = new List<string>();

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Java.Lang.Class cls)
        {
            // ClassName is the .NET full type name here, while on Android it is the Java name of
            // the type's generated class.
            ClassName = cls.Type.FullName;
            Type = cls.Type;
        }

        internal System.Type Type { get; }

        public string ClassName { get; }
    }

    public sealed class IntentSender : Java.Lang.Object
    {
        public class SendIntentException : Android.Util.AndroidException
        {
            public SendIntentException(string message) : base(message)
            {
            }
        }
    }
}
