// Part of the stand-in for Android: the host's part, what Android does to start an app and no more. It
// loads the app's assembly, gives the process the app's context and private folder, creates the
// launcher activity ([Activity(MainLauncher = true)]), takes it through OnCreate, OnStart and OnResume,
// and runs the main thread's loop until it is told to stop (Stop, SIGTERM, Ctrl+C).
//
//     dotnet run --project stubs/Android -- path/to/the/app.dll
//
// Tests can start the app in-process with Launch (inline: no main loop) or Run (on a thread of theirs).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.Runtime
{
    public static class Program
    {
        // The activity the host started, while it runs.
        public static Activity Activity { get; private set; }

        // The app's dependencies come from its own folder, as its deps file lists them.
        public static void Main(string[] args)
        {
            var path = Path.GetFullPath(args[0]);
            var resolver = new AssemblyDependencyResolver(path);
            AssemblyLoadContext.Default.Resolving += (context, name) => resolver.ResolveAssemblyToPath(name) is string dependency ? context.LoadFromAssemblyPath(dependency) : null;
            Run(AssemblyLoadContext.Default.LoadFromAssemblyPath(path));
        }

        // Makes the calling thread the main thread, starts the app on it and runs its loop until Stop.
        public static void Run(Assembly app)
        {
            Looper.PrepareMainLooper();
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
            Looper.Main.Post(() => Launch(app));
            Looper.Loop();
        }

        static void OnSignal(PosixSignalContext context)
        {
            context.Cancel = true;
            Stop();
        }

        // Starts the app on the calling thread and returns its launcher activity, resumed. The app's
        // private folder (Environment.SpecialFolder.Personal, which .NET on Linux reads from
        // XDG_DOCUMENTS_DIR) is its folder of the run, HeadlessPlatform.AppDirectory.
        public static Activity Launch(Assembly app)
        {
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No activity of " + app.GetName().Name + " has [Activity(MainLauncher = true)].");
            Application.App = app;
            Application.Package = launcher.Namespace;
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", HeadlessPlatform.AppDirectory);
            Activity = (Activity)Activator.CreateInstance(launcher);
            Activity.OnCreate(null);
            Activity.OnStart();
            Activity.OnResume();
            return Activity;
        }

        // The app leaves the screen (OnPause, OnStop, and OnDestroy when it finished itself) and the
        // main loop ends; without a main loop, at once.
        public static void Stop() => Looper.OnMainThread(() =>
        {
            var activity = Activity;
            Activity = null;
            if (activity != null)
            {
                activity.OnPause();
                activity.OnStop();
                if (activity.IsFinishing)
                {
                    activity.OnDestroy();
                }
            }
            Looper.Main?.Quit();
        });
    }
}
