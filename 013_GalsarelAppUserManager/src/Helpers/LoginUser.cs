/*
 * Makes server logins run one at a time by guarding them with a one-slot semaphore, and lets
 * callers that arrive during a running login reuse its result. Registered with the Xamarin.Forms
 * DependencyService, it calls the REST client's LoginUser with the current push token. It can also
 * report a forbidden or wrong-password answer through a callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RESTsrv.Client;
using Galsarel.App.Common;
using static RESTsrv.Client.cLoginResult;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.UserManager.Helpers.LoginUser))]

namespace Galsarel.App.UserManager.Helpers
{
public class LoginUser : ILoginUser
{
    /// <summary>
    /// Holds the last result, which callers queued behind a running login get back.
    /// </summary>
    private cLoginResult _loginResult;
    private readonly SemaphoreSlim _loginLock;
    /// <summary>
    /// True while a login holds the semaphore; it is read before waiting to decide whether to reuse
    /// the stored result.
    /// </summary>
    private bool _loginRunning;

    public LoginUser()
    {
        _loginLock = new SemaphoreSlim(1, 1);
    }

    public async Task<cLoginResult> TryLoginUser(string user, string password, cClientREST clientRest, bool checkUnauthorized = false, Action<bool> unauthorizedAction = null)
    {
        try
        {
            var loginRunningHelper = false;

            lock (_loginLock)
            {
                loginRunningHelper = _loginRunning;
            }

            await _loginLock.WaitAsync();

            lock (_loginLock)
            {
                _loginRunning = true;
            }

            // A caller that found a login already running returns that login's stored result once
            // it gets the slot, without contacting the server.
            if (loginRunningHelper)
            {
                return _loginResult;
            }

            _loginResult = await clientRest.LoginUser(user, password, cAppData.Instance.CurrentPushToken);

            if (checkUnauthorized)
            {
                if (_loginResult.ResultCode.Equals(enResultCode.Forbidden))
                {
                    // The callback gets true for Forbidden and false for InvalidPassword; any
                    // other code triggers no callback.
                    unauthorizedAction?.Invoke(true);
                }
                else if (_loginResult.ResultCode.Equals(enResultCode.InvalidPassword))
                {
                    unauthorizedAction?.Invoke(false);
                }
            }

            return _loginResult;
        }
        catch (Exception ex)
        {
            cLogger.TraceIt("TryLoginUser",
                $"Exception while loging in.",
                cLogger.enLoggingType.Exception,
                ex.Message);

            // The fallback is stored as well, so callers queued behind this failed login also
            // receive ConnectivityError.
            return _loginResult = new cLoginResult { ResultCode = enResultCode.ConnectivityError, Token = string.Empty };
        }
        finally
        {
            _loginLock.Release();

            lock (_loginLock)
            {
                _loginRunning = false;
            }
        }
    }
}
}
