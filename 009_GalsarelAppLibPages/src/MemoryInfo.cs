/*
 * Derives used memory as TotalMemory minus FreeMemory and reports it as a fraction of the total or
 * the maximum; for example, 150 used of 200 gives 0.75.
 */
namespace Galsarel.App.LibPages
{
    public class MemoryInfo
    {
        public long FreeMemory { get; set; }

        public long MaxMemory { get; set; }

        public long TotalMemory { get; set; }

        public long UsedMemory { get { return TotalMemory - FreeMemory; } }

        public double HeapUsage()
        {
            return (double) UsedMemory / TotalMemory;
        }

        public double Usage()
        {
            return (double)UsedMemory / MaxMemory;
        }
    }
}
