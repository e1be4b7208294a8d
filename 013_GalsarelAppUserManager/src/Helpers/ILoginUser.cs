/*
 * Contract for logging in through a REST client, optionally reporting unauthorized answers through
 * a callback.
 */
using System;
using System.Threading.Tasks;
using RESTsrv.Client;

namespace Galsarel.App.UserManager.Helpers
{
public interface ILoginUser
{
    Task<cLoginResult> TryLoginUser(string user, string password, cClientREST clientRest, bool checkUnauthorized = false, Action<bool> unauthorizedAction = null);
}
}
