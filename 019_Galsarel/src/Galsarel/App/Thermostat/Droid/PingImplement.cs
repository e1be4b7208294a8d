/*
 * Reachability check that sends one ping to a host name or address and reports whether a reply
 * came back.
 */
using System.Net.NetworkInformation;
namespace Galsarel.App.Thermostat.Droid
{
    class PingImplement
    {
        public bool PingHost(string nameOrAddress)
        {
            bool pingable = false;
            Ping pinger = new Ping();

            try
            {
                PingReply reply = pinger.Send(nameOrAddress);
                // Timeouts and other non-Success replies give false, as does a caught
                // PingException.
                pingable = reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                // Discard PingExceptions and return false;
            }
            return pingable;
        }
    }
}
