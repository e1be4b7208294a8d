/*
 * Minimal contract for an HTTP client wrapper: whether it targets an external service, the
 * underlying HttpClient, and a setter for header parameters.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace RESTsrv
{
    /// <summary>
    /// Defines the <see cref="IHttpClient" />.
    /// </summary>
    public interface IHttpClient
    {
        #region Properties

        bool IsExternalService { get; }

        HttpClient CustomizedHttpClient { get; }

        #endregion Properties

        #region Methods

        void SetHeaderParam(Dictionary<string, object> HeaderParam);

        #endregion Methods
    }
}
