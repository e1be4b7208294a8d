/*
 * Client for external services. It follows redirects and adds the auth token, project name and
 * language headers given to its constructor. It also offers thin wrappers over HttpClient's
 * header, base-address, GET, POST and DELETE calls, each resuming with ConfigureAwait(false).
 */
using System.Threading.Tasks;
using System.Net.Http;
using System;

namespace RESTsrv.Client
{
    public class cHttpClient : cBaseHttpClient
    {
        /// <summary>
        /// True makes ConvertFromStringAsync return string responses as received instead of
        /// unwrapping them.
        /// </summary>
        public override bool IsExternalService { get { return true; } }

        /// <summary>
        /// A null or empty argument adds no header.
        /// </summary>
        public cHttpClient(string prjName = null, string authToken = null, string acceptLanguage = null) : base(true)
        {
            AddDefaultRequestHeaders("auth_token", authToken);
            AddDefaultRequestHeaders("prj_name", prjName);
            AddDefaultRequestHeaders("Accept-Language", acceptLanguage);
        }

        internal void AddDefaultRequestHeaders(string key, string value)
        {
            // Add validates the value, so a malformed one throws. A null or empty key or value is
            // skipped without error.
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(key))
            {
                HttpClient.DefaultRequestHeaders.Add(key, value);
            }
        }

        /// <summary>
        /// Returns false for a null or empty key or value; otherwise returns whatever
        /// TryAddWithoutValidation reports.
        /// </summary>
        internal bool TryAddWithoutValidationDefaultRequestHeaders(string key, string value)
        {
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(key))
            {
                return HttpClient.DefaultRequestHeaders.TryAddWithoutValidation(key, value);
            }

            return false;
        }

        /// <summary>
        /// An empty string keeps the current base address, and a relative URL makes the Uri
        /// constructor throw.
        /// </summary>
        internal void SetBaseUrl(string baseUrl)
        {
            if (!string.IsNullOrEmpty(baseUrl))
            {
                HttpClient.BaseAddress = new Uri(baseUrl);
            }
        }

		internal void ClearDefaultRequestHeaders()
        {
			HttpClient.DefaultRequestHeaders.Clear();
        }

        internal async Task<string> GetStringAsync(string url)
        {
			return await HttpClient.GetStringAsync(url).ConfigureAwait(false);
        }

        internal async Task<HttpResponseMessage> GetAsync(string url)
        {
			return await HttpClient.GetAsync(url).ConfigureAwait(false);
        }

        internal async Task<HttpResponseMessage> PostAsync(string url, HttpContent content)
        {
			return await HttpClient.PostAsync(url, content).ConfigureAwait(false);
        }

		internal async Task<HttpResponseMessage> DeleteAsync(string url)
        {
			return await HttpClient.DeleteAsync(url).ConfigureAwait(false);
        }
    }
}
