/*
 * Reads, creates and deletes a federation link on a federation endpoint, sending an auth_token
 * header and a bearer Authorization header. Each public method opens one cHttpClient and calls a
 * private static overload that makes a single request. On failure it may log in again through
 * DoLogin and repeat the request once, on the same client, with the new token. The retry runs only
 * when currentCulture, user and pass are all non-empty. GET retries after an exception, POST after
 * a 400 or 401, and DELETE after a 400, 401 or 0. Failures come back as null or 0, not as
 * exceptions.
 */
using Galsarel.App.Common.Thermostat;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using RESTsrv.Client.Federation.Responses;

namespace RESTsrv.Client.Federation
{
    public class FederationService : cHttpClient, IFederationService
    {
        #region Constants

        /// <summary>
        /// These are the status codes that start the re-login retry; Delete also retries on 0.
        /// </summary>
        const int BadRequest = 400;
        const int Unauthorized = 401;

        #endregion Constants
        #region Get

        /// <inheritdoc />
        public async Task<GetFederationResponse> GetFederation(string authToken, string authorization = null,  string currentCulture = null,
            string user = null, string pass = null, Action<bool> callback = null, Action secondCallback = null)
        {
            GetFederationResponse result = null;

            using (var client = new cHttpClient())
            {
                try
                {
                    // Unlike Post and Delete, the retry here is driven by an exception, not by a
                    // status code; a null result with no exception is returned as is.
                    result = await GetFederation(client, authToken, authorization);
                }
                catch (Exception ex)
                {
                    try
                    {
                        // try to re-login for new token
                        if (!string.IsNullOrEmpty(currentCulture) && !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                        {
                            var retryResult = await DoLogin(currentCulture, user, pass, callback, secondCallback);
                            // Only a Logged result leads to a second request. Any other code
                            // leaves result null, and DoLogin has already fired the matching
                            // callback.
                            if (retryResult != null && retryResult.ResultCode == cLoginResult.enResultCode.Logged)
                            {
                                // The retry reuses the same client, and the private overload calls
                                // InitializeHttpClient again before it adds its headers.
                                result = await GetFederation(client, retryResult.Token, authorization);
                            }
                        }
                        else
                        {
                            // With no credentials the first error is logged and null is returned.
                            // When a re-login is tried and fails without throwing, nothing is
                            // logged.
                            cLogger.LogError(nameof(FederationService), "Get federation: " + ex.Message);
                        }
                    }
                    catch (Exception exc)
                    {
                        // An exception during the retry is caught here too, so the method still
                        // returns null rather than throwing.
                        cLogger.LogError(nameof(FederationService), "Get federation: " + exc.Message);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Makes one GET and deserializes the body straight into GetFederationResponse. The bearer
        /// header is added only when authorization is non-empty.
        /// </summary>
        private static async Task<GetFederationResponse> GetFederation(cHttpClient client, string authToken, string authorization)
        {
            GetFederationResponse result = null;
            InitializeHttpClient(client, authToken);
            if (!string.IsNullOrEmpty(authorization))
            {
                client.TryAddWithoutValidationDefaultRequestHeaders("Authorization", $"Bearer {authorization}");
            }
            var stringResponse = await client.GetStringAsync(UrlConstants.URL_Federation + "/galsarelFederation").ConfigureAwait(false);

            if (stringResponse != null)
            {
                result = JsonConvert.DeserializeObject<Responses.GetFederationResponse>(stringResponse);
            }

            return result;
        }
        #endregion Get
        #region Post

        /// <inheritdoc />
        public async Task<PostFederationResponse> PostFederation(string authToken, string authorization, string currentCulture = null,
            string user = null, string pass = null, Action<bool> callback = null, Action secondCallback = null)
        {
            using (var client = new cHttpClient())
            {
                try
                {
                    //New federation
                    var result = await PostFederation(client, authToken, authorization);

                    // When PostAsync returned no response, the overload gives an object with
                    // Status 0, which is not 400 or 401, so it is returned unchanged. Example: a
                    // 401 with credentials runs DoLogin; if the login succeeds, the second POST's
                    // response is returned whatever its status, with no further retry.
                    if (result.Status == BadRequest || result.Status == Unauthorized)
                    {
                        // try to re-login for new token
                        if (!string.IsNullOrEmpty(currentCulture) && !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                        {
                            var retryResult = await DoLogin(currentCulture, user, pass, callback, secondCallback);
                            if (retryResult != null && retryResult.ResultCode == cLoginResult.enResultCode.Logged)
                            {
                                return await PostFederation(client, retryResult.Token, authorization);
                            }

                            // With credentials but a failed login, null replaces the 400 or 401
                            // result. Without credentials, that result itself is returned.
                            return null;
                        }
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    cLogger.LogError(nameof(FederationService), "Post federation: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends an empty JSON body. Unlike the GET overload, the bearer header is always added, so
        /// a null or empty authorization gives the value "Bearer ".
        /// </summary>
        private static async Task<PostFederationResponse> PostFederation(cHttpClient client, string authToken, string authorization)
        {
            InitializeHttpClient(client, authToken);
            client.TryAddWithoutValidationDefaultRequestHeaders("Authorization", $"Bearer {authorization}");

            var result = new Responses.PostFederationResponse();
            var httpContent = new StringContent(String.Empty, Encoding.UTF8, "application/json");
            var jsonResult = await client.PostAsync(UrlConstants.URL_Federation + "/galsarelFederation", httpContent).ConfigureAwait(false);

            // Status is filled in even on failure. The body is read only on success, so GalsarelMail
            // stays null otherwise.
            if (jsonResult != null)
            {
                if (jsonResult.IsSuccessStatusCode)
                {
                    string strResult = await jsonResult.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Deserializing replaces the object built above, so Status is set afterwards
                    // on the new instance.
                    result = JsonConvert.DeserializeObject<Responses.PostFederationResponse>(strResult);
                }

                result.Status = (int)jsonResult.StatusCode;
            }

            return result;
        }
        #endregion Post
        #region Delete

        public async Task<int> DeleteFederation(string authToken,string currentCulture = null,
            string user = null, string pass = null, Action<bool> callback = null, Action secondCallback = null)
        {
            using (var client = new cHttpClient())
            {
                try
                {
                    var result = await DeleteFederation(client, authToken);

                    // 0 is included because the overload returns 0 when DeleteAsync gave no
                    // response.
                    if (result == BadRequest || result == 0 || result == Unauthorized)
                    {
                        // try to re-login for new token
                        if (!string.IsNullOrEmpty(currentCulture) && !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(pass))
                        {
                            var retryResult = await DoLogin(currentCulture, user, pass, callback, secondCallback);
                            if (retryResult != null && retryResult.ResultCode == cLoginResult.enResultCode.Logged)
                            {
                                return await DeleteFederation(client, retryResult.Token);
                            }

                            // With credentials but a failed login, 0 is returned, the same value
                            // used after an exception.
                            return 0;
                        }
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    cLogger.LogError(nameof(FederationService), "Delete federation: " + ex.Message);
                    return 0;
                }
            }
        }
        /// <summary>
        /// Returns the raw HTTP status code as an int, or 0 when there was no response. No body is
        /// read, so callers must interpret the number themselves.
        /// </summary>
        private static async Task<int> DeleteFederation(cHttpClient client, string authToken)
        {
            InitializeHttpClient(client, authToken);

            var result = await client.DeleteAsync(UrlConstants.URL_Federation + "/galsarelFederation").ConfigureAwait(false);

            if (result != null)
            {
                return (int)result.StatusCode;
            }

            return 0;
        }

        #endregion Delete



        #region Private Methods

        /// <summary>
        /// Logs in with a new cClientREST set up for project key CRO and no token. Logged and any
        /// code not tested below fire no delegate, and callback and secondCallback may be null.
        /// </summary>
        private static async Task<cLoginResult> DoLogin(string currentCulture = null, string user = null, string pass = null, Action<bool> callback = null, Action secondCallback = null)
        {
            var clientRest = InitClientRest("CRO", "", currentCulture);
            var result = await clientRest.LoginUser(user, pass, currentCulture);
            if (result.ResultCode.Equals(cLoginResult.enResultCode.Unauthourized))
            {
                // Wrong credential
                callback?.Invoke(true);
            }
            else if (result.ResultCode.Equals(cLoginResult.enResultCode.InvalidPassword))
            {
                // Invalid password
                callback?.Invoke(false);
            }
            else if (result.ResultCode.Equals(cLoginResult.enResultCode.LoggedPwdexpired))
            {
                // Password expired message
                secondCallback?.Invoke();
            }

            // The full result goes back so that the caller can check ResultCode and read the new
            // Token.
            return result;
        }

        /// <summary>
        /// Builds the header map without any empty value, so passing "" as the token leaves out
        /// auth_token entirely. Any error during setup is logged and gives null.
        /// </summary>
        private static cClientREST InitClientRest(string projectKey, string token, string acceptLanguage)
        {
            try
            {
                var parameters = new System.Collections.Generic.Dictionary<string, object>();
                if (!string.IsNullOrEmpty(projectKey))
                {
                    parameters.Add("prj_name", projectKey);
                }

                if (!string.IsNullOrEmpty(token))
                {
                    parameters.Add("auth_token", token);
                }

                if (!string.IsNullOrEmpty(acceptLanguage))
                {
                    parameters.Add("Accept-Language", acceptLanguage);
                }

                var client = new cClientREST();
                client.SetLogging();
                client.SetHeaderParam(parameters);
                return client;
            }
            catch (Exception ex)
            {
                cLogger.LogError(nameof(InitClientRest), "Get federation: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Resets the defaults to prj_name CRO plus the given token. Both the first request and the
        /// retry go through here, so the latest token is the one sent.
        /// </summary>
        private static void InitializeHttpClient(cHttpClient client, string authToken)
        {
            client.ClearDefaultRequestHeaders();
            client.AddDefaultRequestHeaders("prj_name", "CRO");
            client.AddDefaultRequestHeaders("auth_token", authToken);
        }

        #endregion Private Methods
    }
}
