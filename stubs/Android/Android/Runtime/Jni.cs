// Stand-in for Mono.Android's Android.Runtime binding support: IJavaObject, [Register], the JNI
// helpers the generated bindings call, and the resource designer's attribute. Without a Java VM, a
// JNI reference is a handle to a managed object (a Java string is a .NET string).
using System;
using System.Runtime.InteropServices;
using Java.Interop;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }

        public string Signature { get; }

        public string Connector { get; }

        public bool DoNotGenerateAcw { get; set; }
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public static class JNIEnv
    {
        public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(text));

        public static string GetString(IntPtr value, JniHandleOwnership transfer) => (string)GetValue(value, transfer);

        public static void DeleteLocalRef(IntPtr value)
        {
            if (value != IntPtr.Zero)
            {
                GCHandle.FromIntPtr(value).Free();
            }
        }

        // The object a reference stands for; a transferred local reference is released.
        internal static object GetValue(IntPtr value, JniHandleOwnership transfer)
        {
            if (value == IntPtr.Zero)
            {
                return null;
            }
            var target = GCHandle.FromIntPtr(value).Target;
            if (transfer == JniHandleOwnership.TransferLocalRef)
            {
                DeleteLocalRef(value);
            }
            return target;
        }
    }

    public static class JNINativeWrapper
    {
        // Java calls managed callbacks directly here: the delegate needs no wrapping.
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        // Brings library resource ids in line with the app's; the app has no library resources here.
        public static void UpdateIdValues()
        {
        }
    }
}
