/*
 * Network status values; only NotReachable is defined, with value 0.
 */
using System.Net.NetworkInformation;

namespace RESTsrv.Client
{
    public enum enNetworkStatusType
    {
        NotReachable,
    }
}
