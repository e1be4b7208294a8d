/*
 * Contract for posting and reading a user's consent for one document type, implemented by
 * ConsentService.
 */
using RESTsrv.Client.Federation.Responses;
using System.Threading.Tasks;

namespace RESTsrv.Client.Federation
{
    public interface IConsentService
    {
        #region Methods

        Task<bool> PostConsent(string userToken, string applicationToken, string option);

        Task<GetConsentResponse> GetConsent(string userToken, string applicationToken, string option);

        #endregion Methods
    }
}
