// Stand-in for Java.Interop, through which bound Java classes (001's agent binding) reach their Java
// class. This device has no Java VM and no Java library on it: looking a bound class up fails as
// it does for a class missing from the APK, with java.lang.NoClassDefFoundError.
using System;

namespace Java.Interop
{
    public interface IJavaPeerable
    {
    }

    public struct JniObjectReference
    {
        public IntPtr Handle { get; }
    }

    public readonly struct JniArgumentValue
    {
        readonly IntPtr handle;
        readonly bool boolean;

        public JniArgumentValue(IntPtr value)
        {
            handle = value;
            boolean = false;
        }

        public JniArgumentValue(bool value)
        {
            handle = IntPtr.Zero;
            boolean = value;
        }
    }

    public sealed class JniType
    {
        /// <summary>
        /// Always the default reference, with a zero handle, where Java.Interop's JniType holds a
        /// live class reference.
        /// </summary>
        public JniObjectReference PeerReference { get; }
    }

    public class JniPeerMembers
    {
        readonly string jniPeerTypeName;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            this.jniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
        }

        public Type ManagedPeerType { get; }

        public JniInstanceMethods InstanceMethods { get; }

        public JniStaticMethods StaticMethods { get; }

        /// <summary>
        /// Unlike Java.Interop, which finds the class through JNI, this getter throws on every
        /// read, as does every method of JniInstanceMethods and JniStaticMethods.
        /// </summary>
        public JniType JniPeerType => throw NoClass();

        internal Exception NoClass() => new Java.Lang.Throwable("java.lang.NoClassDefFoundError: " + jniPeerTypeName);
    }

    public sealed unsafe class JniInstanceMethods
    {
        readonly JniPeerMembers members;

        internal JniInstanceMethods(JniPeerMembers members)
        {
            this.members = members;
        }

        public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) => throw members.NoClass();

        public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoClass();

        public bool InvokeAbstractBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoClass();

        public JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoClass();

        public void InvokeAbstractVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoClass();

        public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => throw members.NoClass();
    }

    public sealed unsafe class JniStaticMethods
    {
        readonly JniPeerMembers members;

        internal JniStaticMethods(JniPeerMembers members)
        {
            this.members = members;
        }

        public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => throw members.NoClass();
    }
}
