// Stand-in for Mono.Android's Android.OS.HandlerThread: a thread that runs its own looper until it quits.
using System.Threading;

namespace Android.OS
{
    public class HandlerThread : Java.Lang.Object
    {
        readonly string name;
        readonly ManualResetEventSlim ready = new ManualResetEventSlim();
        Looper looper;

        public HandlerThread(string name)
        {
            this.name = name;
        }

        // Its looper, once the thread has started.
        public Looper Looper
        {
            get
            {
                ready.Wait();
                return looper;
            }
        }

        public void Start()
        {
            new Thread(() =>
            {
                Looper.Prepare();
                looper = Looper.Current;
                ready.Set();
                Looper.Loop();
            }) { IsBackground = true, Name = name }.Start();
        }

        // What is already queued runs, then the loop ends.
        public bool QuitSafely()
        {
            Looper.Quit();
            return true;
        }

        // Android drops what is queued; here it runs, as a quit looper takes nothing new.
        public bool Quit() => QuitSafely();
    }
}
