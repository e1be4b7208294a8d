// Stand-in for Mono.Android's Java.Lang.Object, the base of every Java peer (activities, services,
// system services, listeners). There is no Java VM on this device: a peer's handle is the one the
// JNI stand-in (Android.Runtime.JNIEnv) gives it, and Java values are managed objects.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    public class Object : IJavaObject, IJavaPeerable, IDisposable
    {
        static readonly JniPeerMembers members = new XAPeerMembers("java/lang/Object", typeof(Object));

        // The value of a boxed Java primitive (java.lang.Boolean...), as Method.Invoke returns it.
        internal object Value;

        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle { get; private set; }

        public virtual JniPeerMembers JniPeerMembers => members;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Object);

        public Class Class => Class.FromType(GetType());

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => (T)JNIEnv.GetValue(handle, transfer);

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => GetObject<T>(handle, transfer);

        public static explicit operator bool(Object value) => (bool)value.Value;

        public void Dispose()
        {
        }
    }
}
