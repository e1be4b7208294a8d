// Stand-in for the Zeroconf package (mDNS discovery). Runs reach no address but 127.0.0.1, so no mDNS
// query goes out: the hosts that answer on the phone's network are those of the setting GALSAREL_MDNS_HOSTS
// (hosts separated by ';', each its address and its TXT record's key=value pairs separated by ',', e.g. a
// thermostat's "127.0.0.1,MAC=00-03-50-A0-00-01"); each offers the service browsed. Without it no host answers.
using System;
using System.Collections.Generic;
using System.Linq;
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
        class Service : IService
        {
            public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; set; }
        }

        class Host : IZeroconfHost
        {
            public string IPAddress { get; set; }
            public IReadOnlyDictionary<string, IService> Services { get; set; }
        }

        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, int retries, int retryDelayMilliseconds)
        {
            await Task.Delay(scanTime);
            return (Environment.GetEnvironmentVariable("GALSAREL_MDNS_HOSTS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(host => host.Split(','))
                .Select(fields => new Host
                {
                    IPAddress = fields[0],
                    Services = new Dictionary<string, IService>
                    {
                        { protocol, new Service { Properties = new[] { fields.Skip(1).Select(kv => kv.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv[1]) } } }
                    }
                }).ToList();
        }
    }
}
