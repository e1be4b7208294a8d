namespace EvnoVia {
	/// <summary>
	/// Binding of the Java class com.prisatix.android.agent.DTXActionImpl, which the generated binding names
	/// (IDTXActionListener.OnLeaveAction) but does not hold.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/agent/DTXActionImpl", DoNotGenerateAcw=true)]
	public class DTXActionImpl : global::Java.Lang.Object {
	}
}
