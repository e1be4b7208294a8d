/*
 * Contract for a service whose GetInfo returns a MemoryInfo value.
 */
namespace Galsarel.App.LibPages
{
    public interface IMemoryService
    {
        MemoryInfo GetInfo();
    }
}
