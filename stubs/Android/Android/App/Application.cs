// Stand-in for Mono.Android's Android.App.Application: the app's own context, which the host creates
// when it starts the app (or which comes at first use, when code runs without the host). The app's
// package is the Java package of its launcher activity (its namespace); its version that of its assembly.
using System.Reflection;

namespace Android.App
{
    public class Application : Content.Context
    {
        static Content.Context context;

        // The app's assembly and package, set by the host.
        internal static Assembly App = Assembly.GetEntryAssembly();
        internal static string Package = App?.GetName().Name;

        public static Content.Context Context => context ??= new Application();
    }
}
