using System;
namespace RESTsrv.Client
{
	public class cLoginResult
	{
		/// <summary>
		/// Values follow HTTP status numbers where possible; 209, 211, 432, 434 and 505 are
		/// specific to this app's server.
		/// </summary>
		public enum enResultCode
		{
			// OK
			Logged = 200,
			// OK but expired password
			LoggedPwdexpired = 209,	
			// OK but contract expired
			LoggedContractExpired = 211,

			// USER_NOT_AUTHENTICATED 
			Unauthourized = 401,

			// USER_INVALID_PASSWORD
			InvalidPassword = 432,

			// USER_DISABLED
			UserDisabled = 434,

			// SERVICE_UNAVAILABLE (as Login)
			ServiceUnavailable = 503,

			// SYSTEM ERROR (as Login)
			InternalServerError = 500,

			// NO CONNECTION AVAILABLE		
			ConnectionUnavailable = 504,

			// Missing user-password
			EmptyUserOrPassword = 505,

			// Codes of another portal that the user manager (013) compares with.
			OK_ACTION_WIZARD_PROFILE_NOT_READ,
			OK_ACTION_WIZARD_PROFILE_SYNCED,
			invalidLastUpdate,
			loggedInWithNoPlants,

			// The names callers test, joined to the codes above
			Success = Logged,
			Ok = Logged,
			PortalUnavailable = ServiceUnavailable,
			Unauthorized = Unauthourized,
			WrongEmailOrPassword = InvalidPassword,
			AccountDisabled = UserDisabled,
			HTTPAuthenticationFailed = Unauthourized,
			ChangePasswordRequired = LoggedPwdexpired,
			// 009's names
			OK = Logged,
			Login_Succeeded = Logged,
			Connection_Unavailable = ConnectionUnavailable,
			LOGINTokenUnauth = Unauthourized,
			LOGINPwdModified = InvalidPassword,
			Wrong_Credentials = InvalidPassword,
			PasswordExpiredError = LoggedPwdexpired,

			// The names the user manager (013) compares with: the statuses above under their names.
			tokenRenewed = Logged,
			CLI_RES_OK = Logged,
			success = Logged,
			sucess = Logged,
			ConnectionSuccess200 = Logged,
			PASSWORD_EXPIRED = LoggedPwdexpired,
			CONTRACT_EXPIRED = LoggedContractExpired,
			UnAuthorized = Unauthourized,
			_401_Unauthorized = Unauthourized,
			Forbidden = Unauthourized,
			IDM_RES_LOGIN_NOT_AUTHORIZED = Unauthourized,
			PORTAL_RES_TOKEN_NOT_RECOGNIZED = Unauthourized,
			INVALID_PASSWORD = InvalidPassword,
			_432_Expired = InvalidPassword,
			uservalidationfailed = InvalidPassword,
			DisabledUser = UserDisabled,
			USER_DISABLED = UserDisabled,
			ServiceUnAvailable = ServiceUnavailable,
			INTERNAL_SERVER_ERROR = InternalServerError,
			CONNECTION_FAILURE = ConnectionUnavailable,
			ConnectivityError = ConnectionUnavailable,
			IDM_API_RES_INVALID_FORMAT = EmptyUserOrPassword,

			// 010's names
			ErrorServiceNotAvailable = ServiceUnavailable,
			ErrorConnectionNotAvailable = ConnectionUnavailable,
			ErrorWrongUserPwd = Unauthourized,
			ErrorWrongCompanyPwd = InvalidPassword,
			AccountPerishableErrorDetail = LoggedPwdexpired,

			// 003's names
			SuccessOk = Logged,
			Error_Service = ServiceUnavailable,
			Gone = LoggedPwdexpired,
			PreconditionFailed = LoggedContractExpired,
			PasswordExpired = InvalidPassword,
			Unavailable = UserDisabled,
			Network = ConnectionUnavailable
		}

		public enResultCode ResultCode { get; set; }
		public string Token { get; set; }
		public String Message { get; set; }
		public cUser User { get; set; }
		public System.Collections.Generic.List<cDeviceState> Devices { get; set; }
		public System.Collections.Generic.List<cPlantState> PlantsStates { get; set; }
		public System.Collections.Generic.List<cContainer> Containers { get; set; }
	}
}
