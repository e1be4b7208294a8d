using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BrutalForceDriver
{
    /// <summary>
    /// The platform's side of the gateway discovery (the address range of the phone's network,
    /// the TCP probe on port 40000, mDNS, MD5), implemented by each head and fetched through
    /// DependencyService.
    /// </summary>
    public abstract class cBrutalForceDriver
    {
        public abstract ConcurrentQueue<string> CalculateRange();
        public abstract bool CleanUpLib();
        public abstract string MakeMD5(string input);
        public abstract string GetPhAddress(string address);
        public abstract bool TryConnect(string address, int timeout = 2000);
        public abstract int GetNumberOfCores();
        public abstract bool Ping(string address, int pingTimeout = 800);
        public abstract Dictionary<string, string> GetMDNS();
        public abstract Task<Dictionary<string, string>> FindMDNSAsync();

        /// <summary>
        /// The devices the running or last BrutalForceFindAllDevicesAsync found.
        /// </summary>
        public static int numberOfIpFound { get; set; }

        private CancellationTokenSource _findAll;

        /// <summary>
        /// Probes every address of the phone's network on the device port and counts those that
        /// answer in numberOfIpFound, until done or cancelled. The password is the one the devices
        /// found are logged in with afterwards.
        /// </summary>
        public Task BrutalForceFindAllDevicesAsync(string password)
        {
            _findAll = new CancellationTokenSource();
            CancellationToken token = _findAll.Token;
            return Task.Run(() =>
            {
                foreach (string address in CalculateRange())
                {
                    if (token.IsCancellationRequested)
                        return;
                    if (TryConnect(address))
                        numberOfIpFound++;
                }
            });
        }

        public Task CancellBrutalForceAsync()
        {
            AbortIt();
            return Task.CompletedTask;
        }

        public void AbortIt()
        {
            _findAll?.Cancel();
        }
    }
}
