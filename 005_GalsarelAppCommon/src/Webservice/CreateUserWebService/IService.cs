using System.Threading.Tasks;

namespace Galsarel.App.Common.Webservice.CreateUserWebService
{
    /// <summary>
    /// The account service's documents: the address of the terms and conditions and a contract's
    /// text by version.
    /// </summary>
    public interface IService
    {
        Task<string> GetTermsAndConditionsUrlAsync(string token, string device, string culture, string platform);

        Task<string> GetContractAsync(int version, string culture);
    }
}
