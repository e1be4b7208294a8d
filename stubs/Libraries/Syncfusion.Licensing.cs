// Stand-in for the Syncfusion.Licensing package (not served): keeps the key it is given; it makes
// nothing valid.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static string registeredKey;

        public static void RegisterLicense(string licenseKey)
        {
            registeredKey = licenseKey;
        }
    }
}
