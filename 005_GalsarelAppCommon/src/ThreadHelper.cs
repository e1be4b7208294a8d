using System;

namespace Galsarel.App.Common
{
    /// <summary>
    /// Knows the app's main thread: the App records it at start, and code that touches pages asks
    /// whether it already runs there.
    /// </summary>
    public static class ThreadHelper
    {
        static int _mainThreadId;

        public static void Initialize(int mainThreadId)
        {
            _mainThreadId = mainThreadId;
        }

        public static bool IsOnMainThread => Environment.CurrentManagedThreadId == _mainThreadId;
    }

    /// <summary>
    /// The screen's density, set by the platform at start.
    /// </summary>
    public static class DensityHelper
    {
        public static float Density = 1;
    }
}
