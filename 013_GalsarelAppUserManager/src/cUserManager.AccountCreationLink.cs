/*
 * Extends the user manager with three server-facing operations, each using a short-lived REST
 * client from InitClientRest that is released through CleanUpClientRest in a finally block.
 * OpenCROApp turns the app culture into a locale code and probes the localized account-creation
 * page, then an English fallback, with HEAD requests. It hands the first reachable URL to the app
 * through OnNotifyApp. SendOutThresholdAPI forwards a device threshold status and folds every
 * failure into ConnectivityError. LoginUser runs SendLoginRest and turns its result code into a
 * page action or an error label on the login page.
 */
using System;
using System.Collections.Generic;
using CheckConnectivity;
using RESTsrv.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Invitation;

//xamarin forms
using Xamarin.Forms;
using System.Net.Http;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.Common;

namespace Galsarel.App.UserManager
{
public partial class cUserManager
{
    #region "Events & Delegates"
    /// <summary>
    /// Handler shape for log output: a logging category plus its message text.
    /// </summary>
    public delegate void LogItEventHandler(cLogger.enLoggingType loggingType, string message);
    /// <summary>
    /// Params is passed by ref, so a handler may swap in a different dictionary and the raiser then
    /// sees that one.
    /// </summary>
    public delegate void NotifyAppEventHandler(enNotifyApp notifyAppType, ref Dictionary<string, object> Params);
    #endregion

