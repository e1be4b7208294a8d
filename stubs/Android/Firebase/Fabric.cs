// Stand-in for Fabric and Crashlytics: crash reporting, which here reports to no one (no network).
namespace Fabric
{
    public class Kit : Java.Lang.Object
    {
    }

    public sealed class Fabric : Java.Lang.Object
    {
        static readonly Fabric fabric = new Fabric();

        public static Fabric With(Android.Content.Context context, params Kit[] kits) => fabric;
    }
}

namespace Crashlytics
{
    public sealed class Crashlytics : global::Fabric.Kit
    {
    }
}
