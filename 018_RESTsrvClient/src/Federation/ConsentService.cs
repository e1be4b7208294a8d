/*
 * Sends and reads a user's consent for one document type against an external consent endpoint, and
 * each call opens its own cHttpClient inside a using block. PostConsent and GetConsent both call
 * InitializeHttpClient first, which resets the default headers to a user token, a bearer
 * application token and a subscription key. Both methods catch every exception, log it through
 * cLogger and return false or null, so a caller cannot tell a network fault from a rejected
 * request.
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
    public class ConsentService : cBaseHttpClient, IConsentService
    {
        #region Constructors

        public ConsentService() : base(true)
        {
        }

        #endregion Constructors

        #region Properties

        /// <inheritdoc />
        public override bool IsExternalService => true;

        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public async Task<bool> PostConsent(string userToken, string applicationToken, string option)
        {
            using (var client = new cHttpClient())
            {
                try
                {
                    InitializeHttpClient(client, userToken, applicationToken);
                    // The POST body is an empty JSON string. The option goes only into the
                    // documentType query string, which is built by plain concatenation with no URL
                    // encoding.
                    var httpContent = new StringContent(String.Empty, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Constants.ConsentBaseURL + "?documentType=" + option, httpContent);

                    // Any non-2xx status gives false, the same value an exception gives.
                    return response != null && response.IsSuccessStatusCode;
                }
                catch (Exception ex)
                {
                    cLogger.LogError(nameof(ConsentService), "Post consent status: " + ex.Message);
                    return false;
                }
            }
        }

        /// <inheritdoc />
        public async Task<GetConsentResponse> GetConsent(string userToken, string applicationToken, string option)
        {
            GetConsentResponse result = null;

            using (var client = new cHttpClient())
            {
                try
                {
                    InitializeHttpClient(client, userToken, applicationToken);
                    var response = await client.GetAsync(Constants.ConsentBaseURL + "?documentType=" + option);

                    // On a non-success status result stays null, so null covers a rejected call as
                    // well as a caught exception.
                    if (response.IsSuccessStatusCode)
                    {
                        var stringResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        result = JsonConvert.DeserializeObject<GetConsentResponse>(stringResponse);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    cLogger.LogError(nameof(ConsentService), "Get consent status: " + ex.Message);
                    return null;
                }
            }
        }

        private static void InitializeHttpClient(cHttpClient client, string userToken, string applicationToken)
        {
            // Clearing first leaves the client with exactly these three headers for the request
            // that follows.
            client.ClearDefaultRequestHeaders();
            client.AddDefaultRequestHeaders("UserToken", userToken);
            client.AddDefaultRequestHeaders("Authorization", "Bearer " + applicationToken);
            client.AddDefaultRequestHeaders("Ocp-Apim-Subscription-Key", Constants.ConsentSubscriptionKey);
        }

        #endregion Methods
    }
}