    /// <summary>
    /// isFirstUrl picks between the client's two create-user URL templates, and a locale code fills
    /// the template's {0} placeholder. Any exception, including string.Format on a null template
    /// when no client was built, ends in the empty catch, so such failures produce no message.
    /// </summary>
    public async Task OpenCROApp(bool isFirstUrl = true)
    {
        RESTsrv.Client.cClientREST myclientRest = null;
        try
        {
            HttpResponseMessage response = new HttpResponseMessage();
            Dictionary<string, object> ContextParam = new Dictionary<string, object>();
            myclientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
            // The raw template is kept here so the English fallback can still be formatted from it
            // after url has been overwritten.
            var dealerUrl = isFirstUrl ? myclientRest?.GetCreateUserURL1 : myclientRest?.GetCreateUserURL2;
            var url = dealerUrl;
            var defaultCulture = _lcAppData.CurrentCulture;
            // Normalizes to underscore form: "it-IT" becomes "it_IT", while a culture without a
            // hyphen goes through AddRegion instead.
            var currentCulture = defaultCulture.Contains("-") ? _lcAppData.CurrentCulture.Replace("-", "_") : _lcAppData.CurrentCulture.AddRegion();

            // Both branches apply the same mapping, so the project number does not change which
            // locale is chosen.
            if (Common.Thermostat.Constants.ProjectNumber == "YOUR_PROJECT_NUMBER")
            {
                // These are substring matches taken in this order, and the first hit wins; for
                // example "fr_FR" fails it, cs, de, el and es, and then formats the URL with
                // "fr_FR". A culture matching none of the codes falls through to en_GB.
                if (currentCulture.Contains("it"))
                {
                    url = string.Format(url, "it_IT");
                }
                else if (currentCulture.Contains("cs"))
                {
                    url = string.Format(url, "cs_CZ");
                }
                else if (currentCulture.Contains("de"))
                {
                    url = string.Format(url, "de_DE");
                }
                else if (currentCulture.Contains("el"))
                {
                    url = string.Format(url, "el_GR");
                }
                else if (currentCulture.Contains("es"))
                {
                    url = string.Format(url, "es_ES");
                }
                else if (currentCulture.Contains("fr"))
                {
                    url = string.Format(url, "fr_FR");
                }
                else if (currentCulture.Contains("hu"))
                {
                    url = string.Format(url, "hu_HU");
                }
                else if (currentCulture.Contains("nl"))
                {
                    url = string.Format(url, "nl_NL");
                }
                else if (currentCulture.Contains("pt"))
                {
                    url = string.Format(url, "pt_PT");
                }
                else if (currentCulture.Contains("ro"))
                {
                    url = string.Format(url, "ro_RO");
                }
                else if (currentCulture.Contains("sk"))
                {
                    url = string.Format(url, "sk_SK");
                }
                else
                {
                    url = string.Format(url, "en_GB");
                }
            }
            else
            {
                // Same ordered substring mapping, with en_GB as the fallback.
                if (currentCulture.Contains("it"))
                {
                    url = string.Format(url, "it_IT");
                }
                else if (currentCulture.Contains("cs"))
                {
                    url = string.Format(url, "cs_CZ");
                }
                else if (currentCulture.Contains("de"))
                {
                    url = string.Format(url, "de_DE");
                }
                else if (currentCulture.Contains("el"))
                {
                    url = string.Format(url, "el_GR");
                }
                else if (currentCulture.Contains("es"))
                {
                    url = string.Format(url, "es_ES");
                }
                else if (currentCulture.Contains("fr"))
                {
                    url = string.Format(url, "fr_FR");
                }
                else if (currentCulture.Contains("hu"))
                {
                    url = string.Format(url, "hu_HU");
                }
                else if (currentCulture.Contains("nl"))
                {
                    url = string.Format(url, "nl_NL");
                }
                else if (currentCulture.Contains("pt"))
                {
                    url = string.Format(url, "pt_PT");
                }
                else if (currentCulture.Contains("ro"))
                {
                    url = string.Format(url, "ro_RO");
                }
                else if (currentCulture.Contains("sk"))
                {
                    url = string.Format(url, "sk_SK");
                }
                else
                {
                    url = string.Format(url, "en_GB");
                }
            }
            // Prepared up front as the English page to try when the localized one is not
            // reachable.
            var url2 = string.Format(dealerUrl, "en_GB");
            // The message handler comes from the platform CheckConnectivity service, and the
            // 30-second timeout bounds each probe.
            var cli = new HttpClient((HttpMessageHandler)DependencyService.Get<CheckConnectivity.cCheckConnectivity>().SetClientHandler());
            cli.Timeout = TimeSpan.FromSeconds(30);
            // A HEAD request checks that the page exists without downloading it; a non-success
            // status means this translation is treated as unavailable.
            response = await cli.SendAsync(new HttpRequestMessage(HttpMethod.Head, url));
            // check, otherwise it will go for the default one
            if (response.IsSuccessStatusCode == false)
            {
                var cli2 = new HttpClient((HttpMessageHandler)DependencyService.Get<CheckConnectivity.cCheckConnectivity>().SetClientHandler());
                cli2.Timeout = TimeSpan.FromSeconds(30);
                // The second probe, under the same 30-second limit, targets the English page.
                response = await cli2.SendAsync(new HttpRequestMessage(HttpMethod.Head, url2));
                if (response.IsSuccessStatusCode == false)
                {
                    // The error is shown only when the current page is a cPageMasterTypeContent;
                    // on any other page the failure passes without a message.
                    cPageMasterTypeContent myLoading = _lcCurrentPage as cPageMasterTypeContent;

                    if (myLoading != null)
                        myLoading.ShowError(AppResources.TRANSLATION_NOT_PRESENT, 4000);
                }
                else
                {
                    // The app receives the chosen URL under the key "URL2Start" together with the
                    // ThermostatURI notification.
                    ContextParam.Add("URL2Start", url2);
                    //manage the returned value
                    OnNotifyApp(enNotifyApp.ThermostatURI, ref ContextParam);
                }
            }
            else
            {
                // The localized page answered, so it is used and the English page is never
                // offered.
                ContextParam.Add("URL2Start", url);
                //manage the returned value
                OnNotifyApp(enNotifyApp.ThermostatURI, ref ContextParam);
            }
            ContextParam = null;
            url = null;
            url2 = null;
        }
        catch
        { }
        finally
        {
            // Runs on every path, including after the swallowed exception, so the client created
            // above is always released.
            CleanUpClientRest(ref myclientRest);
        }
    }

