// Stand-in for Mono.Android's Android.OS.Looper: a thread's message loop. The main thread's looper is
// the app's main loop, which the host (Android.Runtime.Program) runs; while it runs, Forms'
// BeginInvokeOnMainThread and async continuations on the main thread come to it. Without it (tests
// inline), work for the main thread runs on the calling thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        static Looper current;

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread = Thread.CurrentThread;

        // The main thread's looper while the host runs the app.
        internal static Looper Main { get; private set; }

        internal static Looper Current => current;

        internal bool IsCurrentThread => thread == Thread.CurrentThread;

        public static void Prepare()
        {
            if (current != null)
            {
                throw new Java.Lang.Exception("java.lang.RuntimeException: Only one Looper may be created per thread");
            }
            current = new Looper();
        }

        internal static void PrepareMainLooper()
        {
            Prepare();
            Main = current;
        }

        // Runs the thread's messages until its looper quits; the main thread's with a
        // SynchronizationContext that posts to it.
        public static void Loop()
        {
            var looper = current ?? throw new Java.Lang.Exception("java.lang.RuntimeException: No Looper; Looper.prepare() wasn't called on this thread.");
            SynchronizationContext.SetSynchronizationContext(new LooperContext(looper));
            try
            {
                foreach (var action in looper.queue.GetConsumingEnumerable())
                {
                    action();
                }
            }
            finally
            {
                current = null;
                if (Main == looper)
                {
                    Main = null;
                }
            }
        }

        // A looper that has quit drops what is sent to it, as Android's does.
        internal void Post(Action action)
        {
            try
            {
                queue.Add(action);
            }
            catch (InvalidOperationException)
            {
            }
        }

        internal void Quit() => queue.CompleteAdding();

        // Work for the main thread: to the main loop while it runs, otherwise at once.
        internal static void OnMainThread(Action action)
        {
            var main = Main;
            if (main == null)
            {
                action();
            }
            else
            {
                main.Post(action);
            }
        }

        class LooperContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback callback, object state) => looper.Post(() => callback(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
