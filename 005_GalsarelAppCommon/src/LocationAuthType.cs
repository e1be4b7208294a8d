/*
 * Names the location permission levels: unknown, while in use, always or never.
 */
namespace Galsarel.App.Common
{
    public enum LocationAuthType
    {
        Unknown,
        WhenInUse,
        Always,
        Never
    }
}
