/*
 * Declares .NET interfaces for Java interfaces in the com/prisatix/android/agent packages:
 * actions, segments, communication problems, crashes, app state changes and action leave events.
 * Each Register attribute pairs a Java method name and JNI signature with a connector that names a
 * handler method on an invoker type in the named assembly. The runtime uses the invoker to call
 * Java implementations and the handler to route Java calls into managed ones. IAppStateListener is
 * the interface that LcContext.AppStateTracker implements and LcUtility.RegisterAppStateListener
 * accepts.
 */
namespace EvnoVia {
	/// <summary>
	/// Maps to the Java interface DTXAction. Its report, leave and tag calls each return an int
	/// produced by the Java implementation.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/agent/DTXAction", "", "EvnoVia.IDTXActionInvoker")]
	public interface IDTXAction : global::Android.Runtime.IJavaObject, global::System.IDisposable {
		/// <summary>
		/// Marked deprecated, so calls to EndVisit are flagged at build time. The Java method takes
		/// no arguments and returns an int.
		/// </summary>
		[global::Android.Runtime.Register ("endVisit", "()I", "GetEndVisitHandler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		[global::System.Obsolete (@"deprecated")]
		int EndVisit ();

		/// <summary>
		/// Read-only in both languages: only the Java getter getRequestTag is mapped, so
		/// implementations supply only get.
		/// </summary>
		string? RequestTag {
			[global::Android.Runtime.Register ("getRequestTag", "()Ljava/lang/String;", "GetGetRequestTagHandler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
			get;
		}

		/// <summary>
		/// Also maps only a getter, getRequestTagHeader, returning a Java string that may be null.
		/// </summary>
		string? RequestTagHeader {
			[global::Android.Runtime.Register ("getRequestTagHeader", "()Ljava/lang/String;", "GetGetRequestTagHeaderHandler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
			get;
		}

		/// <summary>
		/// A no-argument call whose int result comes straight from the Java leaveAction.
		/// </summary>
		[global::Android.Runtime.Register ("leaveAction", "()I", "GetLeaveActionHandler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		int LeaveAction ();

		/// <summary>
		/// Both overloads share the Java name reportError and differ only by JNI signature: this
		/// one takes an int as its second argument.
		/// </summary>
		[global::Android.Runtime.Register ("reportError", "(Ljava/lang/String;I)I", "GetReportError_Ljava_lang_String_IHandler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		int ReportError (string? p0, int p1);

		/// <summary>
		/// This reportError overload takes a Java Throwable rather than a .NET exception, so a .NET
		/// exception must first be turned into a Throwable.
		/// </summary>
		[global::Android.Runtime.Register ("reportError", "(Ljava/lang/String;Ljava/lang/Throwable;)I", "GetReportError_Ljava_lang_String_Ljava_lang_Throwable_Handler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		int ReportError (string? p0, global::Java.Lang.Throwable? p1);

		/// <summary>
		/// Takes a single Java string and returns the int from reportEvent.
		/// </summary>
		[global::Android.Runtime.Register ("reportEvent", "(Ljava/lang/String;)I", "GetReportEvent_Ljava_lang_String_Handler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		int ReportEvent (string? p0);

		[global::Android.Runtime.Register ("reportValue", "(Ljava/lang/String;D)I", "GetReportValue_Ljava_lang_String_DHandler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		int ReportValue (string? p0, double p1);

		[global::Android.Runtime.Register ("reportValue", "(Ljava/lang/String;I)I", "GetReportValue_Ljava_lang_String_IHandler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		int ReportValue (string? p0, int p1);

		/// <summary>
		/// Picked whenever the second argument is a string, including a null typed as string.
		/// </summary>
		[global::Android.Runtime.Register ("reportValue", "(Ljava/lang/String;Ljava/lang/String;)I", "GetReportValue_Ljava_lang_String_Ljava_lang_String_Handler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		int ReportValue (string? p0, string? p1);

		/// <summary>
		/// Takes a Java HttpURLConnection, not a .NET HTTP type.
		/// </summary>
		[global::Android.Runtime.Register ("tagRequest", "(Ljava/net/HttpURLConnection;)I", "GetTagRequest_Ljava_net_HttpURLConnection_Handler:EvnoVia.IDTXActionInvoker, Prisatix.OneAgent.Android")]
		int TagRequest (global::Java.Net.HttpURLConnection? p0);

	}

	/// <summary>
	/// Maps the Java Segment interface, which has a single method.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/agent/Segment", "", "EvnoVia.ISegmentInvoker")]
	public interface ISegment : global::Android.Runtime.IJavaObject, global::System.IDisposable {
		/// <summary>
		/// Returns Java's StringBuilder wrapper rather than a .NET one; calling ToString on it
		/// produces a .NET string.
		/// </summary>
		[global::Android.Runtime.Register ("createEventData", "()Ljava/lang/StringBuilder;", "GetCreateEventDataHandler:EvnoVia.ISegmentInvoker, Prisatix.OneAgent.Android")]
		global::Java.Lang.StringBuilder? CreateEventData ();

	}
}

namespace EvnoVia.Comm {
	/// <summary>
	/// Maps CommunicationProblemListener. onError receives a Java Throwable, and onFailure receives
	/// an int followed by two Java strings, as its JNI signature
	/// (ILjava/lang/String;Ljava/lang/String;)V shows.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/agent/comm/CommunicationProblemListener", "", "EvnoVia.Comm.ICommunicationProblemListenerInvoker")]
	public interface ICommunicationProblemListener : global::Android.Runtime.IJavaObject, global::System.IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.agent.comm']/class[@name='CommunicationProblemListener']/method[@name='onError' and count(parameter)=1 and parameter[1][@type='java.lang.Throwable']]"
		[global::Android.Runtime.Register ("onError", "(Ljava/lang/Throwable;)V", "GetOnError_Ljava_lang_Throwable_Handler:EvnoVia.Comm.ICommunicationProblemListenerInvoker, Prisatix.OneAgent.Android")]
		void OnError (global::Java.Lang.Throwable? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.agent.comm']/class[@name='CommunicationProblemListener']/method[@name='onFailure' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("onFailure", "(ILjava/lang/String;Ljava/lang/String;)V", "GetOnFailure_ILjava_lang_String_Ljava_lang_String_Handler:EvnoVia.Comm.ICommunicationProblemListenerInvoker, Prisatix.OneAgent.Android")]
		void OnFailure (int p0, string? p1, string? p2);

	}
}

namespace EvnoVia.Crash {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.prisatix.android.agent.crash']/interface[@name='CrashListener']"
	[global::Android.Runtime.Register ("com/prisatix/android/agent/crash/CrashListener", "", "EvnoVia.Crash.ICrashListenerInvoker")]
	public interface ICrashListener : global::Android.Runtime.IJavaObject, global::System.IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.agent.crash']/interface[@name='CrashListener']/method[@name='notifyCrash' and count(parameter)=3 and parameter[1][@type='java.lang.Thread'] and parameter[2][@type='java.lang.Throwable'] and parameter[3][@type='long']]"
		[global::Android.Runtime.Register ("notifyCrash", "(Ljava/lang/Thread;Ljava/lang/Throwable;J)V", "GetNotifyCrash_Ljava_lang_Thread_Ljava_lang_Throwable_JHandler:EvnoVia.Crash.ICrashListenerInvoker, Prisatix.OneAgent.Android")]
		void NotifyCrash (global::Java.Lang.Thread? p0, global::Java.Lang.Throwable? p1, long p2);

	}
}

namespace EvnoVia.Intf {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.prisatix.android.agent.intf']/interface[@name='AppStateListener']"
	[global::Android.Runtime.Register ("com/prisatix/android/agent/intf/AppStateListener", "", "EvnoVia.Intf.IAppStateListenerInvoker")]
	public interface IAppStateListener : global::Android.Runtime.IJavaObject, global::System.IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.agent.intf']/interface[@name='AppStateListener']/method[@name='onAppGoesBg' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onAppGoesBg", "()V", "GetOnAppGoesBgHandler:EvnoVia.Intf.IAppStateListenerInvoker, Prisatix.OneAgent.Android")]
		void OnAppGoesBg ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.agent.intf']/interface[@name='AppStateListener']/method[@name='onAppGoesFg' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onAppGoesFg", "()V", "GetOnAppGoesFgHandler:EvnoVia.Intf.IAppStateListenerInvoker, Prisatix.OneAgent.Android")]
		void OnAppGoesFg ();

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.prisatix.android.agent.intf']/interface[@name='DTXActionListener']"
	[global::Android.Runtime.Register ("com/prisatix/android/agent/intf/DTXActionListener", "", "EvnoVia.Intf.IDTXActionListenerInvoker")]
	public interface IDTXActionListener : global::Android.Runtime.IJavaObject, global::System.IDisposable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.prisatix.android.agent.intf']/interface[@name='DTXActionListener']/method[@name='onLeaveAction' and count(parameter)=1 and parameter[1][@type='com.prisatix.android.agent.DTXActionImpl']]"
		[global::Android.Runtime.Register ("onLeaveAction", "(Lcom/prisatix/android/agent/DTXActionImpl;)V", "GetOnLeaveAction_Lcom_evnovia_agent_DTXActionImpl_Handler:EvnoVia.Intf.IDTXActionListenerInvoker, Prisatix.OneAgent.Android")]
		void OnLeaveAction (global::EvnoVia.DTXActionImpl? p0);

	}
}
