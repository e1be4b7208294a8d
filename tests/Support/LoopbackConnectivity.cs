using System.Net.Http;
using System.Threading.Tasks;
using CheckConnectivity;

namespace Galsarel.Tests
{
    /// <summary>The phone's connectivity for tests: a network that reaches 127.0.0.1.</summary>
    public class LoopbackConnectivity : cCheckConnectivity
    {
        public override Task<bool> CheckConnection() => Task.FromResult(true);
        public override bool CheckRemoteHostStatus(string host) => true;
        public override string ResolveDns(string host) => host;
        public override bool isWifiConnected() => true;
        public override bool isRoamingConnected() => false;
        public override bool IsSoftAPNetwork(string ssid) => false;
        public override bool Is24GHzNetwork() => true;
        public override bool isGpsEnabled() => false;
        public override object SetClientHandler() => new HttpClientHandler();
    }
}
