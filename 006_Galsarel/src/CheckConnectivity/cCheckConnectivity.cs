/*
 * Abstract base that implements IcCheckConnectivity and adds checks for host reachability, DNS
 * resolution, Wi-Fi, roaming, soft-AP and 2.4 GHz networks, GPS state and a client handler. A
 * concrete platform subclass has to supply every one of these members.
 */
namespace CheckConnectivity
{
    using System.Threading.Tasks;

    public abstract class cCheckConnectivity : IcCheckConnectivity
    {
        /// <summary>
        /// Checks the service connection.
        /// </summary>
        /// <returns><c>true</c>, if connection exist, <c>false</c> otherwise.</returns>       
        abstract public Task<bool> CheckConnection();
        abstract public bool CheckRemoteHostStatus(string host) ;
        abstract public string ResolveDns(string host);   
        abstract public bool isWifiConnected() ;
        abstract public bool isRoamingConnected() ;
        abstract public bool IsSoftAPNetwork(string ssid);
        abstract public bool Is24GHzNetwork();
        abstract public bool isGpsEnabled();
        abstract public object SetClientHandler();
    }

}
