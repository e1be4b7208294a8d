// Stand-in for the Zeroconf package (mDNS discovery). Runs reach no address but 127.0.0.1, so no mDNS
// query goes out and no host answers: a browse waits its scan time and finds nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zeroconf
{
    public interface IService
    {
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    public interface IZeroconfHost
    {
        string IPAddress { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    public static class ZeroconfResolver
    {
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, int retries, int retryDelayMilliseconds)
        {
            await Task.Delay(scanTime);
            return new IZeroconfHost[0];
        }
    }
}
