// Stand-in for Mono.Android's Android.OS.PowerManager and Process. The app is not exempt from battery
// optimisation (the user grants that in the settings page the app opens, which is only recorded
// here); wake locks are counted; a process is killed as .NET kills it.
namespace Android.OS
{
    public enum WakeLockFlags
    {
        Full = 0x1a
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        internal PowerManager()
        {
        }

        public bool IsIgnoringBatteryOptimizations(string packageName) => false;

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public sealed class WakeLock : Java.Lang.Object
        {
            int count;

            internal WakeLock()
            {
            }

            public bool IsHeld => count > 0;

            public void Acquire() => count++;

            public void Release() => count--;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid) => System.Diagnostics.Process.GetProcessById(pid).Kill();
    }
}
