namespace EvnoVia.App {
	/// <summary>
	/// Binding of the Java class com.prisatix.android.app.LcCallbacks, which the generated binding names
	/// (LcContext.ActivityLcCallbacks) but does not hold.
	/// </summary>
	[global::Android.Runtime.Register ("com/prisatix/android/app/LcCallbacks", DoNotGenerateAcw=true)]
	public class LcCallbacks : global::Java.Lang.Object {
	}
}
