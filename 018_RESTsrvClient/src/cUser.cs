/*
 * Holds a user profile, with name, address, email, consent flags, contract revision and note, plus
 * a password and extra account fields. Two separate maps come from it: toJSonString carries the
 * profile without the password, and PasswordtoJSonString carries only the password, so the two
 * maps never share a key. Text fields start empty, the consent flags at 0 and ContractRev at -1,
 * while the password alone has no initializer and starts null. UserName and CountryId read and
 * write Name and Country instead of having storage of their own.
 */
using System;
using System.Collections.Generic;

namespace RESTsrv.Client
{
    public class cUser
    {
        public const string TAG_Surname = "Surname";
        private string _Surname = "";
        public string Surname
        {
            get
            {
                return _Surname;
            }
            set
            {
                _Surname = value;
            }
        }
        public const string TAG_Name = "Name";
        private string _Name = "";
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        public const string TAG_Country = "Country";
        private string _Country = "";
        public string Country
        {
            get
            {
                return _Country;
            }
            set
            {
                _Country = value;
            }
        }
        public const string TAG_Email = "Email";
        private string _Email = "";
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
            }
        }
        public const string TAG_Address = "Address";
        private string _Address = "";
        public string Address
        {
            get
            {
                return _Address;
            }
            set
            {
                _Address = value;
            }
        }
        public const string TAG_CAP = "CAP";
        private string _CAP = "";
        public string CAP
        {
            get
            {
                return _CAP;
            }
            set
            {
                _CAP = value;
            }
        }
        public const string TAG_City = "City";
        private string _City = "";
        public string City
        {
            get
            {
                return _City;
            }
            set
            {
                _City = value;
            }
        }
        public const string TAG_Province = "Province";
        private string _Province = "";
        public string Province
        {
            get
            {
                return _Province;
            }
            set
            {
                _Province = value;
            }
        }
        public const string TAG_Agreement = "Agreement";
        /// <summary>
        /// Agreement and the Privacy flags below are Int32 values written as their digits; for
        /// example, 1 becomes "1" and an unset flag becomes "0".
        /// </summary>
        private Int32 _Agreement;
        public Int32 Agreement
        {
            get
            {
                return _Agreement;
            }
            set
            {
                _Agreement = value;
            }
        }
        public const string TAG_PrivacyCalravia = "PrivacyCalravia";
        private Int32 _PrivacyCalravia;
        public Int32 PrivacyCalravia
        {
            get
            {
                return _PrivacyCalravia;
            }
            set
            {
                _PrivacyCalravia = value;
            }
        }
        public const string TAG_PrivacyTerzi = "PrivacyTerzi";
        private Int32 _PrivacyTerzi;
        public Int32 PrivacyTerzi
        {
            get
            {
                return _PrivacyTerzi;
            }
            set
            {
                _PrivacyTerzi = value;
            }
        }
        public const string TAG_PrivacySatisfaction = "PrivacySatisfaction";
        private Int32 _PrivacySatisfaction;
        public Int32 PrivacySatisfaction
        {
            get
            {
                return _PrivacySatisfaction;
            }
            set
            {
                _PrivacySatisfaction = value;
            }
        }
        public const string TAG_PrivacyProfiling = "PrivacyProfiling";
        private Int32 _PrivacyProfiling;
        public Int32 PrivacyProfiling
        {
            get
            {
                return _PrivacyProfiling;
            }
            set
            {
                _PrivacyProfiling = value;
            }
        }
        public const string TAG_PrivacyMarketing = "PrivacyMarketing";
        private Int32 _PrivacyMarketing;
        public Int32 PrivacyMarketing
        {
            get
            {
                return _PrivacyMarketing;
            }
            set
            {
                _PrivacyMarketing = value;
            }
        }

        public const string TAG_ContractRev = "ContractRev";
        /// <summary>
        /// Starts at -1, so a profile map from an untouched instance carries ContractRev "-1".
        /// </summary>
        private Int32 _ContractRev = -1;
        public Int32 ContractRev
        {
            get
            {
                return _ContractRev;
            }
            set
            {
                _ContractRev = value;
            }
        }

        public const string TAG_Note = "Note";
        private string _Note = "";
        public string Note
        {
            get
            {
                return _Note;
            }
            set
            {
                _Note = value;
            }
        }

        #region Privacy_Geolocalization
        /// <summary>
        /// PrivacyGeolocalization enters the profile map right after PrivacyMarketing, converted
        /// with ToString like the other flags.
        /// </summary>
        public const string TAG_PrivacyGeolocalization = "PrivacyGeolocalization";
        private Int32 _PrivacyGeolocalization;
        public Int32 PrivacyGeolocalization
        {
            get
            {
                return _PrivacyGeolocalization;
            }
            set
            {
                _PrivacyGeolocalization = value;
            }
        }
        #endregion

        #region GoogleAnalytics
        /// <summary>
        /// GoogleAnalytics is an Int32 flag like the consent fields and goes into the profile map
        /// as digits, defaulting to "0".
        /// </summary>
        public const string TAG_GoogleAnalytics = "GoogleAnalytics";
        private Int32 _GoogleAnalytics;
        public Int32 GoogleAnalytics
        {
            get
            {
                return _GoogleAnalytics;
            }
            set
            {
                _GoogleAnalytics = value;
            }
        }
        #endregion

        #region Change Password

        public const string TAG_Password = "Password";
        /// <summary>
        /// Has no initializer, so the password is null until set, and PasswordtoJSonString then
        /// maps Password to null.
        /// </summary>
        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// Reads the backing field directly, which holds the same value as the Password property
        /// because its accessors add nothing. Builds a one-entry map keyed "Password". The return
        /// type says string and the initializer says String, which are the same type in C#.
        /// </summary>
        internal Dictionary<string, string> PasswordtoJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_Password, _password},
            };

        }

        #endregion Change Password

        // The account as the user manager's other sign-in screens name it; not sent with the
        // profile.
        public int Id { get; set; }
        /// <summary>
        /// Reading UserName returns Name, and setting it overwrites Name, which changes the Name
        /// entry of the profile map. Example: setting UserName to "x" makes Name "x".
        /// </summary>
        public string UserName { get => Name; set => Name = value; }
        /// <summary>
        /// CountryId works the same way with Country: one value under two names, so setting either
        /// changes the Country entry of the map.
        /// </summary>
        public string CountryId { get => Country; set => Country = value; }
        public string PhoneNumber { get; set; }
        public string IdCulture { get; set; }
        public int IdGeolocalizedData { get; set; }
        public string HashedEmail { get; set; }
        /// <summary>
        /// Both invitation lists start as empty lists, so a new instance reads zero items rather
        /// than null unless a caller sets null.
        /// </summary>
        public List<cViewUsersInvitation> InvitationsSent { get; set; } = new List<cViewUsersInvitation>();
        public List<cViewUsersInvitation> InvitationsReceived { get; set; } = new List<cViewUsersInvitation>();



        /// <summary>
        /// Builds eighteen entries: eight text fields passed as they are, so null stays null, then
        /// the Int32 flags, ContractRev and GoogleAnalytics converted with ToString, and Note last.
        /// Password is not among them, since it has its own map.
        /// </summary>
        internal Dictionary<string, String> toJSonString()
        {
            return new Dictionary<string, String>()
            {
                {TAG_Surname, Surname},
                {TAG_Name, Name},
                {TAG_Country, Country},
                {TAG_Email, Email},
                {TAG_Address, Address},
                {TAG_CAP, CAP},
                {TAG_City, City},
                {TAG_Province, Province},
                {TAG_Agreement, Agreement.ToString()},
                {TAG_PrivacyCalravia, PrivacyCalravia.ToString()},
                {TAG_PrivacyTerzi, PrivacyTerzi.ToString()},
                {TAG_PrivacySatisfaction, PrivacySatisfaction.ToString()},
                {TAG_PrivacyProfiling, PrivacyProfiling.ToString()},
                {TAG_PrivacyMarketing, PrivacyMarketing.ToString()},
                {TAG_PrivacyGeolocalization, PrivacyGeolocalization.ToString()},
                {TAG_ContractRev, ContractRev.ToString()},
                {TAG_GoogleAnalytics, GoogleAnalytics.ToString()},
                {TAG_Note, Note},
            };

        }
    }
}
