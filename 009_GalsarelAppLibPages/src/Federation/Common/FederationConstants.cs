/*
 * String keys shared by the federation pages and view models, mostly used as dictionary keys and
 * parameter names, including AzureTokenParam, under which the user token is passed on after
 * consent.
 */
namespace Galsarel.App.LibPages.Federation.Common
{
    public class FederationConstants
    {
        public const string UserToken = "UserToken";
        public const string ApplicationToken = "ApplicationToken";
        public const string PrivacyPolicy = "PrivacyPolicy";
        public const string IsFederated = "IsFederated";
        public const string ClientId = "clientId";
        public const string CloudSchemaId = "cloudSchemaId";
        public const string Authorization = "Authorization";

        public const string AzureTokenParam = "AzureToken";
    }
}