    /// <summary>
    /// Asks the server to record a device's out-of-threshold status for a plant, and returns only
    /// the server's result code.
    /// </summary>
    public async Task<RESTsrv.Client.cSendOutThresholdResult.enResultCode> SendOutThresholdAPI(int plantId, string deviceName, string devRegistrationId, bool isOutStatus)
    {
        try
        {
            RESTsrv.Client.cClientREST myclientRest = null;
            try
            {
                myclientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                // The result object is reduced to its ResultCode; the finally block still runs
                // before the value is returned.
                return (await myclientRest.SendOutThresholdRest(plantId, deviceName, devRegistrationId, isOutStatus)).ResultCode;
            }
            catch (Exception ex)
            {
                TraceIt("SendOutThresholdRest",
                    ex.Message,
                    cLogger.enLoggingType.Exception,
                    ex);
            }
            finally
            {
                CleanUpClientRest(ref myclientRest);
            }

            // Reached only when the call above threw, after the exception has been logged and the
            // client cleaned up.
            return RESTsrv.Client.cSendOutThresholdResult.enResultCode.ConnectivityError;
        }
        catch (Exception ex)
        {
            // The outer handler catches anything thrown outside the inner try, such as during
            // logging or cleanup, and reports the same ConnectivityError.
            TraceIt("SendOutThresholdRest",
                ex.Message,
                cLogger.enLoggingType.Exception,
                ex);
            return RESTsrv.Client.cSendOutThresholdResult.enResultCode.ConnectivityError;
        }
    }

    /// <summary>
    /// logout is passed unchanged to SendLoginRest; the server's code is returned whatever handling
    /// happens here.
    /// </summary>
    public async Task<cLoginResult.enResultCode> LoginUser(string user, string password, bool logout)
    {
        cLoginResult myResult = await SendLoginRest(user, password, logout);
        //showing the issue to the user
        switch (myResult.ResultCode)
        {
            // A plain OK needs no further action at this level.
            case cLoginResult.enResultCode.OK:
                break;

            //full service - you have to open CRO
            case cLoginResult.enResultCode.OK_ACTION_WIZARD_PROFILE_NOT_READ:
                // The wizard step is requested with an empty parameter dictionary, asking for the
                // profile to be loaded because the server had not read it yet.
                Dictionary<string, object> ContextParam = new Dictionary<string, object>();
                MyPage_FunctionResult(enPagesType.Login, enPageFunctionResult.ActWizard_ProfileToBeLoad, ContextParam);
                break;

            case cLoginResult.enResultCode.OK_ACTION_WIZARD_PROFILE_SYNCED:
                Dictionary<string, object> ContextParam1 = new Dictionary<string, object>();
                // A profile the server reports as already synced is signalled as
                // ActWizard_ProfileSyncedOK instead.
                MyPage_FunctionResult(enPagesType.Login, enPageFunctionResult.ActWizard_ProfileSyncedOK, ContextParam1);
                break;

            //InvalidPassword
            case cLoginResult.enResultCode.InvalidPassword:
                // Error feedback is written only if the login page is current; otherwise only the
                // code is returned.
                if (_lcCurrentPage as cLogin != null)
                {
                    var myPage = (cLogin)_lcCurrentPage;
                    // _currentErrString holds a resource key rather than display text, and it
                    // keeps that value after the call.
                    _currentErrString = "LOGIN_KO_InvalidPassword";
                    myPage.SetlblOpe(_currentErrString, null);
                }
                break;

            //DisabledUser
            case cLoginResult.enResultCode.DisabledUser:
                if (_lcCurrentPage as cLogin != null)
                {
                    var myPage = (cLogin)_lcCurrentPage;
                    // Message must be a JSON object. If RemainingMinutes is absent the token is
                    // null and prints as empty, and non-JSON text makes DeserializeObject throw
                    // out of this method, since no catch surrounds it.
                    JToken messageDeserialized = JsonConvert.DeserializeObject<JObject>(myResult.Message)["RemainingMinutes"];
                    _currentErrString = "LOGIN_KO_UserDisabled";
                    // Example: with RemainingMinutes 15 the text is "code:", then the enum's
                    // numeric value, then ",15".
                    string minutesLeft = $"code:{(int)myResult.ResultCode}" + $",{messageDeserialized}";
                    // The same text is kept in _currentTimeoutMessage so it outlives this call.
                    _currentTimeoutMessage = minutesLeft;
                    myPage.SetlblOpe(_currentErrString, minutesLeft);
                }
                break;

            default:
                break;
        }
        // Every branch, including default, reaches here with the server's code unchanged.
        return myResult.ResultCode;
    }
}
}
