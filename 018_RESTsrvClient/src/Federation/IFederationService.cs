/*
 * Contract for reading, creating and deleting a federation link. The optional culture, user and
 * pass let an implementation log in again after a failure, and the two delegates receive the login
 * outcome.
 */
using RESTsrv.Client.Federation.Responses;
using System;
using System.Threading.Tasks;

namespace RESTsrv.Client.Federation
{
    public interface IFederationService
    {
        #region Methods

        Task<GetFederationResponse> GetFederation(string authToken, string authorization = null, string currentCulture = null,
            string user = null, string pass = null, Action<bool> callback = null, Action secondCallback = null);

        Task<PostFederationResponse> PostFederation(string authToken, string authorization, string currentCulture = null,
            string user = null, string pass = null, Action<bool> callback = null, Action secondCallback = null);

        /// <summary>
        /// Returns an HTTP status code as an int rather than a response object.
        /// </summary>
        Task<int> DeleteFederation(string authToken, string currentCulture = null,
            string user = null, string pass = null, Action<bool> callback = null, Action secondCallback = null);

        #endregion Methods
    }
}
