/*
 * Lets shared code ask the platform whether the device uses 24-hour time.
 */
namespace Galsarel.App.Common
{
    public interface IDeviceUtils
    {
        bool Is24Hour();
    }
}
