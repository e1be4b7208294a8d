namespace EvnoVia {
	/// <summary>
	/// Binding of the Java class com.prisatix.android.agent.LcAction, which the generated binding names
	/// (LcContext.CurrentAction, CleanUpAppStart, CleanUpDisplay) but does not hold.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/agent/LcAction", DoNotGenerateAcw=true)]
	public class LcAction : global::Java.Lang.Object {
	}
}
