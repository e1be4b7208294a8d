using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galsarel.App.Common;
using RESTsrv.Client;

namespace Galsarel.App.UserManager
{
    public static class DevicesExtensions
    {
        /// <summary>
        /// Refreshes every device through its bound call, within timeoutMs: sucess when all of them
        /// answered sucess, errorWithException otherwise.
        /// </summary>
        public static async Task<cClientREST.enResultCode> AskFullInfoFromAllDevices(this List<DEVsInfo> devices, int timeoutMs, Action<cClientREST.enRefreshResult, object> onRefreshResult)
        {
            Task<cClientREST.enResultCode[]> asks = Task.WhenAll(devices.Select(device => device.RefreshData(device.DevId)));
            if (await Task.WhenAny(asks, Task.Delay(timeoutMs)) != asks)
                return cClientREST.enResultCode.errorWithException;
            return asks.Result.All(result => result == cClientREST.enResultCode.sucess) ? cClientREST.enResultCode.sucess : cClientREST.enResultCode.errorWithException;
        }
    }
}
