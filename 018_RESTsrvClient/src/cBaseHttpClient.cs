/*
 * Wraps one HttpClient built on the connectivity service's handler, with a 30-second timeout and
 * redirect following chosen by the subclass. The client is disposed with this object, and its
 * default headers can be replaced in bulk.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;

namespace RESTsrv.Client
{
	public abstract class cBaseHttpClient : IDisposable, IHttpClient
    {
        public abstract bool IsExternalService { get; }
		public HttpClient HttpClient { get; }

		public HttpClient CustomizedHttpClient { get { return HttpClient; } }
		protected cBaseHttpClient(bool allowAutoRedirect)
        {
			var clientHandler = DependencyService.Get<CheckConnectivity.cCheckConnectivity>().SetClientHandler();
			// The redirect setting is applied only when the handler is an HttpClientHandler; any
			// other handler keeps its own setting.
			var redirectHandler = ((HttpMessageHandler)clientHandler) as HttpClientHandler;
			if (redirectHandler != null)
			{
				redirectHandler.AllowAutoRedirect = allowAutoRedirect;
			}

            HttpClient = new HttpClient((HttpMessageHandler)clientHandler) { Timeout = new TimeSpan(0, 0, 30) };
        }

        public void Dispose()
        {
            if (HttpClient != null)
            {
				HttpClient.Dispose();
            }
        }

        /// <summary>
        /// An empty dictionary leaves the current headers alone. A non-empty one replaces all of
        /// them, and each value is sent as its ToString text.
        /// </summary>
        public void SetHeaderParam(Dictionary<string, object> headerParam)
        {
            if (headerParam.Count > 0)
            {
				HttpClient.DefaultRequestHeaders.Clear();
	            foreach (var item in headerParam)
	            {
		            HttpClient.DefaultRequestHeaders.Add(item.Key, item.Value.ToString());

	            }
	         
            }
            
        }
    }
}
