/*
 * Wraps a REST back end for plant, gateway, user, invitation and notification data. Most public
 * methods build either a URL from UrlConstants or a string dictionary, then call one of the
 * inherited PostAsync, PutAsync, GetAsync or DeleteAsync helpers. They turn the HTTP status code,
 * or a null or failed reply, into a method-specific enum or result object. Several calls first ask
 * the platform connectivity service whether the network is up, so they can tell
 * ConnectionUnavailable apart from ServiceUnavailable. LoginUser shares a disabled-user timestamp
 * and mail with other code through static NotManagedFields fields, and SetLogging points the
 * static cLogger at one instance.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;
using Galsarel.App.Common.Thermostat;
using Xamarin.Forms;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    /// <summary>
    /// Every request goes through the cHttpClient that the constructor hands to the base class, so
    /// the project name, token and accept-language given at construction apply to every call on
    /// this instance. Most results come from casting the raw status code to an enum. A code with no
    /// matching member, such as 404 where only 200, 400, 401 and 503 are named, comes back as an
    /// unnamed value with that number.
    /// </summary>
    public class cClientREST : cWebClientBase
    {
        /// <summary>
        /// Default class constructor
        /// </summary>
        public cClientREST() : base(new cHttpClient(null, null, null))
        {

        }

        /// <summary>
        /// Passes an empty token, where the default constructor passes null. Auth is still never
        /// assigned here, so it reads null even though the HTTP client got "".
        /// </summary>
        public cClientREST(string Prj_Name) : base(new cHttpClient(Prj_Name, "", null))
        {

        }

		/// <summary>
		/// Both the HTTP client and Auth see the same token string. Auth only reports it and does
		/// not feed it back into requests.
		/// </summary>
		public cClientREST(string Prj_Name, string AuthToken) : base(new cHttpClient(Prj_Name, AuthToken, null))
		{
            // Only the two constructors that take a token set this field. With the other two, Auth
            // returns null.
            _auth = AuthToken;
        }

        public cClientREST(string Prj_Name, string AuthToken, string AcceptLanguage) : base(new cHttpClient(Prj_Name, AuthToken, AcceptLanguage))
        {
            _auth = AuthToken;
        }

		/// <summary>
		/// Backing store for Auth. Nothing in this class changes it after construction.
		/// </summary>
		private string _auth;

		/// <summary>
		/// Dispose customizedHttpClient.
		/// </summary>
		public void Dispose()
		{
			// Disposes the HttpClient held by the base class's customClient. Any request made on
			// this instance afterwards uses a disposed HttpClient, which HttpClient rejects with
			// ObjectDisposedException.
			customClient.CustomizedHttpClient.Dispose();
		}
        
        /// <summary>
        /// Read-only view of the token captured at construction. It is null unless a token
        /// constructor was used.
        /// </summary>
        public string Auth
        {
            get { return _auth; }
        }
                
        /// <summary>
        /// Starts as an empty string. It is plain storage: the property below does nothing more
        /// than read and write it.
        /// </summary>
        private string _LogPath = "";
        
        /// <summary>
        /// Get or set current log path
        /// </summary>
        public string LogPath
        {
            get { return _LogPath; }
            set { _LogPath = value; }
        }

        /// <summary>
        /// These three getters hand callers the raw user-creation and contract-version URL
        /// templates. GetContractVersion below formats the version template itself, with a locale
        /// argument.
        /// </summary>
        public string GetCreateUserURL1
        {
            get { return UrlConstants.URL_CreateUserURL1; }
        }

        public string GetCreateUserURL2
        {
            get { return UrlConstants.URL_CreateUserURL2; }
        }

        public string GetCreateUserURL_version
        {
            get { return UrlConstants.URL_CreateUserURL_version; }
        }

        /// <summary>
        /// Held here, but it reaches the static logger only when SetLogging copies it. A later
        /// change to Logging has no effect until SetLogging is called again.
        /// </summary>
        private enLogging _Logging;
        public enLogging Logging
        {
            get { return _Logging; }
            set { _Logging = value; }
        }

        /// <summary>
        /// Static because resolveDns is static and needs a prefix for its log tags. The instance
        /// methods pass bare method names to cLogger instead.
        /// </summary>
        private static string _className = "cClientREST";

        /// <summary>
        /// Call this after setting Logging. It copies the current value into the static cLogger and
        /// registers this instance there. The last instance to call it wins for every logger user.
        /// </summary>
        public void SetLogging()
        {
            cLogger.Logging = _Logging;
            cLogger.ClientREST = this;
        }

        /// <summary>
        /// Static, so it can run before any client exists. It only acts when the device is online
        /// and the configured API URL begins with an http or https "www" host. In that case it
        /// resolves two fixed hosts through the platform connectivity service and reconfigures the
        /// API URLs on the UI thread. Every exception is logged and swallowed, so callers get a
        /// completed task either way.
        /// </summary>
        public static async Task resolveDns()
        {
            try
            {

                // When offline the method ends here silently: no log line and no URL change.
                bool connected = await DependencyService.Get<CheckConnectivity.cCheckConnectivity>().CheckConnection();
                if(connected)
                {
                    // StartsWith is case-sensitive here, so an API URL written with capital
                    // letters skips DNS resolution entirely.
                    if (Constants.ApiUrl.StartsWith("https://www") || Constants.ApiUrl.StartsWith("http://www"))
                    {
                        cLogger.LogInfo(_className + ".resolveDns", "Start resolve DNS...");

                        // Only the result of this first lookup decides whether the URLs are reset.
                        // The second lookup's return value is discarded.
                        string url = DependencyService.Get<CheckConnectivity.cCheckConnectivity>().ResolveDns("https://www.service-portal.example");
                        // Resolved only for its effect in the connectivity service. Its return
                        // value is not read, and a failure here throws into the catch below, just
                        // as a failure in the first lookup does.
                        DependencyService.Get<CheckConnectivity.cCheckConnectivity>().ResolveDns("tcp://mqtt.messaging.example");
                        cLogger.LogInfo(_className + ".resolveDns", "DNS resolved: " + url); 

                        // An empty result means the lookup failed or returned nothing, and the URL
                        // constants are left as they were. A null result also passes this test,
                        // because null != "" is true.
                        if (url != "")
                        { 
                            // Marshalled to the UI thread because SetApiUrlsAndConstants changes
                            // app-wide constants that UI code reads. The method does not wait for
                            // it: the returned task can complete before the constants change.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Utils.SetApiUrlsAndConstants(NotManagedFields.portal.ToString());
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the message text, not the exception object, unlike the instance
                // methods that pass ex to LogError.
                cLogger.LogError(_className + ".resolveDns", "DNS not resolved: " + ex.Message);
            }               
        }

        /// <summary>
        /// Reduces the connectivity service's boolean to the two-value enum that LoginUser,
        /// SaveUserGeolocalizedRest, SendOutThresholdRest, ResetPwd, ChangePwd and DeleteUser
        /// compare against. Only WebException is caught. Any other exception from the service
        /// propagates into the caller.
        /// </summary>
        public async Task<Constants.enCheckConnection> CheckInternetConnection()
        {
            try
            {
                bool connected = await DependencyService.Get<CheckConnectivity.cCheckConnectivity>().CheckConnection();
                return connected ? Constants.enCheckConnection.InternetOk : Constants.enCheckConnection.InternetUnavailable;
            }
            catch (WebException)
            {
                // WebException means the WAN isn't available.
                return Constants.enCheckConnection.InternetUnavailable;
            }
        }

        /// <summary>
        /// Completion callback in the HttpWebRequest Begin/End pattern; the request travels in
        /// AsyncState. The response body is read to the end and thrown away. webAlive becomes true
        /// only if the request reports a response, and mre is then signalled. Any exception is
        /// swallowed before mre.Set runs, so a waiter on mre stays blocked on that path.
        /// </summary>
        private void ResponseCallback(IAsyncResult result)
        {
            try
            {
                // Cleared first so that a failing EndGetResponse leaves the flag false rather than
                // holding a value from an earlier call.
                webAlive = false;
                HttpWebRequest req = (HttpWebRequest)result.AsyncState;
                using (Stream str = req.EndGetResponse(result).GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(str))
                    {
                        sr.ReadToEnd();
                    }
                }

                // HaveResponse is checked after the stream is drained, so webAlive reflects a
                // response that was fully read.
                if (req.HaveResponse)
                    webAlive = true;
                mre.Set();
            }
            catch (Exception)
            {
            }            
        }

        /// <summary>
        /// Created unsignalled and never reset in this class. After one successful callback it
        /// stays set, and later waits return at once.
        /// </summary>
        ManualResetEvent mre = new ManualResetEvent(false);
        private bool webAlive;

        /// <summary>
        /// RestService handling LoginUser: POST username, pwd, appVersion, brand and registrationId
        /// </summary>
        /// <param name="UserName">Username</param>
        /// <param name="Password">User Password</param>
        /// <param name="CurrentPushToken">Current token for notifications</param>
        /// <returns>cLoginResult</returns>
        public async Task<cLoginResult> LoginUser(string UserName, string Password, string CurrentPushToken)
        {
            try
            {
                //if user is disabled then skip login till timestamp
                if (UserName == NotManagedFields.disabledUserMail)
                {
                    // TotalMinutes is truncated toward zero by the int cast. With the lock ending
                    // 30.7 minutes from now the value is 30. With 0.9 minutes left it is 0, the
                    // check below fails, and a real login is attempted even though the server may
                    // still refuse.
                    int remainMinutes = (int)(NotManagedFields.disabledUserTstamp - DateTime.Now).TotalMinutes;
                    if (remainMinutes > 0)
                    {
                        // Builds the same JSON shape the server returns for a disabled user, so
                        // callers and the log format at the end of the method see one format. With
                        // 30 minutes left the message is
                        // {"RemainingTries":0,"RemainingMinutes":30}.
                        string message = "{\"RemainingTries\":0,\"RemainingMinutes\":" + Math.Abs(remainMinutes).ToString() + "}";
                        cLoginResult res1 = new cLoginResult();
                        res1.ResultCode = cLoginResult.enResultCode.UserDisabled;
                        res1.Message = message;
                        cLogger.LogInfo("LoginUser", "Skip login until " + NotManagedFields.disabledUserTstamp.ToString() + " because of disabled user!");
                        return res1;
                    }
                }
            }
            catch(Exception ex)
            {
                cLogger.LogError("LoginUser", ex.Message, ex);
            }

			// Stays null when the connectivity check fails. The null test further down then picks
			// ConnectionUnavailable without a request ever being sent.
			cResultPostAsync ResultPostAsync = null;
            cLoginResult myLoginResult = new cLoginResult();
            try
            {
                Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

                keysAndValues.Add("username", UserName);
                keysAndValues.Add("pwd", Password);
                // The version string gets a fixed "legacy-" prefix. On Android this yields
                // "legacy-thermostat-android-" followed by Constants.AppVersion.
                keysAndValues.Add("appVersion", string.Format("{0}{1}", "legacy-", GetAppVersion()));
                // The brand field is chosen by an exact match of Constants.ProjectNumber against
                // one literal. Any other project number, including null, sends the second brand.
                if (Constants.ProjectNumber == "YOUR_GCM_PROJECT_NUMBER")
                    keysAndValues.Add("brand", "Calravia");
                else                
                    keysAndValues.Add("brand", "Calberix");
                // Only an empty token skips the key. A null token passes the test, because null !=
                // "", and is added with a null value, which Dictionary accepts.
                if (CurrentPushToken != "")
                    keysAndValues.Add("registrationId", CurrentPushToken);

                // Checked before posting, so an offline device is reported as
                // ConnectionUnavailable instead of waiting on a request timeout.
                Constants.enCheckConnection checkC = 
                    await CheckInternetConnection();
                if (checkC == Constants.enCheckConnection.InternetOk)
                {
                    cLogger.LogInfo("PushPlantData", "Check connection passed!");
                    // The log tag above reads "PushPlantData" although this is LoginUser. Search
                    // logs by that tag when tracing logins.
                    ResultPostAsync = await PostAsync(UrlConstants.URL_LoginUser,
                                                                        keysAndValues);
                }
                else
                {
                    cLogger.LogInfo("PushPlantData", "Check connection not passed!");
                }

                // A reply object with no HttpResponseMessage is treated like no reply at all, and
                // drops to the connectivity-based choice below.
                if (ResultPostAsync != null && ResultPostAsync.HttpResponseMessage != null)
                {
                    // The raw HTTP status is cast to cLoginResult.enResultCode. Only the codes
                    // named in the case labels are kept as they are. Every other status, even one
                    // that matches a member of that enum, goes to default.
                    switch ((cLoginResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode)
                    {
                        case cLoginResult.enResultCode.Logged:
                        case cLoginResult.enResultCode.LoggedPwdexpired:
                        case cLoginResult.enResultCode.LoggedContractExpired:                            
                            // The three logged-in codes all require an auth_token response header.
                            // HttpHeaders.GetValues throws InvalidOperationException when the
                            // header is absent, and only OperationCanceledException is caught
                            // below, so that exception reaches the caller.
                            string authToken = ResultPostAsync.HttpResponseMessage.Headers.GetValues("auth_token").FirstOrDefault();
                            myLoginResult.Token = authToken;
                            myLoginResult.ResultCode = (cLoginResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                            break;
                        case cLoginResult.enResultCode.Unauthourized:
                        case cLoginResult.enResultCode.InvalidPassword:
                        case cLoginResult.enResultCode.UserDisabled:
                            myLoginResult.ResultCode = (cLoginResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                            try
                            {
                                // The body is kept as Message for all three refusal codes, so the
                                // UI can show the server's text. ConfigureAwait(false) means the
                                // rest of this method can continue off the UI thread.
                                string message = await ResultPostAsync.HttpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                                myLoginResult.Message = message;
                                if (myLoginResult.ResultCode == cLoginResult.enResultCode.UserDisabled)
                                {
                                    var o = JsonConvert.DeserializeObject<JObject>(message);
                                    var rem = o["RemainingMinutes"];
                                    // Turns the server's RemainingMinutes into an absolute unlock
                                    // time. For a body holding "RemainingMinutes":15 the lock ends
                                    // 15 minutes from now. double.Parse follows the current
                                    // culture. A missing key gives a null token, and the resulting
                                    // exception is logged by the inner catch.
                                    NotManagedFields.disabledUserTstamp = System.DateTime.Now.AddMinutes(double.Parse(rem.ToString())); 
                                    // Stores the mail together with the timestamp so that the
                                    // early check at the top of the method matches only this user.
                                    // A login for another address clears nothing; it simply is not
                                    // blocked.
                                    NotManagedFields.disabledUserMail = UserName;
                                }
                                break;
                            }
                            catch (Exception ex)
                            {
                                cLogger.LogError("LoginUser", ex.Message, ex);
                                break;
                            }
                        // Any other status, for example 500, is reported as ServiceUnavailable.
                        // The "CheckServersServiceStatus" message is also sent with an
                        // empty-string sender, so every subscriber to that message on a string
                        // sender is notified.
                        default:
                            myLoginResult.ResultCode = cLoginResult.enResultCode.ServiceUnavailable;
                            MessagingCenter.Send<string>("", "CheckServersServiceStatus"); 
                            break;
                    }
                }
                else
                {
                    // No reply but a working connection means the server did not answer, so
                    // ServiceUnavailable. No reply because of a failed check means
                    // ConnectionUnavailable.
                    if (checkC == Constants.enCheckConnection.InternetOk)
                    {
                        myLoginResult.ResultCode = cLoginResult.enResultCode.ServiceUnavailable;
                    }
                    else
                    {
                        myLoginResult.ResultCode = cLoginResult.enResultCode.ConnectionUnavailable;                        
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // HttpClient reports a timeout as TaskCanceledException, which derives from
                // OperationCanceledException. A timeout therefore lands here, while other
                // exception types from PostAsync propagate.
                cLogger.LogError("LoginUser", ex.Message, ex);
                myLoginResult.ResultCode = cLoginResult.enResultCode.ServiceUnavailable;

            }

            String strLoginResult = myLoginResult.ResultCode.ToString();

            // For UserDisabled the log line pulls the minutes out of Message by splitting. This
            // requires a comma and then a colon in the body. For
            // {"RemainingTries":0,"RemainingMinutes":30} the part after the first comma is
            // "RemainingMinutes":30}, the text after its colon is 30}, and removing the brace
            // gives "UserDisabled (30 minutes)".
            if (myLoginResult.ResultCode == cLoginResult.enResultCode.UserDisabled)
                strLoginResult = string.Format("{0} ({1} minutes)", strLoginResult, myLoginResult.Message.Split(',')[1].Split(':')[1].Replace("}",""));
            
            cLogger.LogInfo("cClientREST.LoginUser", "LoginResult = " + strLoginResult);
            
            return myLoginResult;
        }

        /// <summary>
        /// Tags the version with the runtime platform. On iOS the result is "thermostat-ios-"
        /// followed by Constants.AppVersion. Any platform other than Android and iOS gets the
        /// untagged "thermostat-" form.
        /// </summary>
        private string GetAppVersion()
        {
            string appVersion = "";
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        appVersion = "thermostat-android-" + Constants.AppVersion;
                        break;
                    case Device.iOS:
                        appVersion = "thermostat-ios-" + Constants.AppVersion;
                        break;
                    default:
                        appVersion = "thermostat-" + Constants.AppVersion;
                        break;
                }
                return appVersion;
            }
            catch
            {
                appVersion = "thermostat";
                return appVersion;
            }
        }


        /// <summary>
        /// Posts an empty string body to the logout URL. No connectivity check is made first, so an
        /// offline device gets ServiceUnavailable from the catch or from a null reply.
        /// </summary>
        public async Task<enLogoutUserResult> LogoutUser()
        {
            try
            {
				cResultPostAsync ResultPostAsync = await PostAsync<String>
				  (UrlConstants.URL_LogoutUser, string.Empty);
                // Only the reply object is null-checked. If it holds no HttpResponseMessage,
                // reading StatusCode throws, and the catch below maps that to ServiceUnavailable
                // as well.
                if (ResultPostAsync != null)
                {
                    // 200 and 401 come back as named values. Every other status, such as 500,
                    // collapses to ServiceUnavailable.
                    switch ((enLogoutUserResult)ResultPostAsync.HttpResponseMessage.StatusCode)
                    {
                        case enLogoutUserResult.UnLogged:
                            return (enLogoutUserResult)ResultPostAsync.HttpResponseMessage.StatusCode;
                        case enLogoutUserResult.Unauthorized:
                            return enLogoutUserResult.Unauthorized;
                        default:
                            return enLogoutUserResult.ServiceUnavailable;
                    }
                }
                else
                {
                    return enLogoutUserResult.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("LogoutUser", ex.Message, ex);
                return enLogoutUserResult.ServiceUnavailable;
            }
        }

        /// <summary>
        /// Registers (POST) or updates (PUT) a geolocated device under a plant, both at the plant's
        /// devices URL. isOutStatus is passed as text, since SaveUserGeolocalized sends "1" or "0".
        /// The provider travels as its number: IOS is "1" and Android is "2".
        /// </summary>
        public async Task<cSaveUserGeolocalizedResult> SaveUserGeolocalizedRest(int plantId, string deviceName, string deviceDescription, string devRegistrationId, string isOutStatus , int devEnable, 
                                                                                   enProvider provider, bool isPut = false)
        {
            cSaveUserGeolocalizedResult mySaveUserGeolocalizedResult = new cSaveUserGeolocalizedResult();

            // Checked once for both branches. A WebException is already turned into
            // InternetUnavailable, but any other exception from the check escapes this method
            // before the try blocks.
            Constants.enCheckConnection checkC = await CheckInternetConnection();

            // The two branches differ in what they send and in how they read the reply. POST
            // always includes InOut and casts the status straight to the result enum. PUT includes
            // InOut only when it is not empty and maps the status through
            // enUpdateGeolocDeviceResult.
            if (!isPut)
            {
                cResultPostAsync ResultPostAsync = null;
                try
                {
					// The collection initializer calls Add for each pair, so all six keys are
					// present even when a value is empty or null.
					Dictionary<string, string> keysAndValues = new Dictionary<string, string>()
					
					{
						{"DeviceName", deviceName},
						{"DeviceDescription", deviceDescription},
						{"RegistrationId", devRegistrationId},
						{"Enable", devEnable.ToString()},
						{"InOut", isOutStatus},
						{"Provider", ((int)provider).ToString()}
					};

                    // When offline no request is sent. ResultPostAsync stays null, which selects
                    // ConnectionUnavailable below.
                    if (checkC == Constants.enCheckConnection.InternetOk)
                    {
                        string url = string.Format(UrlConstants.URL_GetDevices, plantId);
                        ResultPostAsync = await PostAsync(url, keysAndValues);
                    }
                    else
                    {
                        cLogger.LogInfo("SaveUserGeolocalizedRest", "Check connection not passed!");
                    }

                    if (ResultPostAsync != null && ResultPostAsync.HttpResponseMessage != null)
                    {
                        // Direct cast, so the caller sees the raw status number in the result
                        // enum, named or not. SaveUserGeolocalized counts it as success only when
                        // it equals the value of Ok.
                        mySaveUserGeolocalizedResult.ResultCode = (cSaveUserGeolocalizedResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                    }
                    else
                    {
                        if (checkC == Constants.enCheckConnection.InternetOk)
                        {
                            mySaveUserGeolocalizedResult.ResultCode =
                               cSaveUserGeolocalizedResult.enResultCode.ServiceUnavailable;
                        }
                        else
                        {
                            mySaveUserGeolocalizedResult.ResultCode =
                                cSaveUserGeolocalizedResult.enResultCode.ConnectionUnavailable; 
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    cLogger.LogError("SaveUserGeolocalizedRest", ex.Message, ex);
                    mySaveUserGeolocalizedResult.ResultCode = cSaveUserGeolocalizedResult.enResultCode.ServiceUnavailable;
                }
            }
            else
            {
                // The PUT branch has its own try with the same OperationCanceledException-only
                // catch, so other exceptions from PutAsync reach the caller.
                try
                {
                    HttpResponseMessage httpMessage = null;
					Dictionary<string, string> keysAndValues = new Dictionary<string, string>()

					{
						{"DeviceName", deviceName},
						{"DeviceDescription", deviceDescription},
						{"RegistrationId", devRegistrationId},
						{"Enable", devEnable.ToString()},
						{"Provider", ((int)provider).ToString()}
					};

					// Passing String.Empty omits InOut, so the server can keep its stored in/out
					// state. A null value is not equal to String.Empty, so null is sent as the
					// value.
					if (isOutStatus != String.Empty)
						keysAndValues.Add("InOut", isOutStatus);


                    if (checkC == Constants.enCheckConnection.InternetOk)
                    {
                        string url = string.Format(UrlConstants.URL_GetDevices, plantId);
                        // The same plant devices URL as the POST branch. Whether the server
                        // creates or updates a device depends only on the HTTP verb.
                        httpMessage = await PutAsync<Dictionary<string, string>, HttpResponseMessage>(url, keysAndValues);
                    }
                    else
                    {
                        cLogger.LogInfo("SaveUserGeolocalizedRest", "Check connection not passed!");
                    }

                    if (httpMessage != null)
                    {
                        // Translates the PUT status into the POST result enum: 200 becomes Ok, 400
                        // becomes Bad_Request and 401 becomes Unauthourized. Anything else, such
                        // as 503, becomes InternalServerError rather than ServiceUnavailable.
                        switch ((enUpdateGeolocDeviceResult)httpMessage.StatusCode)
                        {
                            case enUpdateGeolocDeviceResult.Updated:
                                mySaveUserGeolocalizedResult.ResultCode =
                                    cSaveUserGeolocalizedResult.enResultCode.Ok;
                                break;
                            case enUpdateGeolocDeviceResult.BadRequest:
                                mySaveUserGeolocalizedResult.ResultCode =
                                    cSaveUserGeolocalizedResult.enResultCode.Bad_Request;
                                break;
                            case enUpdateGeolocDeviceResult.UserNotLogged:
                                mySaveUserGeolocalizedResult.ResultCode =
                                    cSaveUserGeolocalizedResult.enResultCode.Unauthourized;
                                break;
                            default:
                                mySaveUserGeolocalizedResult.ResultCode =
                                    cSaveUserGeolocalizedResult.enResultCode.InternalServerError;
                                break;
                        }
                    }
                    else
                    {
                        // As in the POST branch, a null reply is split by the earlier connectivity
                        // result into ServiceUnavailable or ConnectionUnavailable.
                        if (checkC == Constants.enCheckConnection.InternetOk)
                        {
                            mySaveUserGeolocalizedResult.ResultCode =
                               cSaveUserGeolocalizedResult.enResultCode.ServiceUnavailable;
                        }
                        else
                        {
                            mySaveUserGeolocalizedResult.ResultCode =
                                cSaveUserGeolocalizedResult.enResultCode.ConnectionUnavailable;
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    cLogger.LogError("SaveUserGeolocalizedRest", ex.Message, ex);
                    mySaveUserGeolocalizedResult.ResultCode = cSaveUserGeolocalizedResult.enResultCode.ServiceUnavailable;
                }
            }
            return mySaveUserGeolocalizedResult;
        }

        /// <summary>
        /// Sends a device's in/out state for a plant by PUT, after a connectivity check. The raw
        /// status is returned as the result code, and the outcome is logged either way.
        /// </summary>
        public async Task<cSendOutThresholdResult> SendOutThresholdRest(int PlantId, string DeviceName, string DevRegistrationId,bool isOutStatus)
        {
            cSendOutThresholdResult mySendOutThresholdResult = new cSendOutThresholdResult();

            HttpResponseMessage httpMessage = null;
            try
            {
                Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

                keysAndValues.Add("DeviceName", DeviceName);
                keysAndValues.Add("RegistrationId", DevRegistrationId);
                // Convert.ToInt32 on a bool gives 1 for true and 0 for false, so InOut is sent as
                // "1" or "0", the same encoding SaveUserGeolocalized uses.
                keysAndValues.Add("InOut", Convert.ToInt32(isOutStatus).ToString());

                Constants.enCheckConnection checkC =
                await CheckInternetConnection();
                if (checkC == Constants.enCheckConnection.InternetOk)
                {
                    cLogger.LogInfo("SendOutThresholdRest", "Check connection passed!");
                    // PlantId is turned into a string before formatting. The text is the same as
                    // passing the int directly, since an int's ToString has no grouping.
                    string url = string.Format(UrlConstants.URL_SetDeviceGeolocated, PlantId.ToString());
                    Task<HttpResponseMessage> t1 = PutAsync<Dictionary<string, string>, System.Net.Http.HttpResponseMessage>
                                                        (url, keysAndValues);
                    // Awaits the PUT. A failure other than OperationCanceledException is not
                    // caught by the handler below.
                    httpMessage = await t1;
                }
                else
                {
                    cLogger.LogInfo("SendOutThresholdRest", "Check connection not passed!");
                }

                // A null response happens only when offline, because PutAsync's reply is assigned
                // only on the connected path.
                if (httpMessage != null)
                {
                    mySendOutThresholdResult.ResultCode = (cSendOutThresholdResult.enResultCode)httpMessage.StatusCode;
                }
                else
                {
                    if (checkC == Constants.enCheckConnection.InternetOk)
                    {
                        mySendOutThresholdResult.ResultCode = cSendOutThresholdResult.enResultCode.ServiceUnavailable;
                    }
                    else
                    {
                        mySendOutThresholdResult.ResultCode = cSendOutThresholdResult.enResultCode.ConnectionUnavailable;
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("SendOutThresholdRest", ex.Message, ex);
                mySendOutThresholdResult.ResultCode = cSendOutThresholdResult.enResultCode.ServiceUnavailable;
            }

            String SendOutThresholdResult = mySendOutThresholdResult.ResultCode.ToString();
            cLogger.LogInfo("cClientREST.SendOutThresholdRest", "SendOutThresholdResult = " + SendOutThresholdResult);

            return mySendOutThresholdResult;
        }
                


        /// <summary>
        /// Reads the contract version from an HTML page rather than a JSON endpoint. The page is
        /// downloaded as a string, and a number is pulled out of a META tag. Success is set only
        /// when the tag is found and its digits parse. Every other outcome, including exceptions,
        /// is ServiceUnavailable.
        /// </summary>
        public async Task<cGetContractVersionResult> GetContractVersion()
        {
            cGetContractVersionResult myReturnCode = new cGetContractVersionResult();

            // A leading @ on an identifier only lets it be written verbatim; the value is
            // UrlConstants.URL_CreateUserURL_version unchanged.
            var url = @UrlConstants.URL_CreateUserURL_version;
            // The template's first placeholder gets the fixed locale "it_IT", whatever the device
            // language.
            url = string.Format(url, "it_IT");
            try
            {

                string result = await GetAsync<String>(url);

                // Null and empty bodies are treated alike, as no service.
                if (String.IsNullOrEmpty(result))
                {
                    myReturnCode.ResultCode = cGetContractVersionResult.enResultCode.ServiceUnavailable;
                }
                else
                {                    
                    // Preset here so that a page without a matching tag still reports
                    // ServiceUnavailable. Only a successful match below overwrites it.
                    myReturnCode.ResultCode = cGetContractVersionResult.enResultCode.ServiceUnavailable;
                    // The whole page is upper-cased so that the all-uppercase pattern below
                    // matches the tag whatever its original case.
                    result = result.ToUpper();
                    // The pattern is literal about layout: exactly two spaces between the parts,
                    // CONTENT before NAME, and a self-closing " />". A page whose tag is laid out
                    // differently does not match, even with the same values.
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"<META  CONTENT=""([0-9]+)""  NAME=""CONTRACT_VERSION"" />");
                    System.Text.RegularExpressions.Match match = regex.Match(result);
                    if (match.Success)
                    {
                        // Group 1 holds only the digits. For <meta  content="7"
                        // name="contract_version" /> the upper-cased match yields "7", and
                        // ContractVerion becomes 7. A digit string too long for an int makes
                        // Convert.ToInt32 throw OverflowException, which the catch below maps to
                        // ServiceUnavailable.
                        myReturnCode.ContractVerion = Convert.ToInt32(match.Groups[1].ToString());
                        myReturnCode.ResultCode = cGetContractVersionResult.enResultCode.Success;
                    }

                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("GetContractVersion", ex.Message, ex);
                myReturnCode.ResultCode = cGetContractVersionResult.enResultCode.ServiceUnavailable;
            }
            return myReturnCode;
        }

        /// <summary>
        /// Fetches the current user's profile with GET on the same URL that CreateUser posts to,
        /// and deserializes it as cUser. A null result means ServiceUnavailable. Every exception is
        /// caught and logged.
        /// </summary>
        public async Task<cGetUserInfoResult> GetUserInfo()
        {
            cGetUserInfoResult myReturnCode = new cGetUserInfoResult();

            try
            {
                var url = UrlConstants.URL_CreateUser;
                cUser myResult = await GetAsync<cUser>(url);

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGetUserInfoResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cGetUserInfoResult.enResultCode.Success;
                    myReturnCode.UserData = myResult;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("GetUserInfo", ex.Message, ex);
                myReturnCode.ResultCode = cGetUserInfoResult.enResultCode.ServiceUnavailable;
            }
            return myReturnCode;
        }

        /// <summary>
        /// Requests a password reset after a connectivity check. The argument is sent under the
        /// "Email" key. Statuses 200 and 404 are passed through as ResetSuccess and BadRequest, and
        /// everything else is ServiceUnavailable.
        /// </summary>
        public async Task<enResetPwdResult> ResetPwd(string newPwd)
        {
            try
            {
                var checkConn1 = await CheckInternetConnection();

                if (checkConn1 == Constants.enCheckConnection.InternetUnavailable)
                {
                    return enResetPwdResult.ConnectionUnavailable;
                }

                var keysAndValues = new Dictionary<string, string>()
                {
                    {"Email", newPwd}
                };

                cResultPostAsync ResultPostAsync = await PostAsync<Dictionary<string, string>>(@UrlConstants.URL_PwdReset, keysAndValues);
                
                if (ResultPostAsync != null)
                {
                    // enResetPwdResult.BadRequest is 404, so a 404 from the server is passed
                    // through, while a 400 falls to default and is reported as ServiceUnavailable.
                    switch ((enResetPwdResult)ResultPostAsync.HttpResponseMessage.StatusCode)
                    {
                        case enResetPwdResult.ResetSuccess:
                        case enResetPwdResult.BadRequest:
                            return (enResetPwdResult)ResultPostAsync.HttpResponseMessage.StatusCode;
                        default:
                            return enResetPwdResult.ServiceUnavailable;
                    }
                }
                else
                {
                    return enResetPwdResult.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("ResetPwd", ex.Message, ex);
                return enResetPwdResult.ServiceUnavailable;
            }
        }

        /// <summary>
        /// Posts the dictionary built by cUser.toJSonString to the user URL. The connectivity
        /// result is read but not used to decide anything. The outcome comes only from the reply or
        /// from an exception.
        /// </summary>
        public async Task<enCreateUserResult> CreateUser(cUser user)
        {
            try
            {
                var checkConn = await CheckInternetConnection();
                
                cResultPostAsync ResultPostAsync = null;
                ResultPostAsync = await PostAsync<Dictionary<string, string>>(UrlConstants.URL_CreateUser, user.toJSonString());
                if (ResultPostAsync != null)
                {
                    // Direct cast, so only 201, 400, 435 and 503 have names. A 200 reply has no
                    // member in enCreateUserResult, because Success200 is an alias of 201.
                    return (enCreateUserResult)ResultPostAsync.HttpResponseMessage.StatusCode;
                }
                else
                {
                    return enCreateUserResult.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("CreateUser", ex.Message, ex);
                return enCreateUserResult.ServiceUnavailable;
            }
        }

        /// <summary>
        /// Changes the password by PUT after a connectivity check. The raw status is cast to
        /// enUpdateDataUserResult, so 432 (PwdNotValid) and 433 (PwdAlreadyUsed) reach the caller
        /// by name.
        /// </summary>
        public async Task<enUpdateDataUserResult> ChangePwd(string newPassword)
        {
            try
            {
                var checkConn = await CheckInternetConnection();

                if (checkConn == Constants.enCheckConnection.InternetUnavailable)
                {
                    return enUpdateDataUserResult.ConnectionUnavailable;
                }

                var keysAndValues = new Dictionary<string, string>()
                {
                    {"Password", newPassword}
                };

                var ResultPostAsync = await PutAsync<Dictionary<string, string>, System.Net.Http.HttpResponseMessage>(UrlConstants.URL_ChangeUserPassword, keysAndValues);
                if (ResultPostAsync != null)
                {
                    return (enUpdateDataUserResult)ResultPostAsync.StatusCode;
                }
                else
                {
                    return enUpdateDataUserResult.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("ChangePwd", ex.Message, ex);

                // Unauthorised access is detected from the exception text, not from a status code.
                // Only a message containing "Unauthorized" with that exact casing maps to
                // Unauthourized, and any other exception gives ServiceUnavailable.
                if (ex.Message.Contains("Unauthorized"))

                    return enUpdateDataUserResult.Unauthourized;
                else
                    return enUpdateDataUserResult.ServiceUnavailable;
            }
        }

        /// <summary>
        /// Sends the user's editable profile by PUT to the user-info URL, without a connectivity
        /// check. The initial Updated value is overwritten on every path, so it never reaches the
        /// caller on its own.
        /// </summary>
        public async Task<enUpdateDataUserResult> ModifyUser(cUser User)
        {
            enUpdateDataUserResult ret = enUpdateDataUserResult.Updated;
            HttpResponseMessage ResultPostAsync = null;
            try
            {
                var keysAndValues = User.toJSonString();
                // Agreement is stripped so that a profile edit cannot change the contract
                // acceptance. UpdateUserContract sends that key to the same URL.
                if (keysAndValues.ContainsKey("Agreement"))
                {
                    //remove agreement from user data update (it is sent when user confirm contract)
                    keysAndValues.Remove("Agreement");
                }

                ResultPostAsync = await PutAsync<Dictionary<string, string>, HttpResponseMessage>(UrlConstants.URL_ModifyUserInfo,
                        keysAndValues);
                if (ResultPostAsync != null)
                {
                    // Raw status cast, so a 404 is reported as BadRequest, whose value in
                    // enUpdateDataUserResult is 404.
                    ret = (enUpdateDataUserResult)ResultPostAsync.StatusCode;
                }
                else
                {
                    ret = enUpdateDataUserResult.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("ModifyUser", ex.Message, ex);
                ret = enUpdateDataUserResult.ServiceUnavailable;
            }

            return ret;
        }

        /// <summary>
        /// Renames a gateway by PUT to the gateway-info URL, which GetGatewayInfo reads with GET.
        /// The ids arrive as strings and are inserted into the template as they are. The result
        /// reuses enUpdateDataUserResult.
        /// </summary>
        public async Task<enUpdateDataUserResult> ModifyGatewayName(cGatewayNameUpd name, string PlantId, string GatewayId)
        {
            enUpdateDataUserResult ret = enUpdateDataUserResult.Updated;
            HttpResponseMessage ResultPostAsync = null;
            try
            {
                var keysAndValues = name.toJSonString();
                string url = string.Format(UrlConstants.URL_GetGatewayInfo, PlantId, GatewayId);
                ResultPostAsync = await PutAsync<Dictionary<string, string>, HttpResponseMessage>(url, keysAndValues);

                if (ResultPostAsync != null)
                {
                    ret = (enUpdateDataUserResult)ResultPostAsync.StatusCode;
                }
                else
                {
                    ret = enUpdateDataUserResult.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("ModifyGatewayName", ex.Message, ex);
                ret = enUpdateDataUserResult.ServiceUnavailable;
            }

            return ret;
        }

        /// <summary>
        /// Deletes the account after a connectivity check. Only 200, 400, 401 and 503 are returned
        /// as they are. Any other status, such as 404 or 500, becomes ServiceUnavailable, so
        /// callers see only named members.
        /// </summary>
        public async Task<enDeleteUserResult> DeleteUser()
        {
            try
            {
                var checkConn1 = await CheckInternetConnection();

                if (checkConn1 == Constants.enCheckConnection.InternetUnavailable)
                {
                    return enDeleteUserResult.ConnectionUnavailable;
                }

                var httpResult = await DeleteAsync(UrlConstants.URL_DeleteUser);

                if (httpResult != null)
                {
                    enDeleteUserResult response = (enDeleteUserResult)httpResult.StatusCode;

                    if (response == enDeleteUserResult.Success ||
                        response == enDeleteUserResult.BadRequest ||
                        response == enDeleteUserResult.Unauthourized ||
                        response == enDeleteUserResult.ServiceUnavailable)
                    {
                        return (enDeleteUserResult)httpResult.StatusCode;
                    }
                    else
                       return enDeleteUserResult.ServiceUnavailable;
                }
                else
                {
                    return enDeleteUserResult.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("DeleteUser", ex.Message, ex);
                return enDeleteUserResult.ServiceUnavailable;
            }
        }       

        /// <summary>
        /// Raised through OnLoggingActivity with a level and a text. No handler means the message
        /// is dropped.
        /// </summary>
        public event LoggingActivityEventHandler LoggingActivity;

        public delegate void LoggingActivityEventHandler(enLogging LoggingType, string Message);

        /// <summary>
        /// Internal, so only code in the same assembly can raise the event. The null check keeps a
        /// call with no subscribers from throwing NullReferenceException.
        /// </summary>
        internal void OnLoggingActivity(enLogging LoggingType, string Message)
        {
            if (LoggingActivity != null)
                LoggingActivity(LoggingType, Message);
        }

        /// <summary>
        /// Three distinct values, with the other names as aliases. Because aliases share a value,
        /// ToString on, say, DebugMode may print InfoLogging or another alias of 1; the runtime
        /// does not guarantee which name it picks.
        /// </summary>
        public enum enLogging
        {
            NoLogging = 0,
            InfoLogging = 1,
            ErrorLogging = 2,

            // 009's names
            DebugMode = InfoLogging,
            Enabled = InfoLogging,
            No = NoLogging,
            OFF = NoLogging,
            DisableLogging = NoLogging,
            Off = NoLogging
        }


        /// <summary>
        /// Members match the HTTP status the user-creation POST returns. CreateUser casts the
        /// status directly, so the named codes are 201, 400, 435 and 503, and every alias below
        /// points to 201.
        /// </summary>
        public enum enCreateUserResult
        {
            UserCreated = 201,
            BadRequest = 400,
            EmailAlreadyUsed = 435,
            ServiceUnavailable = 503,
            Created = UserCreated,
            Success200 = UserCreated
        }

        /// <summary>
        /// Shared by ChangePwd, ModifyUser, ModifyGatewayName and UpdateUserContract. 504
        /// (ConnectionUnavailable) is set locally after a failed connectivity check. BadRequest
        /// here is 404, not 400, and Unknown is an alias of 503.
        /// </summary>
        public enum enUpdateDataUserResult
        {
            Updated = 200,
            Unauthourized = 401,
            BadRequest = 404,
            PwdNotValid = 432,
            PwdAlreadyUsed = 433,
            ServiceUnavailable = 503,
            ConnectionUnavailable = 504,
            Ok = Updated,
            OK = Updated,
            Success200 = Updated,
            UnAuthorized = Unauthourized,
            InvalidPassword = PwdNotValid,
            ServiceUnAvailable = ServiceUnavailable,
            Unknown = ServiceUnavailable,
            CONNECTION_FAILURE = ConnectionUnavailable
        }

        /// <summary>
        /// Only ResetPwd uses this. It passes 200 and 404 through, produces 503 and 504 itself, and
        /// maps every other status to 503.
        /// </summary>
        public enum enResetPwdResult
        {
             ResetSuccess = 200,
			BadRequest = 404,
            ServiceUnavailable = 503,
            ConnectionUnavailable = 504,
            OK = ResetSuccess,
            CONNECTION_FAILURE = ConnectionUnavailable
        }

        /// <summary>
        /// DeleteUser returns only 200, 400, 401, 503 or, when offline, 504. The member with value
        /// 505 is never produced by that method.
        /// </summary>
        public enum enDeleteUserResult
        {
            Success = 200,
			BadRequest = 400,
			Unauthourized = 401,
            ServiceUnavailable = 503,
            ConnectionUnavailable = 504,
            ResetSuccess = 505,
            OK = Success,
            ServiceUnAvailable = ServiceUnavailable,
            CONNECTION_FAILURE = ConnectionUnavailable
        }
        
        /// <summary>
        /// LogoutUser keeps 200 and 401 and maps everything else to 503.
        /// </summary>
        public enum enLogoutUserResult
        {
            UnLogged = 200,
            Unauthorized = 401,
            ServiceUnavailable = 503,
            OK = UnLogged,
            success = UnLogged,
            unauthorized = Unauthorized
        }

        #region Gateway
        /// <summary>
        /// Reused as the result type for gateway deletion and for both geolocated-device deletions.
        /// Each of those casts the raw status, so 209 and the listed codes keep their names while
        /// any other status stays unnamed.
        /// </summary>
        public enum enDeleteGateway
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,

            // 009's names
            GatewayDeleted = Success,
            RESTOK_200 = Success,
            GatewayNotFound = BadRequest,
            GatewayUnauthorized = Unauthourized,
            eInternalError_ws_503 = ServiceUnavailable
        }
        #endregion
        
		/// <summary>
		/// Creates a plant by POST. On 201 or 209 (per the case labels below), the new plant id is
		/// read from the JSON body. 401 and 503 are passed through, and anything else is
		/// ServiceUnavailable.
		/// </summary>
		public async Task<cPlantCreationResult> PlantCreation(cPlantCreationData PlantData)
		{
			cResultPostAsync ResultPostAsync = null;
			cPlantCreationResult myReturnCode = new cPlantCreationResult();
			try
			{
				ResultPostAsync = await PostAsync<Dictionary<string,string>>(UrlConstants.URL_PlantCreation,
					PlantData.toJSonString());
				if (ResultPostAsync != null)
				{
					switch ((cPlantCreationResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode)
					{
						case cPlantCreationResult.enResultCode.Created:
						case cPlantCreationResult.enResultCode.LoggedPwdexpired:
                            try
							{
								// The code is set before the body is parsed, so a body that fails
								// to parse still leaves a success code, just without a PlantId.
								// The empty catch below swallows those parse failures.
								myReturnCode.ResultCode = (cPlantCreationResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
								string myPostBodyResponse = ResultPostAsync.PostBodyResponse;
								if (myPostBodyResponse != "")
								{
									// The body is converted by the base class into a string
									// dictionary. A body with no PlantId key leaves PlantId unset,
									// with the success code kept.
									Dictionary<string, string> plantCreationDict = (Dictionary<string, string>)await ConvertFromStringAsync(myPostBodyResponse, default(CancellationToken), typeof(Dictionary<string, string>)).ConfigureAwait(false);
									if (plantCreationDict.ContainsKey("PlantId"))
									{
										myReturnCode.PlantId = plantCreationDict["PlantId"];
									}
								}

							}
							catch { }
							break;
						case cPlantCreationResult.enResultCode.Unauthourized:
						// Only these two failure codes keep their value. Every other status,
						// including 400, takes the default branch.
						case cPlantCreationResult.enResultCode.ServiceUnavailable:
							myReturnCode.ResultCode = (cPlantCreationResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
							break;
						default:
							myReturnCode.ResultCode = cPlantCreationResult.enResultCode.ServiceUnavailable;
							break;
					}
				}
				else
				{
					myReturnCode.ResultCode = cPlantCreationResult.enResultCode.ServiceUnavailable;
				}
			}
			catch (OperationCanceledException ex)
			{
				cLogger.LogError("PlantCreation", ex.Message, ex);
				myReturnCode.ResultCode = cPlantCreationResult.enResultCode.ServiceUnavailable;
			}

			return myReturnCode;
		}

        /// <summary>
        /// Reads one plant by id. The deserialized object is kept on success, and a null object
        /// means ServiceUnavailable. Only OperationCanceledException is caught, so other failures
        /// inside GetAsync propagate to the caller.
        /// </summary>
        public async Task<cGetPlantDataResult> GetPlantData(int PlantId)
        {
            
            cGetPlantDataResult myReturnCode = new cGetPlantDataResult();

            try
            {
                cGetPlant myResult = await GetAsync<cGetPlant>(string.Format(UrlConstants.URL_GetPlantData, PlantId.ToString()));

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGetPlantDataResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cGetPlantDataResult.enResultCode.Success;
                    myReturnCode.PlantData = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("GetPlantData", ex.Message, ex);
                myReturnCode.ResultCode = cGetPlantDataResult.enResultCode.ServiceUnavailable;
            }
            
            return myReturnCode;
        }

        /// <summary>
        /// Lists the devices of all the user's plants. Here a null result is reported as
        /// Unauthourized, where the sibling GET methods report ServiceUnavailable. Callers that
        /// retry on ServiceUnavailable will not see this case as one.
        /// </summary>
        public async Task<cGetPlantsDevicesGeolcalizedDataResult> GetPlantsDevicesGeolocalizedData()
        {
            cGetPlantsDevicesGeolcalizedDataResult myReturnCode = new cGetPlantsDevicesGeolcalizedDataResult();

            try
            {
                // string.Format with no arguments still parses the braces in its template. The URL
                // constant must therefore contain no {n} placeholder, or Format throws
                // FormatException, which the catch below does not handle.
                cGetPlantsDevices[] myResult = await GetAsync<cGetPlantsDevices[]>(string.Format(UrlConstants.URL_Geoloc_PlantsDevices));

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGetPlantsDevicesGeolcalizedDataResult.enResultCode.Unauthourized; 
                }
                else
                {
                    myReturnCode.ResultCode = cGetPlantsDevicesGeolcalizedDataResult.enResultCode.Success;
                    myReturnCode.PlantsDevicesData = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("GetPlantsDevicesData", ex.Message, ex);
                myReturnCode.ResultCode = cGetPlantsDevicesGeolcalizedDataResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// Reads the device array for one plant with GET on the same URL that
        /// SaveUserGeolocalizedRest posts to and DeleteCurrentDeviceGeolocalized deletes from.
        /// </summary>
        public async Task<cGetDevicesGeolcalizedDataResult> GetDevicesGeolocalizedData(int PlantId)
        {
            cGetDevicesGeolcalizedDataResult myReturnCode = new cGetDevicesGeolcalizedDataResult();

            try
            {
                cGetDevices[] myResult = await GetAsync<cGetDevices[]>(string.Format(UrlConstants.URL_GetDevices, PlantId.ToString()));

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGetDevicesGeolcalizedDataResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cGetDevicesGeolcalizedDataResult.enResultCode.Success;
                    myReturnCode.DevicesData = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("GetDevicesData", ex.Message, ex);
                myReturnCode.ResultCode = cGetDevicesGeolcalizedDataResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

		/// <summary>
		/// Lists the plants linked to the user. Same pattern: a null array means
		/// ServiceUnavailable, and a non-null array, even an empty one, means Success.
		/// </summary>
		public async Task<cGetUserPlantsResult> GetUserPlants()
		{

			cGetUserPlantsResult myReturnCode = new cGetUserPlantsResult();

			try
			{
				cUserPlant[] myResult = await GetAsync<cUserPlant[]>(UrlConstants.URL_GetUsersPlants);

				if(myResult == null)
				{
					myReturnCode.ResultCode = cGetUserPlantsResult.enResultCode.ServiceUnavailable;
				}
				else
				{
					myReturnCode.ResultCode = cGetUserPlantsResult.enResultCode.Success;
					myReturnCode.PlantData = myResult;
				}
				
			}
			catch (OperationCanceledException ex)
			{
				cLogger.LogError("GetUserPlants", ex.Message, ex);
				myReturnCode.ResultCode = cGetUserPlantsResult.enResultCode.ServiceUnavailable;
			}
			
			return myReturnCode;
		}

        /// <summary>
        /// Lists plants with their gateways. An empty array counts as Success, since only null is
        /// checked.
        /// </summary>
        public async Task<cGetPlantsGatewaysResult> GetUserPlantsGateways()
        {

            cGetPlantsGatewaysResult myReturnCode = new cGetPlantsGatewaysResult();

            try
            {
                cGetPlantsGateways[] myResult = await GetAsync<cGetPlantsGateways[]>(UrlConstants.URL_GetPlantsGws);

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGetPlantsGatewaysResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cGetPlantsGatewaysResult.enResultCode.Success;
                    myReturnCode.PlantsGatewaysData = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("GetUserPlantsGateways", ex.Message, ex);
                myReturnCode.ResultCode = cGetPlantsGatewaysResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// PushPlantData returns the raw PUT status cast to this enum. 504 has a name but is never
        /// produced by that method, which does no connectivity check.
        /// </summary>
        public enum enPushPlantResult
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            ConnectionUnavailable = 504,

            // 009's names
            OK = Success,
            Result_OK = Success,
            KO = BadRequest,
            ConnectionNotAvailable = ConnectionUnavailable,
            TokenUnauthorized = Unauthourized,
            UnAuthorized = Unauthourized
        }

        /// <summary>
        /// Sends the full dictionary from toJSonString by PUT to the plant URL. A status outside
        /// the named values comes back unnamed. The initial ServiceUnavailable is replaced on every
        /// path that does not throw.
        /// </summary>
        public async Task<enPushPlantResult> PushPlantData(int PlantId, cPushPlant PlantData)
        {
            enPushPlantResult ret = enPushPlantResult.ServiceUnavailable;

            HttpResponseMessage httpMessage = null;
            try
            {
                cPushPlant au = new cPushPlant();

                httpMessage = await PutAsync<Dictionary<string, string>, HttpResponseMessage>(String.Format(@UrlConstants.URL_PushPlantData, PlantId.ToString()), 
                                                                                               PlantData.toJSonString());
                if (httpMessage != null)
                {
                    ret = (enPushPlantResult)httpMessage.StatusCode;
                }
                else
                {
                    ret = enPushPlantResult.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("PushPlantData", ex.Message, ex);
                ret = enPushPlantResult.ServiceUnavailable;
            }

            return ret;
        }

        /// <summary>
        /// Uses the same plant URL as PushPlantData but sends only the PlantName key, so this PUT
        /// carries a single field rather than the whole plant.
        /// </summary>
        public async Task<enChangePlantName> ChangePlantName(int PlantId, String PlantName)
        {
            enChangePlantName ret = enChangePlantName.ServiceUnavailable;

            HttpResponseMessage httpMessage = null;
            try
            {
                Dictionary<string, string> keysAndValues = new Dictionary<string, string>() {{"PlantName",PlantName}};
                cPushPlant au = new cPushPlant();

                httpMessage = await PutAsync<Dictionary<string, string>, HttpResponseMessage>(String.Format(@UrlConstants.URL_PushPlantData, PlantId.ToString()),
                                                                                               keysAndValues);
                if (httpMessage != null)
                {
                    ret = (enChangePlantName)httpMessage.StatusCode;
                }
                else
                {
                    ret = enChangePlantName.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("ChangePlantName", ex.Message, ex);
                ret = enChangePlantName.ServiceUnavailable;
            }

            return ret;
        }              

        /// <summary>
        /// Lists the users linked to a plant, with the same null-means-ServiceUnavailable rule as
        /// the other GETs.
        /// </summary>
        public async Task<cGetPlantUserInformationResult> GetPlantsUserInformation(int PlantId)
        {
            cGetPlantUserInformationResult myReturnCode = new cGetPlantUserInformationResult();

            try
            {
                cPlantUserInformation[] myResult = await GetAsync<cPlantUserInformation[]>(string.Format(UrlConstants.URL_GetPlantsUserInformation, PlantId.ToString()));

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGetPlantUserInformationResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cGetPlantUserInformationResult.enResultCode.Success;
                    myReturnCode.PlantData = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("GetPlantsUserInformation", ex.Message, ex);
                myReturnCode.ResultCode = cGetPlantUserInformationResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// DelUserDisassociate casts the DELETE status straight into this enum. Only 200, 400, 401
        /// and 503 have names.
        /// </summary>
        public enum enDelUserDisassociate
        {
            Success = 200,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,

            // 003's names
            SuccessOk = Success,
            Error_Service = ServiceUnavailable
        }

        /// <summary>
        /// Unlinks a user from a plant with DELETE on a URL built from both ids. No connectivity
        /// check is made, so offline devices depend on the base class returning null or throwing.
        /// </summary>
        public async Task<enDelUserDisassociate> DelUserDisassociate(int PlantId, int UserId)
        {
            HttpResponseMessage httpResult = null;
            
            enDelUserDisassociate ret = enDelUserDisassociate.ServiceUnavailable;

            try
            {
                var url = String.Format(@UrlConstants.URL_GetUserDisassociate, PlantId.ToString(), UserId.ToString());
                httpResult = await DeleteAsync(url);

                if (httpResult != null)
                {
                    ret = (enDelUserDisassociate)httpResult.StatusCode;
                }
                else
                {
                    ret = enDelUserDisassociate.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            { 
                cLogger.LogError("GetUserDisassociate", ex.Message, ex);
                ret = enDelUserDisassociate.ServiceUnavailable;
            }

            return ret;
        }

        /// <summary>
        /// Convenience wrapper over SaveUserGeolocalizedRest that returns only true or false. The
        /// in/out flag becomes "1" or "0", and devEnabled defaults to 0. Any exception from the
        /// REST call is logged and turned into false.
        /// </summary>
        public async Task<bool> SaveUserGeolocalized(
            int PlantId, string DeviceName, string DeviceDescription, string DevRegistrationId, bool isOutStatus, bool isPut = false, int devEnabled = 0)
        {
            try
            {
                // Device.OnPlatform picks the first value on iOS, the second on Android and the
                // third on Windows Phone, so only iOS reports IOS and every other platform reports
                // Android.
                enProvider provider = Device.OnPlatform<enProvider>(enProvider.IOS, enProvider.Android, enProvider.Android);

                cSaveUserGeolocalizedResult myRestResult =
                    await SaveUserGeolocalizedRest(PlantId, DeviceName, DeviceDescription, DevRegistrationId, isOutStatus ? "1" : "0", devEnabled,provider,isPut);
                // On the POST path the raw status must equal the numeric value of Ok. On the PUT
                // path Ok is produced only by a 200. Every other code yields false, with no detail
                // kept.
                if (myRestResult.ResultCode == cSaveUserGeolocalizedResult.enResultCode.Ok)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                string fileName = "SaveUserGeolocalizedRest";
                cLogger.LogError(fileName, ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Invites an email address to a plant by POST. On 201 or 209 (per the case labels) the new
        /// invitation id is parsed from the body. Five failure codes are passed through, and
        /// anything else is ServiceUnavailable.
        /// </summary>
        public async Task<cCreateInvitationResult> CreateInvitation(int PlantId, String Email)
		{
            cResultPostAsync ResultPostAsync = null;
            cCreateInvitationResult myReturnCode = new cCreateInvitationResult();
            try
            {
                Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

                keysAndValues.Add("Email", Email);

                ResultPostAsync = await PostAsync<Dictionary<string, string>>(string.Format(UrlConstants.URL_CreateInvitaionCode, PlantId.ToString()),
                                                                            keysAndValues);
                if (ResultPostAsync != null)
                {
                    switch ((cCreateInvitationResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode)
                    {
                        case cCreateInvitationResult.enResultCode.Created:
                        case cCreateInvitationResult.enResultCode.LoggedPwdexpired:
                            try
                            {
                                myReturnCode.ResultCode = (cCreateInvitationResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                                string myPostBodyResponse = ResultPostAsync.PostBodyResponse;
                                if (myPostBodyResponse != "")
                                {
                                    Dictionary<string, string> createInvitationDict =
                                        (Dictionary<string, string>)await ConvertFromStringAsync(myPostBodyResponse, default(CancellationToken), typeof(Dictionary<string, string>)).ConfigureAwait(false);
                                    if (createInvitationDict.ContainsKey("InvitationId"))
                                    {
                                        try
                                        {
                                            // The id arrives as a dictionary string.
                                            // Convert.ToInt32 turns "42" into 42, and a
                                            // non-numeric or oversized value throws.
                                            myReturnCode.InvitationId = Convert.ToInt32(createInvitationDict["InvitationId"]);
                                        }
                                        catch
                                        {
                                            // A bad id downgrades the result to ServiceUnavailable
                                            // even though the server reported success, so callers
                                            // never get a success code with InvitationId unset
                                            // because of a parse failure.
                                            myReturnCode.ResultCode = cCreateInvitationResult.enResultCode.ServiceUnavailable;
                                        }
                                    }
                                }
                            }
                            catch { }
                            break;
                        // These codes are kept as they are, so the caller can tell a mail-sending
                        // failure or an already-linked user from a general error.
                        case cCreateInvitationResult.enResultCode.ErrorSendingEmail:
                        case cCreateInvitationResult.enResultCode.BadRequest:
                        case cCreateInvitationResult.enResultCode.Unauthourized:
                        case cCreateInvitationResult.enResultCode.AlreadyConnected:
                        case cCreateInvitationResult.enResultCode.ServiceUnavailable:
                            myReturnCode.ResultCode = (cCreateInvitationResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                            break;
                        default:
                            myReturnCode.ResultCode = cCreateInvitationResult.enResultCode.ServiceUnavailable;
                            break;
                    }
                }
                else
                {
                    myReturnCode.ResultCode = cCreateInvitationResult.enResultCode.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("CreateInvitation", ex.Message, ex);
                myReturnCode.ResultCode = cCreateInvitationResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
		}
        
        /// <summary>
        /// Lists the invitations issued for one plant, with the usual null-means-ServiceUnavailable
        /// rule.
        /// </summary>
        public async Task<cViewPlantsInvitationsResult> ViewPlantsInvitation(int PlantId)
        {
            cViewPlantsInvitationsResult myReturnCode = new cViewPlantsInvitationsResult();

            try
            {
                cViewPlantsInvitation[] myResult = await GetAsync<cViewPlantsInvitation[]>(string.Format(UrlConstants.URL_ViewPlantsInvitations, PlantId.ToString()));

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cViewPlantsInvitationsResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cViewPlantsInvitationsResult.enResultCode.Success;
                    myReturnCode.ViewPlantsInvitation = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("ViewPlantsInvitation", ex.Message, ex);
                myReturnCode.ResultCode = cViewPlantsInvitationsResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }
        
        /// <summary>
        /// Lists invitations addressed to the current user, with no plant id. The array is stored
        /// in InvitaitonData.
        /// </summary>
        public async Task<cViewUsersInvitationsResult> ViewUserInvitation()
        {
            cViewUsersInvitationsResult myReturnCode = new cViewUsersInvitationsResult();

            try
            {
                cViewUsersInvitation[] myResult = await GetAsync<cViewUsersInvitation[]>(UrlConstants.URL_ViewUsersInvitations);

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cViewUsersInvitationsResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cViewUsersInvitationsResult.enResultCode.Success;
                    myReturnCode.InvitaitonData = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("ViewUserInvitation", ex.Message, ex);
                myReturnCode.ResultCode = cViewUsersInvitationsResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// Both invitation answers cast the raw status into their own enum. These members are
        /// identical in value to enDeclineInvitation's, including 500 as ServerError.
        /// </summary>
        public enum enAcceptInvitation
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            ServerError = 500
        }

        /// <summary>
        /// Accepts an invitation by PUT to a URL built from the plant and invitation ids. No
        /// connectivity check is made.
        /// </summary>
        public async Task<enAcceptInvitation> AcceptInvitation(int PlantId, int InvitationId)
        {
            HttpResponseMessage httpResult = null;

            enAcceptInvitation ret = enAcceptInvitation.ServiceUnavailable;

            try
            {
                // Left empty on purpose: the ids in the URL carry all the meaning, and PutAsync
                // still needs a body object.
                Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

                var url = String.Format(@UrlConstants.URL_AcceptInvitation, PlantId, InvitationId);
                httpResult = await PutAsync<Dictionary<string, string>, HttpResponseMessage>(url, keysAndValues);

                if (httpResult != null)
                {
                    ret = (enAcceptInvitation)httpResult.StatusCode;
                }
                else
                {
                    ret = enAcceptInvitation.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("AcceptInvitation", ex.Message, ex);
                ret = enAcceptInvitation.ServiceUnavailable;
            }

            return ret;
        }

        public enum enDeclineInvitation
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            ServerError = 500
        }

        /// <summary>
        /// Declining uses DELETE on the invitation URL, where accepting uses PUT.
        /// </summary>
        public async Task<enDeclineInvitation> DeclineInvitation(int PlantId, int InvitationId)
        {
            HttpResponseMessage httpResult = null;

            enDeclineInvitation ret = enDeclineInvitation.ServiceUnavailable;

            try
            {
                var url = String.Format(@UrlConstants.URL_DeclineInvitation, PlantId, InvitationId);
                httpResult = await DeleteAsync(url);

                if (httpResult != null)
                {
                    ret = (enDeclineInvitation)httpResult.StatusCode;
                }
                else
                {
                    ret = enDeclineInvitation.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("DeclineInvitation", ex.Message, ex);
                ret = enDeclineInvitation.ServiceUnavailable;
            }

            return ret;
        }

        /// <summary>
        /// Registers a gateway under a plant by MAC address via POST. On 201 or 209 (per the case
        /// labels) the body supplies the gateway id and a temporary token. Four failure codes are
        /// passed through, and the rest become ServiceUnavailable.
        /// </summary>
        public async Task<cCreateGatewayResult> CreateGateway(int PlantId, string MacAddress)
        {
            cResultPostAsync ResultPostAsync = null;
            cCreateGatewayResult myReturnCode = new cCreateGatewayResult();
            try
            {
                Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

                keysAndValues.Add("MacAddress", MacAddress);
                String srtUrl = string.Format(UrlConstants.URL_CreateGateway, PlantId);
                ResultPostAsync = await PostAsync<Dictionary<string, string>>(srtUrl, keysAndValues);

                if (ResultPostAsync != null)
                {
                    switch ((cCreateGatewayResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode)
                    {
                        case cCreateGatewayResult.enResultCode.Created:
                        case cCreateGatewayResult.enResultCode.LoggedPwdexpired:
                            try
                            {
                                myReturnCode.ResultCode = (cCreateGatewayResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                                string myPostBodyResponse = ResultPostAsync.PostBodyResponse;
                                if (myPostBodyResponse != "")
                                {
                                    Dictionary<string, string> creatGatewayDict =
                                        (Dictionary<string, string>)await ConvertFromStringAsync(myPostBodyResponse, default(CancellationToken), typeof(Dictionary<string, string>)).ConfigureAwait(false);
                                    if (creatGatewayDict.ContainsKey("GatewayId"))
                                    {
                                        try
                                        {
                                            // A non-numeric id downgrades the result to
                                            // ServiceUnavailable. The token below is still read
                                            // afterwards, so a caller can get a token with that
                                            // failure code.
                                            myReturnCode.GatewayId = Convert.ToInt32(creatGatewayDict["GatewayId"]);
                                        }
                                        catch
                                        {
                                            myReturnCode.ResultCode = cCreateGatewayResult.enResultCode.ServiceUnavailable;
                                        }
                                    }
                                    // The token is copied as a string with no conversion. If the
                                    // key is absent, TemporaryToken stays unset while the success
                                    // code is kept.
                                    if (creatGatewayDict.ContainsKey("TemporaryToken"))
                                    {
                                        try
                                        {
                                            myReturnCode.TemporaryToken = creatGatewayDict["TemporaryToken"];
                                        }
                                        catch
                                        {
                                            myReturnCode.ResultCode = cCreateGatewayResult.enResultCode.ServiceUnavailable;
                                        }
                                    }
                                }
                            }
                            catch { }
                            break;
                        case cCreateGatewayResult.enResultCode.BadRequest:
                        case cCreateGatewayResult.enResultCode.Unauthourized:
                        case cCreateGatewayResult.enResultCode.GatewayNotExist:
                        case cCreateGatewayResult.enResultCode.ServiceUnavailable:
                            myReturnCode.ResultCode = (cCreateGatewayResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                            break;
                        default:
                            myReturnCode.ResultCode = cCreateGatewayResult.enResultCode.ServiceUnavailable;
                            break;
                    }
                }
                else
                {
                    myReturnCode.ResultCode = cCreateGatewayResult.enResultCode.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("CreateGateway", ex.Message, ex);
                myReturnCode.ResultCode = cCreateGatewayResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// Lists the gateways of a plant. The array goes into the result's GatewayId property.
        /// </summary>
        public async Task<cGetAllGatewaybyPlantResult> GetAllGatewaybyPlant(int PlantId)
        {
            cGetAllGatewaybyPlantResult myReturnCode = new cGetAllGatewaybyPlantResult();

            try
            {
                String strUrl = string.Format(UrlConstants.URL_GetAllGatewayByPlant, PlantId);
                cGatewayList[] myResult = await GetAsync<cGatewayList[]>(strUrl);

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGetAllGatewaybyPlantResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cGetAllGatewaybyPlantResult.enResultCode.Success;
                    myReturnCode.GatewayId = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("GetAllGatewaybyPlant", ex.Message, ex);
                myReturnCode.ResultCode = cGetAllGatewaybyPlantResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// Deletes a gateway and returns the raw status cast to enDeleteGateway. Unlike the sibling
        /// deletes, every exception is caught here, and an exception whose text contains
        /// "Unauthorized" becomes Unauthourized.
        /// </summary>
        public async Task<enDeleteGateway> DeleteGateway(int PlantId, int GatewayId)
        {
            try
            {
                HttpResponseMessage httpResult = await DeleteAsync(String.Format(UrlConstants.URL_DeleteGateway, PlantId, GatewayId));

                if (httpResult != null)
                {
                    return (enDeleteGateway)httpResult.StatusCode;
                }
                else
                {
                    return enDeleteGateway.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("DeleteGateway", ex.Message, ex);
                return (ex.Message.Contains("Unauthorized")) ? enDeleteGateway.Unauthourized :
                    enDeleteGateway.ServiceUnavailable;
            }
        }

        /// <summary>
        /// Deletes one geolocated device by its id string within a plant. Only
        /// OperationCanceledException is caught, so other failures propagate.
        /// </summary>
        public async Task<enDeleteGateway> DeleteDeviceGeolocalized(int plantId, string userGeolocId)
        {
            try
            {
                String strUrl = string.Format(UrlConstants.URL_DeleteDeviceGeolocalized, plantId.ToString(), userGeolocId);
                HttpResponseMessage httpResult = await DeleteAsync(strUrl);

                if (httpResult != null)
                {
                    return (enDeleteGateway)httpResult.StatusCode;
                }
                else
                {
                    return enDeleteGateway.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("DeleteDeviceGeolocalized", ex.Message, ex);
                return enDeleteGateway.ServiceUnavailable;
            }
        }

        /// <summary>
        /// Deletes the current device by name, not by id. It sends DELETE with a DeviceName body to
        /// the plant devices URL, the same URL used for listing and registering devices.
        /// </summary>
        public async Task<enDeleteGateway> DeleteCurrentDeviceGeolocalized(int plantId, string deviceName)
        {
            try
            {
                String strUrl = string.Format(UrlConstants.URL_GetDevices, plantId.ToString());

                Dictionary<string, string> keysAndValues = new Dictionary<string, string>()
                {
                    {"DeviceName", deviceName}
                };

                // This generic DeleteAsync overload takes a request body, unlike the URL-only
                // overload that the other deletions use.
                HttpResponseMessage httpResult = await DeleteAsync<Dictionary<string, string>, HttpResponseMessage>(strUrl, keysAndValues);

                if (httpResult != null)
                {
                    return (enDeleteGateway)httpResult.StatusCode;
                }
                else
                {
                    return enDeleteGateway.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("DeleteCurrentDeviceGeolocalized", ex.Message, ex);
                return enDeleteGateway.ServiceUnavailable;
            }
        }

        /// <summary>
        /// Reads one gateway's details with GET on the URL that ModifyGatewayName writes to with
        /// PUT.
        /// </summary>
        public async Task<cGetGatewayInfoResult> GetGatewayInfo(int PlantId, int GatewayId)
        {
            cGetGatewayInfoResult myReturnCode = new cGetGatewayInfoResult();

            try
            {
                String strUrl = string.Format(UrlConstants.URL_GetGatewayInfo, PlantId, GatewayId);
                cGatewayInfo myResult = await GetAsync<cGatewayInfo>(strUrl);

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGetGatewayInfoResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cGetGatewayInfoResult.enResultCode.Success;
                    myReturnCode.ReturnedData = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("GetGatewayInfo", ex.Message, ex);
                myReturnCode.ResultCode = cGetGatewayInfoResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// Lists the push registrations for a plant. The ServiceUnavailable preset is replaced on
        /// every path that returns normally.
        /// </summary>
        public async Task<cCheckAllPushRegistrationResult> CheckAllPushRegistration(int PlantId)
        {
            cCheckAllPushRegistrationResult myReturnCode = new cCheckAllPushRegistrationResult();
            myReturnCode.ResultCode = cCheckAllPushRegistrationResult.enResultCode.ServiceUnavailable;
            try
            {
                String strUrl = string.Format(UrlConstants.URL_CheckPushNotify, PlantId);
                cCheckAllPushRegistration[] myResult = await GetAsync<cCheckAllPushRegistration[]>(strUrl);

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cCheckAllPushRegistrationResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cCheckAllPushRegistrationResult.enResultCode.Success;
                    myReturnCode.CheckAllPushRegistration = myResult;
                }

            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("CheckAllPushRegistration", ex.Message, ex);
                myReturnCode.ResultCode = cCheckAllPushRegistrationResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }
        /// <summary>
        /// One notification subscription call: POST creates it and PUT updates it, both on a URL
        /// built from the plant and the provider number. Both send the same RegistrationId,
        /// DeviceName and eight-item NotificationType list. They read the reply differently: POST
        /// parses a ResourceId from the body, and PUT only maps the status.
        /// </summary>
        public async Task<cEnabledPushNotifyResult> EnabledPushNotify(int PlantId, enProvider Provider, String RegistrationId, String DeviceName, bool isPut = false)
        {
            if (!isPut) // post (crate a new notifyEvent in server side)                 
            {
                cResultPostAsync ResultPostAsync = null;
                cEnabledPushNotifyResult myReturnCode = new cEnabledPushNotifyResult();
                try
                {
                    Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

                    keysAndValues.Add("RegistrationId", RegistrationId);
                    keysAndValues.Add("DeviceName", DeviceName);
                    // Built by concatenation into one comma-separated string with no trailing
                    // comma:
                    // GWSLEEP,GWALIVE,PLANTCHG,FWDLOADERR,FWAVAIL,FWDLOADED,FWINSTGO,FWINSTOK.
                    // Keep the PUT branch's copy in step with this one.
                    String typeNotify1 = "";
                    typeNotify1 += "GWSLEEP,";
                    typeNotify1 += "GWALIVE,";
                    typeNotify1 += "PLANTCHG,";
                    typeNotify1 += "FWDLOADERR,";
                    typeNotify1 += "FWAVAIL,";
                    typeNotify1 += "FWDLOADED,";
                    typeNotify1 += "FWINSTGO,";
                    typeNotify1 += "FWINSTOK";
                    keysAndValues.Add("NotificationType", typeNotify1);
                    // The provider is formatted as text here and as an int in the PUT branch. Both
                    // produce the same URL, for example "1" for IOS and "2" for Android.
                    var url = string.Format(UrlConstants.URL_PushNotify, PlantId, ((int)Provider).ToString());
                    ResultPostAsync = await PostAsync<Dictionary<string, string>>(url,keysAndValues);

                    if (ResultPostAsync != null)
                    {
                        switch ((cEnabledPushNotifyResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode)
                        {
                            case cEnabledPushNotifyResult.enResultCode.Success:
                            case cEnabledPushNotifyResult.enResultCode.LoggedPwdexpired:
                                try
                                {
                                    myReturnCode.ResultCode = (cEnabledPushNotifyResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                                    string myPostBodyResponse = ResultPostAsync.PostBodyResponse;
                                    if (myPostBodyResponse != "")
                                    {
                                        Dictionary<string, string> creatGatewayDict =
                                             (Dictionary<string, string>)await ConvertFromStringAsync(myPostBodyResponse, default(CancellationToken), typeof(Dictionary<string, string>)).ConfigureAwait(false);
                                        if (creatGatewayDict.ContainsKey("ResourceId"))
                                        {
                                            try
                                            {
                                                myReturnCode.ResourceId = Convert.ToInt32(creatGatewayDict["ResourceId"]);
                                            }
                                            catch
                                            {
                                                myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                                            }
                                        }
                                    }
                                }
                                catch { }
                                break;
                            case cEnabledPushNotifyResult.enResultCode.BadRequest:
                            case cEnabledPushNotifyResult.enResultCode.Unauthourized:
                            case cEnabledPushNotifyResult.enResultCode.ServiceUnavailable:
                                myReturnCode.ResultCode = (cEnabledPushNotifyResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                                break;
                            default:
                                myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                                break;
                        }
                    }
                    else
                    {
                        myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    cLogger.LogError("EnabledPushNotify", ex.Message, ex);
                    myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                }

                return myReturnCode;
            }
            else //PUT method (update notifyEvent in server side)
            {
                // The PUT branch parses no body, so ResourceId is never set on this path.
                cEnabledPushNotifyResult myReturnCode = new cEnabledPushNotifyResult();
                try
                {
                    HttpResponseMessage ResultPostAsync = null;

                    Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

                    keysAndValues.Add("RegistrationId", RegistrationId);
                    keysAndValues.Add("DeviceName", DeviceName);
                    String typeNotify1 = "";
                    typeNotify1 += "GWSLEEP,";
                    typeNotify1 += "GWALIVE,";
                    typeNotify1 += "PLANTCHG,";
                    typeNotify1 += "FWDLOADERR,";
                    typeNotify1 += "FWAVAIL,";
                    typeNotify1 += "FWDLOADED,";
                    typeNotify1 += "FWINSTGO,";
                    typeNotify1 += "FWINSTOK";
                    keysAndValues.Add("NotificationType", typeNotify1);
                    var url = string.Format(UrlConstants.URL_PushNotify, PlantId,
                                                        ((int)Provider));
                    ResultPostAsync = await PutAsync<Dictionary<string, string>, HttpResponseMessage>(url, keysAndValues);

                    if (ResultPostAsync != null)
                    {
                        // The PUT status is mapped through enUpdateGeolocDeviceResult: 200 becomes
                        // Success, 401 Unauthourized and 400 BadRequest. Anything else, such as
                        // 503, becomes ServiceUnavailable.
                        switch ((cClientREST.enUpdateGeolocDeviceResult)ResultPostAsync.StatusCode)
                        {
                            case cClientREST.enUpdateGeolocDeviceResult.Updated:
                                myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.Success;
                                break;
                            case cClientREST.enUpdateGeolocDeviceResult.UserNotLogged:
                                myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.Unauthourized;
                                break;
                            case cClientREST.enUpdateGeolocDeviceResult.BadRequest:
                                myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.BadRequest;
                                break;

                            default:
                                myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                                break;
                        }
                    }
                    else
                    {
                        myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    cLogger.LogError("EnabledPushNotify", ex.Message, ex);
                    myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                }

                return myReturnCode;
            }
        }
        /// <summary>
        /// Subscribes an email address to plant notifications by POST. The reply is handled exactly
        /// as in the POST branch of EnabledPushNotify, including the ResourceId parse.
        /// </summary>
        public async Task<cEnabledPushNotifyResult> EnableEmailNotify(int PlantId, String Email)
        {
            cResultPostAsync ResultPostAsync = null;
            cEnabledPushNotifyResult myReturnCode = new cEnabledPushNotifyResult();
            try
            {
                Dictionary<string, string> keysAndValues = new Dictionary<string, string>();

                // The key is lower-case "email" here, while CreateInvitation sends "Email".
                // Dictionary keys are case-sensitive, so each endpoint receives exactly the
                // spelling used.
                keysAndValues.Add("email", Email);
                String typeNotify1 = "";
                // The email list has five types, two of them absent from the push list
                // (SSHENABLED, WARNOPEN). It is written as one literal rather than built up piece
                // by piece.
                typeNotify1 += "FWAVAIL,GWSLEEP,GWALIVE,SSHENABLED,WARNOPEN";
                keysAndValues.Add("NotificationType", typeNotify1);
                var url = string.Format(UrlConstants.URL_EmailNotify, PlantId);
                ResultPostAsync = await PostAsync<Dictionary<string, string>>(url, keysAndValues);

                if (ResultPostAsync != null)
                {

                    switch ((cEnabledPushNotifyResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode)
                    {
                        case cEnabledPushNotifyResult.enResultCode.Success:
                        case cEnabledPushNotifyResult.enResultCode.LoggedPwdexpired:
                            try
                            {
                                myReturnCode.ResultCode = (cEnabledPushNotifyResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                                string myPostBodyResponse = ResultPostAsync.PostBodyResponse;
                                if (myPostBodyResponse != "")
                                {
                                    Dictionary<string, string> creatGatewayDict =
                                        (Dictionary<string, string>)await ConvertFromStringAsync(myPostBodyResponse, default(CancellationToken), typeof(Dictionary<string, string>)).ConfigureAwait(false);
                                    if (creatGatewayDict.ContainsKey("ResourceId"))
                                    {
                                        try
                                        {
                                            myReturnCode.ResourceId = Convert.ToInt32(creatGatewayDict["ResourceId"]);
                                        }
                                        catch
                                        {
                                            myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                                        }
                                    }
                                }
                            }
                            catch { }
                            break;
                        case cEnabledPushNotifyResult.enResultCode.BadRequest:
                        case cEnabledPushNotifyResult.enResultCode.Unauthourized:
                        case cEnabledPushNotifyResult.enResultCode.ServiceUnavailable:
                            myReturnCode.ResultCode = (cEnabledPushNotifyResult.enResultCode)ResultPostAsync.HttpResponseMessage.StatusCode;
                            break;
                        default:
                            myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                            break;
                    }
                }
                else
                {
                    myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("EnabledEmailNotify", ex.Message, ex);
                myReturnCode.ResultCode = cEnabledPushNotifyResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// DeletePushNotify returns only the four base codes. The lower-case and alias names share
        /// those values, so they compare equal to them.
        /// </summary>
        public enum enDeletePushNotifyResult
        {
            Success = 200,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503,
            success = Success,
            unauthorized = Unauthourized,

            // 003's names
            SuccessOk = Success,
            TokenExpired = Unauthourized
        }

        /// <summary>
        /// Removes a notification subscription. The second placeholder of the push-notify URL,
        /// filled with the provider in EnabledPushNotify, carries the resource id here. Any status
        /// other than 200, 400, 401 or 503 becomes ServiceUnavailable.
        /// </summary>
        public async Task<enDeletePushNotifyResult> DeletePushNotify(int plantId, int idResource)
        {
            try
            {
                var url = string.Format(UrlConstants.URL_PushNotify, plantId,
                                                            idResource);

                HttpResponseMessage httpResult = await DeleteAsync(url);

                if (httpResult != null)
                {
                    enDeletePushNotifyResult httpResponse = (enDeletePushNotifyResult)httpResult.StatusCode;

                    if (httpResponse == enDeletePushNotifyResult.Success ||
                         httpResponse == enDeletePushNotifyResult.BadRequest ||
                         httpResponse == enDeletePushNotifyResult.Unauthourized ||
                         httpResponse == enDeletePushNotifyResult.ServiceUnavailable)
                    {
                        return (enDeletePushNotifyResult)httpResult.StatusCode;
                    }
                    else
                        return enDeletePushNotifyResult.ServiceUnavailable;
                }
                else
                {
                    return enDeletePushNotifyResult.ServiceUnavailable;
                }
            }
            catch (OperationCanceledException ex)
            {
                cLogger.LogError("DeletePushNotify", ex.Message, ex);
                return enDeletePushNotifyResult.ServiceUnavailable;
            }
        }


        //GetGoogle UTC
        public async Task<cGoogleUTCResult> GetCurrentUTCFromGoogle(
                                                 string latitude, string longitude, string unixTimestamp, string googleAPIKey)
        {
            // Asks the public Google Maps Time Zone API for zone data at a point and time. Success
            // means only that a non-null cGoogleUTC was deserialized; the API's own status field
            // inside it is not inspected here. Every exception becomes ServiceUnavailable.
            cGoogleUTCResult myReturnCode = new cGoogleUTCResult();

            try
            {
                // The arguments are inserted as they are, without URL escaping, so latitude,
                // longitude and the timestamp must already be plain URL-safe text such as "45.07"
                // and "1700000000".
                String strUrl = String.Format("https://maps.googleapis.com/maps/api/timezone/json?location={0},{1}&timestamp={2}&key={3}",
                                            latitude, longitude, unixTimestamp, googleAPIKey);
				cGoogleUTC myResult = await GetAsync<cGoogleUTC>(strUrl);

                if (myResult == null)
                {
                    myReturnCode.ResultCode = cGoogleUTCResult.enResultCode.ServiceUnavailable;
                }
                else
                {
                    myReturnCode.ResultCode = cGoogleUTCResult.enResultCode.Success;
                    myReturnCode.UTCData = myResult;
                }

            }
            catch (Exception ex)
            {
                cLogger.LogError("GetCurrentUTCFromGoogle", ex.Message, ex);
                myReturnCode.ResultCode = cGoogleUTCResult.enResultCode.ServiceUnavailable;
            }

            return myReturnCode;
        }

        /// <summary>
        /// Sends the contract and privacy choices, including Agreement, to the user-info URL. This
        /// is the one call that sends Agreement there, since ModifyUser strips it. The error
        /// handling matches ChangePwd: "Unauthorized" in the exception text means Unauthourized,
        /// and anything else means ServiceUnavailable.
        /// </summary>
        public async Task<enUpdateDataUserResult> UpdateUserContract(cUser User)
        {
            try
            {
                // Each value is the ToString of the matching cUser member. A null Note is stored
                // as a null value, which the dictionary accepts.
                var keysAndValues = new Dictionary<string, string>()
                {
                    { "PrivacyCalravia" , User.PrivacyCalravia.ToString() },
                    { "PrivacySatisfaction", User.PrivacySatisfaction.ToString() },
                    { "PrivacyTerzi", User.PrivacyTerzi.ToString() },
                    { "ContractRev", User.ContractRev.ToString() },
                    { "Agreement", User.Agreement.ToString() },
                    { "PrivacyGeolocalization", User.PrivacyGeolocalization.ToString() },
                    { "PrivacyProfiling", User.PrivacyProfiling.ToString() },
                    { "PrivacyMarketing", User.PrivacyMarketing.ToString() },
                    { "GoogleAnalytics", User.GoogleAnalytics.ToString() },
                    { "Note", User.Note }
                };

                // No connectivity check is made, so an offline device gets whatever PutAsync
                // returns or throws, mapped to ServiceUnavailable or Unauthourized.
                var ResultPostAsync = await PutAsync<Dictionary<string, string>, HttpResponseMessage>(UrlConstants.URL_ModifyUserInfo, keysAndValues);
                if (ResultPostAsync != null)
                {
                    return (enUpdateDataUserResult)ResultPostAsync.StatusCode;
                }
                else
                {
                    return enUpdateDataUserResult.ServiceUnavailable;
                }
            }
            catch (Exception ex)
            {
                cLogger.LogError("UpdateUserContract", ex.Message, ex);

                if (ex.Message.Contains("Unauthorized"))

                    return enUpdateDataUserResult.Unauthourized;
                else
                    return enUpdateDataUserResult.ServiceUnavailable;
            }
        }

        #region device
        /// <summary>
        /// Used only to read PUT replies in SaveUserGeolocalizedRest and EnabledPushNotify. Only
        /// 200, 400 and 401 are matched there; every other status goes to the callers' default
        /// branches.
        /// </summary>
        public enum enUpdateGeolocDeviceResult
        {
            Updated = 200,
            UserNotLogged = 401,
            BadRequest = 400,
            ServiceUnavailable = 50
        }
        #endregion

        #region ChangePlantName
        /// <summary>
        /// ChangePlantName casts the raw PUT status into this enum, so 209 and the four other
        /// listed codes keep their names.
        /// </summary>
        public enum enChangePlantName
        {
            Success = 200,
            LoggedPwdexpired = 209,
            BadRequest = 400,
            Unauthourized = 401,
            ServiceUnavailable = 503
        }
        #endregion

        #region ProviderEnum
        /// <summary>
        /// The numeric value is what goes on the wire: every alias resolves to 1 or 2 and is sent
        /// as that number.
        /// </summary>
        public enum enProvider
        {
            IOS = 1,
            /// <summary>
            /// Takes the next value after IOS, so Android is 2.
            /// </summary>
            Android,
            GCM_Android = Android,
            WAIOS_Android = IOS,
            APN = IOS,
            BsC2D = IOS,
            FCM = Android,
            BsREST = Android,
            Apns = IOS,
            Gcm = Android
        }
        #endregion

        #region Device registers
        /// <summary>
        /// The results of the device-register calls that the user manager binds to each device.
        /// </summary>
        public enum enResultCode
        {
            /// <summary>
            /// Only the device-register stubs below use this, and they always return
            /// errorWithException.
            /// </summary>
            sucess = 200,
            errorWithException = 500
        }

        /// <summary>
        /// Single member, so SessionTimeout has the default value 0.
        /// </summary>
        public enum enRefreshResult
        {
            SessionTimeout
        }

        // The device-register calls (activation state, registration, CRV values, refresh) that
        // the user manager binds to each device. The portal has no device registers: each
        // reports errorWithException.
        public Task<enResultCode> ReadActivationStatus(string devId) => Task.FromResult(enResultCode.errorWithException);
        /// <summary>
        /// Returns an already-completed task, so awaiting it never yields, and the device id is
        /// ignored.
        /// </summary>
        public Task<enResultCode> RegisterActivation(string devId) => Task.FromResult(enResultCode.errorWithException);
        public Task<enResultCode> GetMessageCRVs(string devId) => Task.FromResult(enResultCode.errorWithException);
        public Task<enResultCode> WriteCRV(string devId) => Task.FromResult(enResultCode.errorWithException);
        public Task<enResultCode> RefreshDeviceInfo(string devId) => Task.FromResult(enResultCode.errorWithException);
        #endregion
    }
}
