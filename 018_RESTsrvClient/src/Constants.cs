/*
 * Header names and fixed header values shared by the REST client, plus sentinel coordinates.
 */
namespace RESTsrv.Client
{
	public class HeaderConstantsValues
	{
		public const string Token_auth = "auth_token";
		public const string Prj_Name = "prj_name";
		public const string Accept_Language = "Accept-Language";
		public const string Need_Token = "need_token";
		public const string Mac_Address = "mac_address";
		public const string Authorization = "Authorization";
		public const string TokenSufix = "Bearer";
		public const string FederationPrjName = "CRO";
		public const string FederationUrl = "galsarelFederation";

		public const string SubscriptionKey = "Ocp-Apim-Subscription-Key";
		public const string UserTokenKey = "UserToken";
	}

	public class ParamConstants
	{
		/// <summary>
		/// 200 lies outside the valid latitude range (-90 to 90) and longitude range (-180 to 180),
		/// so it can mark a missing coordinate.
		/// </summary>
		public const double INVALID_LATITUDE = 200;
		public const double INVALID_LONGITUDE = 200;
	}
}
