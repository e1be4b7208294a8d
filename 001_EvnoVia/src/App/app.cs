/*
 * Exposes Java classes from the com/prisatix/android/app package to .NET code through JNI. Each
 * wrapper keeps one static peer-members table keyed by its Java class name. Its properties and
 * methods fill a stack buffer of JNI arguments, call the Java method through that table using a
 * "name.signature" key, and wrap any returned reference as a managed object or a .NET string.
 * LcContext and LcUtility can be reached through their static Instance getters.
 * LcContext.AppStateTracker also receives calls from Java: cached native callback delegates route
 * onAppGoesBg and onAppGoesFg into overridable managed methods.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace EvnoVia.App {
	/// <summary>
	/// Binds to the Java class that already exists under this JNI name. DoNotGenerateAcw keeps the
	/// build from emitting a second Java class for it.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/app/LcContext", DoNotGenerateAcw=true)]
	public sealed class LcContext : global::Java.Lang.Object {
		/// <summary>
		/// Gives the handle of the Java class object, read from the shared peer-members table, for
		/// direct JNI lookups elsewhere in the assembly.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returning this class's own table makes inherited JNI calls on the object resolve methods
		/// against the LcContext Java class rather than a base class.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType let the runtime tell this binding type apart from
		/// managed subclasses, which decides whether a call is dispatched virtually or
		/// non-virtually.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java reference that already exists, as when a Java call returns an LcContext.
		/// The transfer value says whether the wrapper takes over that reference.
		/// </summary>
		internal LcContext (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Creates a new Java LcContext through its (Context, boolean) constructor. A null context
		/// reaches Java as a null reference.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "(Landroid/content/Context;Z)V", "")]
		public unsafe LcContext (global::Android.Content.Context? p0, bool p1)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle here means the managed object is already bound to a Java instance,
			// so creating a second one is skipped.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Two slots on the stack, one for each parameter in the constructor signature.
				// They live only for this call.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// The cast to Java.Lang.Object reads the JNI handle, so the context passed in must
				// be a Java-backed object.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				__args [1] = new JniArgumentValue (p1);
				// Allocates the Java object without running its constructor. GetType() is passed
				// so that a managed subclass maps to its own Java class.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;Z)V", GetType (), __args);
				// The handle must be set before FinishCreateInstance, because that call runs the
				// constructor on this object. TransferLocalRef lets the wrapper turn the local
				// reference into one it owns.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor on the now-bound object, using the same signature and
				// arguments as the allocation step.
				_members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;Z)V", this, __args);
			} finally {
			}
		}

		public unsafe global::EvnoVia.App.LcCallbacks ActivityLcCallbacks {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='getActivityLcCallbacks' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getActivityLcCallbacks", "()Lcom/prisatix/android/app/LcCallbacks;", "GetGetActivityLcCallbacksHandler")]
			get {
				// The "name.signature" key identifies the Java method, so the peer table can look
				// up its method ID and reuse it on later calls.
				const string __id = "getActivityLcCallbacks.()Lcom/prisatix/android/app/LcCallbacks;";
				try {
					// A virtual JNI call on this object with no arguments, so null is passed
					// instead of an argument buffer.
					var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
					// Wraps the returned local reference as an LcCallbacks peer, which takes
					// ownership of that reference.
					return global::Java.Lang.Object.GetObject<global::EvnoVia.App.LcCallbacks> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
				}
			}
		}

		public unsafe bool CaptureMode {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='getCaptureMode' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getCaptureMode", "()Z", "GetGetCaptureModeHandler")]
			get {
				const string __id = "getCaptureMode.()Z";
				try {
					// A boolean result comes back as a plain bool, with no Java reference to
					// release.
					var __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='setCaptureMode' and count(parameter)=1 and parameter[1][@type='boolean']]"
			[global::Android.Runtime.Register ("setCaptureMode", "(Z)V", "GetSetCaptureMode_ZHandler")]
			set {
				const string __id = "setCaptureMode.(Z)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// The setter's implicit value is the single argument that the (Z)V signature
					// expects.
					__args [0] = new JniArgumentValue (value);
					_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		public unsafe global::EvnoVia.LcAction CurrentAction {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='getCurrentAction' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getCurrentAction", "()Lcom/prisatix/android/agent/LcAction;", "GetGetCurrentActionHandler")]
			get {
				const string __id = "getCurrentAction.()Lcom/prisatix/android/agent/LcAction;";
				try {
					var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
					// Wraps the returned LcAction reference the same way ActivityLcCallbacks does.
					return global::Java.Lang.Object.GetObject<global::EvnoVia.LcAction> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
				}
			}
		}

		public static unsafe global::EvnoVia.App.LcContext Instance {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='getInstance' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getInstance", "()Lcom/prisatix/android/app/LcContext;", "GetGetInstanceHandler")]
			get {
				const string __id = "getInstance.()Lcom/prisatix/android/app/LcContext;";
				try {
					// A static call on the class itself, so no instance is needed. Every read of
					// Instance makes a fresh JNI call, and the Java method decides which object
					// comes back.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					return global::Java.Lang.Object.GetObject<global::EvnoVia.App.LcContext> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
				}
			}
		}

		public unsafe bool IsForceClosingActions {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='isForceClosingActions' and count(parameter)=0]"
			[global::Android.Runtime.Register ("isForceClosingActions", "()Z", "GetIsForceClosingActionsHandler")]
			get {
				const string __id = "isForceClosingActions.()Z";
				try {
					var __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		public unsafe bool IsLifecycleInEffect {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='isLifecycleInEffect' and count(parameter)=0]"
			[global::Android.Runtime.Register ("isLifecycleInEffect", "()Z", "GetIsLifecycleInEffectHandler")]
			get {
				const string __id = "isLifecycleInEffect.()Z";
				try {
					var __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod (__id, this, null);
					return __rm;
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='cleanUpAppStart' and count(parameter)=1 and parameter[1][@type='com.prisatix.android.agent.LcAction']]"
		[global::Android.Runtime.Register ("cleanUpAppStart", "(Lcom/prisatix/android/agent/LcAction;)V", "")]
		public unsafe void CleanUpAppStart (global::EvnoVia.LcAction? p0)
		{
			const string __id = "cleanUpAppStart.(Lcom/prisatix/android/agent/LcAction;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null action is passed to Java as a null reference. Otherwise the action's
				// existing JNI handle is passed.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='cleanUpDisplay' and count(parameter)=1 and parameter[1][@type='com.prisatix.android.agent.LcAction']]"
		[global::Android.Runtime.Register ("cleanUpDisplay", "(Lcom/prisatix/android/agent/LcAction;)V", "")]
		public unsafe void CleanUpDisplay (global::EvnoVia.LcAction? p0)
		{
			const string __id = "cleanUpDisplay.(Lcom/prisatix/android/agent/LcAction;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Same argument handling as CleanUpAppStart, forwarded to cleanUpDisplay.
				__args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='forceCloseActiveActions' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("forceCloseActiveActions", "(Ljava/lang/String;)V", "")]
		public unsafe void ForceCloseActiveActions (string? p0)
		{
			const string __id = "forceCloseActiveActions.(Ljava/lang/String;)V";
			// Turns the .NET string into a Java string local reference before the call, because
			// JNI methods accept only Java objects.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_p0);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
				// Freed in finally so the local reference is released even when the Java call
				// throws. Without this, repeated calls on one thread would keep adding entries to
				// the local reference table.
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext']/method[@name='resetLifecycleData' and count(parameter)=0]"
		[global::Android.Runtime.Register ("resetLifecycleData", "()V", "")]
		public unsafe void ResetLifecycleData ()
		{
			const string __id = "resetLifecycleData.()V";
			try {
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Static and read-only, so one table per Java class is shared by every instance. The new
		/// modifier hides the base class's table, so lookups use this class's JNI name.
		/// </summary>
		internal static new readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/prisatix/android/app/LcContext", typeof (LcContext));

		/// <summary>
		/// Binds the nested Java class LcContext$AppStateTracker. It implements IAppStateListener,
		/// so an instance can be handed to LcUtility.RegisterAppStateListener.
		/// </summary>
		[global::Android.Runtime.Register ("com/prisatix/android/app/LcContext$AppStateTracker", DoNotGenerateAcw=true)]
		public class AppStateTracker : global::Java.Lang.Object, global::EvnoVia.Intf.IAppStateListener {
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Protected, so only the runtime and subclasses can wrap an existing Java reference as
			/// this type.
			/// </summary>
			protected AppStateTracker (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Cached delegate for the native onAppGoesBg callback. It is built once and then
			/// reused on every registration.
			/// </summary>
			static Delegate? cb_onAppGoesBg;
#pragma warning disable 0169
			/// <summary>
			/// Named as the connector in the Register attribute on OnAppGoesBg. The runtime calls
			/// it while binding native methods and receives the delegate that Java will invoke.
			/// </summary>
			static Delegate GetOnAppGoesBgHandler ()
			{
				// Created only on the first request. Wrapping with JNINativeWrapper lets the
				// runtime handle managed exceptions instead of letting them cross the JNI boundary
				// unhandled.
				if (cb_onAppGoesBg == null)
					cb_onAppGoesBg = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnAppGoesBg);
				return cb_onAppGoesBg;
			}

			/// <summary>
			/// Entry point that Java calls: jnienv is the JNI environment and native__this is the
			/// Java object receiving the call.
			/// </summary>
			static void n_OnAppGoesBg (IntPtr jnienv, IntPtr native__this)
			{
				// DoNotTransfer is used because the reference belongs to the Java caller. The
				// lookup returns the managed peer bound to that Java object.
				global::EvnoVia.App.LcContext.AppStateTracker __this = global::Java.Lang.Object.GetObject<global::EvnoVia.App.LcContext.AppStateTracker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// A virtual call, so a managed override of OnAppGoesBg is the code that runs.
				__this.OnAppGoesBg ();
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext.AppStateTracker']/method[@name='onAppGoesBg' and count(parameter)=0]"
			[global::Android.Runtime.Register ("onAppGoesBg", "()V", "GetOnAppGoesBgHandler")]
			public virtual unsafe void OnAppGoesBg ()
			{
				const string __id = "onAppGoesBg.()V";
				try {
					// InvokeVirtualVoidMethod calls non-virtually when this is a managed subclass.
					// That way, base.OnAppGoesBg() inside an override reaches the Java
					// implementation instead of looping back through n_OnAppGoesBg.
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
				} finally {
				}
			}

			/// <summary>
			/// Same cached-delegate pattern as the background callback, here for onAppGoesFg.
			/// </summary>
			static Delegate? cb_onAppGoesFg;
#pragma warning disable 0169
			static Delegate GetOnAppGoesFgHandler ()
			{
				if (cb_onAppGoesFg == null)
					cb_onAppGoesFg = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnAppGoesFg);
				return cb_onAppGoesFg;
			}

			static void n_OnAppGoesFg (IntPtr jnienv, IntPtr native__this)
			{
				// Looks up the managed peer without taking over the caller's reference, then
				// dispatches to the overridable OnAppGoesFg.
				global::EvnoVia.App.LcContext.AppStateTracker __this = global::Java.Lang.Object.GetObject<global::EvnoVia.App.LcContext.AppStateTracker> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.OnAppGoesFg ();
			}
#pragma warning restore 0169

			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcContext.AppStateTracker']/method[@name='onAppGoesFg' and count(parameter)=0]"
			[global::Android.Runtime.Register ("onAppGoesFg", "()V", "GetOnAppGoesFgHandler")]
			public virtual unsafe void OnAppGoesFg ()
			{
				const string __id = "onAppGoesFg.()V";
				try {
					// Dispatches the same way as OnAppGoesBg, so an override calling the base
					// method reaches the Java onAppGoesFg.
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
				} finally {
				}
			}

			/// <summary>
			/// Keyed by the nested class's JNI name, which joins the outer and inner class names
			/// with $.
			/// </summary>
			internal static new readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/prisatix/android/app/LcContext$AppStateTracker", typeof (AppStateTracker));
		}
	}

	/// <summary>
	/// Binds the Java LcUtility class. It is reached through Instance and only wraps references
	/// that Java returns, since it has no public constructor.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/app/LcUtility", DoNotGenerateAcw=true)]
	public sealed class LcUtility : global::Java.Lang.Object {
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		internal LcUtility (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public unsafe string? CurrentActivityName {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcUtility']/method[@name='getCurrentActivityName' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getCurrentActivityName", "()Ljava/lang/String;", "GetGetCurrentActivityNameHandler")]
			get {
				const string __id = "getCurrentActivityName.()Ljava/lang/String;";
				try {
					var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
					// GetString converts the Java string to a .NET string and frees the local
					// reference. A null Java result comes back as null.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		public static unsafe global::EvnoVia.App.LcUtility Instance {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcUtility']/method[@name='getInstance' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getInstance", "()Lcom/prisatix/android/app/LcUtility;", "GetGetInstanceHandler")]
			get {
				const string __id = "getInstance.()Lcom/prisatix/android/app/LcUtility;";
				try {
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					// Wraps the returned local reference as an LcUtility peer, which takes
					// ownership of it.
					return global::Java.Lang.Object.GetObject<global::EvnoVia.App.LcUtility> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
				}
			}
		}

		public unsafe string? PreviousActivityName {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcUtility']/method[@name='getPreviousActivityName' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getPreviousActivityName", "()Ljava/lang/String;", "GetGetPreviousActivityNameHandler")]
			get {
				const string __id = "getPreviousActivityName.()Ljava/lang/String;";
				try {
					var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
					// Same conversion as CurrentActivityName, here for the value
					// getPreviousActivityName returns.
					return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.app']/class[@name='LcUtility']/method[@name='registerAppStateListener' and count(parameter)=1 and parameter[1][@type='com.prisatix.android.agent.intf.AppStateListener']]"
		[global::Android.Runtime.Register ("registerAppStateListener", "(Lcom/prisatix/android/agent/intf/AppStateListener;)V", "")]
		public unsafe void RegisterAppStateListener (global::EvnoVia.Intf.IAppStateListener? p0)
		{
			const string __id = "registerAppStateListener.(Lcom/prisatix/android/agent/intf/AppStateListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The listener must derive from Java.Lang.Object, as LcContext.AppStateTracker
				// does. Any other implementation of the interface fails this cast with
				// InvalidCastException.
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
			}
		}

		internal static new readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/prisatix/android/app/LcUtility", typeof (LcUtility));
	}

	/// <summary>
	/// Abstract managed base for activities. It binds the Java ListActivity, which in turn derives
	/// from the platform ListActivity.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/app/ListActivity", DoNotGenerateAcw=true)]
	public abstract class ListActivity : global::Android.App.ListActivity {
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected ListActivity (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Creates the Java object through its no-argument constructor, following the same
		/// allocate, bind and construct steps as the LcContext constructor.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe ListActivity ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when the managed object is already bound, as when Java created the
			// activity itself.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// The ()V signature takes no arguments, so null replaces the argument buffer here
				// and in FinishCreateInstance.
				var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		internal static new readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/prisatix/android/app/ListActivity", typeof (ListActivity));
	}

	/// <summary>
	/// Registered under the same Java name as ListActivity. As a concrete type, it gives the
	/// runtime something to instantiate when wrapping Java instances of the abstract class.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/app/ListActivity", DoNotGenerateAcw=true)]
	internal class ListActivityInvoker : ListActivity {
		/// <summary>
		/// Public so the runtime can wrap an existing Java reference, with transfer saying who owns
		/// it.
		/// </summary>
		public ListActivityInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (handle, transfer) {}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Uses the plain JniPeerMembers type rather than XAPeerMembers, keyed by the same Java
		/// class name but tied to the invoker type.
		/// </summary>
		internal static new readonly global::Java.Interop.JniPeerMembers _members = new global::Java.Interop.JniPeerMembers ("com/prisatix/android/app/ListActivity", typeof (ListActivityInvoker));
	}
}
