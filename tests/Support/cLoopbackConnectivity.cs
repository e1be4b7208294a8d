// Stands in for the phone's connectivity service (019 CheckConnectivity) in tests: the network is
// up and requests go through a plain handler, so cClientREST reaches the stand-ins on 127.0.0.1.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Galsarel.Tests
{
    public class cLoopbackConnectivity : CheckConnectivity.cCheckConnectivity
    {
        public override Task<bool> CheckConnection() => Task.FromResult(true);
        public override object SetClientHandler() => new HttpClientHandler();
        public override bool CheckRemoteHostStatus(string host) => throw new NotSupportedException();
        public override string ResolveDns(string host) => throw new NotSupportedException();
        public override bool isWifiConnected() => throw new NotSupportedException();
        public override bool isRoamingConnected() => throw new NotSupportedException();
        public override bool IsSoftAPNetwork(string ssid) => throw new NotSupportedException();
        public override bool Is24GHzNetwork() => throw new NotSupportedException();
        public override bool isGpsEnabled() => throw new NotSupportedException();
    }
}
