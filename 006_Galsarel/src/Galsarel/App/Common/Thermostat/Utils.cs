/*
 * Static helpers for the thermostat app: parsing timestamps, formatting the clock, taking a
 * decimal's first fractional digit, repeating small collections, adding region suffixes to
 * language codes, and switching backend portals. GetDecimalPart and MultiplyElements are extension
 * methods. SetApiUrlsAndConstants is the only helper with side effects. It overwrites static
 * fields on Constants and UrlConstants for the chosen portal, reloads the static URLs and rebuilds
 * the MSAL client. Run it before any code reads those values.
 */
using System;
using System.Linq;

namespace Galsarel.App.Common.Thermostat
{
    public static class Utils
    {
        public static float ConvertTemperature(float temperature, Constants.enUnitOfMeasure from, Constants.enUnitOfMeasure to)
        {
            float lcRes = temperature;
            if (from.Equals(Constants.enUnitOfMeasure.Celsius) && to.Equals(Constants.enUnitOfMeasure.Fahrenheit))
            {
            }
            else if (from.Equals(Constants.enUnitOfMeasure.Fahrenheit) && to.Equals(Constants.enUnitOfMeasure.Celsius))
            {
            }
            return lcRes;
        }

        // Convert Timestamp in DateTime
        public static bool DateTimeFromTimeStamp(string timeStamp, out DateTime result)
        {
            // Any failure ends in the catch, which returns false and sets result to
            // default(DateTime). Failures include null input, too few '-' or ':' parts, a missing
            // 'T', non-numeric text and out-of-range fields.
            try
            {
                // Expects year-month-dayThour:minute:second. Splitting on '-' leaves the time
                // inside the third part, which is then split on 'T' and on ':'. A trailing
                // '-hh:mm' offset becomes a fourth dash part and is silently dropped. A '+hh:mm'
                // offset, a 'Z' or fractional seconds stay attached to the seconds text, so
                // int.Parse fails and the method returns false.
                string[] timeStampSplit = timeStamp.Split('-');
                int year = int.Parse(timeStampSplit[0]);
                int month = int.Parse(timeStampSplit[1]);
                int day = int.Parse(timeStampSplit[2].Split('T')[0]);
                string[] TSHourMin = timeStampSplit[2].Split('T')[1].Split(':');
                int hour = int.Parse(TSHourMin[0]);
                int min = int.Parse(TSHourMin[1]);
                int sec = int.Parse(TSHourMin[2]);

                // The DateTime is built with DateTimeKind.Unspecified, and no time zone conversion
                // is applied.
                result = new DateTime(year, month, day, hour, min, sec);
                return true;
            }
            catch (System.Exception)
            {
                result = new DateTime();
                return false;
            }
        }

        public static string GetCurrentTime()
        {
            // Formats the local clock as HH:mm:ss.fff with zero padding, so 9 h 5 min 3 s 7 ms
            // gives "09:05:03.007".
            return $"{DateTime.Now.Hour.ToString("00")}:{DateTime.Now.Minute.ToString("00")}:{DateTime.Now.Second.ToString("00")}.{DateTime.Now.Millisecond.ToString("000")}";
        }

        public static int GetDecimalPart(this decimal value)
        {
            // Returns the first fractional digit rounded, not truncated, so the result ranges from
            // 0 to 10. Convert.ToInt32 rounds half to even: 21.26 gives 3, 21.25 gives 2 and 21.96
            // gives 10. Math.Floor makes negative values count up from below, so -1.3 gives 7.
            return Convert.ToInt32((value - Math.Floor(value)) * 10);
        }

        public static System.Collections.ObjectModel.ObservableCollection<object> MultiplyElements(this System.Collections.ObjectModel.ObservableCollection<object> collection)
        {
            // Only collections of 2 to 7 items are repeated. Two items (a, b) become 8 (a, b, a,
            // b, ...), and 3 to 7 items become 9 to 21. The new collection holds the same element
            // references. Collections with 0, 1 or 8 or more items come back as the same instance.
            if (collection.Count > 1 && collection.Count < 8)
            {
                // if there are 2 elements => multiple by 4 , else multiple by 3
                return new System.Collections.ObjectModel.ObservableCollection<object>(Enumerable.Repeat(collection, collection.Count == 2 ? 4 : 3).SelectMany(d => d).ToList());
            }
            return collection;
        }

        /// <summary>
        /// Matches the portal name against enPortal without regard to case. An unknown name makes
        /// Enum.Parse throw ArgumentException before any constant changes. A numeric string parses
        /// even when it matches no member. In that case no case below runs, every constant keeps
        /// its previous value, and only the two reloads happen.
        /// </summary>
        public static Constants.enPortal SetApiUrlsAndConstants(string portal)
        {
            // Default to Production when not set
            if (string.IsNullOrEmpty(portal) || portal.Equals("np"))
            {
                // The "np" test is case-sensitive, so "NP" skips this default and goes to
                // Enum.Parse as a portal name.
                portal = Constants.enPortal.Production.ToString();
            }

            // DEFINE
            var myPortal = (Constants.enPortal)Enum.Parse(typeof(Constants.enPortal), portal, ignoreCase: true);

            // SET
            switch (myPortal)
            {
                // Dev_unstable and Dev_stable both use the QA tenant, policies, authority base and
                // consent settings; they differ only in the API and MQTT endpoints.
                case Constants.enPortal.Dev_unstable:
                    Constants.ApiUrl = "https://api-unstable.example";
                    Constants.ApiUrlMQTT = "tcp://mqtt-unstable.example:8883";
                    Constants.UrlOutOfService = "https://outofservice-dev.example/outofservice.json";
                    Constants.Tenant = Constants.QATenant;
                    Constants.TenantId = Constants.QATenantId;
                    Constants.PolicySignUpSignIn = Constants.QAPolicySignUpSignIn;
                    Constants.PolicyResetPass = Constants.QAPolicyResetPass;
                    Constants.OptOutLink = Constants.QAOptOutLink;
                    UrlConstants.AuthorityBase = UrlConstants.QAAuthorityBase;
                    Constants.ConsentBaseURL = Constants.QAConsentBaseURL;
                    Constants.ConsentSubscriptionKey = Constants.QAConsentSubscriptionKey;
                    Constants.ConsentApplicationID = Constants.QAConsentApplicationID;
                    Constants.ConsentAudienceId = Constants.QAConsentAudienceId;
                    Constants.ConsentTenantId = Constants.QAConsentTenantId;
                    Constants.ConsentSecret = Constants.QAConsentSecret;

                    break;
                case Constants.enPortal.Dev_stable:
                    Constants.ApiUrl = "https://api-stable.example";
                    Constants.ApiUrlMQTT = "tcp://mqtt-stable.example:8883";
                    Constants.UrlOutOfService = "https://outofservice-dev.example/outofservice.json";
                    Constants.Tenant = Constants.QATenant;
                    Constants.TenantId = Constants.QATenantId;
                    Constants.PolicySignUpSignIn = Constants.QAPolicySignUpSignIn;
                    Constants.PolicyResetPass = Constants.QAPolicyResetPass;
                    Constants.OptOutLink = Constants.QAOptOutLink;
                    UrlConstants.AuthorityBase = UrlConstants.QAAuthorityBase;
                    Constants.ConsentBaseURL = Constants.QAConsentBaseURL;
                    Constants.ConsentSubscriptionKey = Constants.QAConsentSubscriptionKey;
                    Constants.ConsentApplicationID = Constants.QAConsentApplicationID;
                    Constants.ConsentAudienceId = Constants.QAConsentAudienceId;
                    Constants.ConsentTenantId = Constants.QAConsentTenantId;
                    Constants.ConsentSecret = Constants.QAConsentSecret;
                    break;
                // Stage combines the Development tenant, policies and authority base with the
                // PreProd consent settings.
                case Constants.enPortal.Stage:
                    Constants.ApiUrl = "https://api-stage.example";
                    Constants.ApiUrlMQTT = "tcp://203.0.113.10:8883";
                    Constants.UrlOutOfService = "https://outofservice-dev.example/outofservice.json";
                    Constants.Tenant = Constants.DevelopmentTenant;
                    Constants.TenantId = Constants.DevelopmentTenantId;
                    Constants.PolicySignUpSignIn = Constants.DevelopmentPolicySignUpSignIn;
                    Constants.PolicyResetPass = Constants.DevelopmentPolicyResetPass;
                    Constants.OptOutLink = Constants.DevelopmentOptOutLink;
                    UrlConstants.AuthorityBase = UrlConstants.DevelopmentAuthorityBase;
                    Constants.ConsentBaseURL = Constants.PreProdConsentBaseURL;
                    Constants.ConsentSubscriptionKey = Constants.PreProdConsentSubscriptionKey;
                    Constants.ConsentApplicationID = Constants.PreProdConsentApplicationID;
                    Constants.ConsentAudienceId = Constants.PreProdConsentAudienceId;
                    Constants.ConsentTenantId = Constants.PreProdConsentTenantId;
                    Constants.ConsentSecret = Constants.PreProdConsentSecret;

                    break;
                // Every case assigns the same set of fields, so switching portals replaces all of
                // the previous portal's values.
                case Constants.enPortal.Production:
                    Constants.ApiUrl = "https://api.example";
                    Constants.ApiUrlMQTT = "tcp://mqtt.example:8883";
                    Constants.UrlOutOfService = "https://outofservice.example/outofservice.json";
                    Constants.Tenant = Constants.ProductionTenant;
                    Constants.TenantId = Constants.ProductionTenantId;
                    Constants.PolicySignUpSignIn = Constants.ProductionPolicySignUpSignIn;
                    Constants.PolicyResetPass = Constants.ProductionPolicyResetPass;
                    Constants.OptOutLink = Constants.ProductionOptOutLink;
                    UrlConstants.AuthorityBase = UrlConstants.ProductionAuthorityBase;
                    Constants.ConsentBaseURL = Constants.ProductionConsentBaseURL;
                    Constants.ConsentSubscriptionKey = Constants.ProductionConsentSubscriptionKey;
                    Constants.ConsentApplicationID = Constants.ProductionConsentApplicationID;
                    Constants.ConsentAudienceId = Constants.ProductionConsentAudienceId;
                    Constants.ConsentTenantId = Constants.ProductionConsentTenantId;
                    Constants.ConsentSecret = Constants.ProductionConsentSecret;
                    break;

            }
            // RELOAD STATIC URLS
            UrlConstants.ReloadStaticUrls();
            // Runs after ReloadStaticUrls so that the rebuilt MSAL client reads
            // UrlConstants.Authority only after the URLs are reloaded for the new portal.
            MicrosoftIdentityHelper.RelaodPublicClientApplication();

            // RETURN CURRENT
            return myPortal;
        }

        /// <summary>
        /// Maps a bare two-letter language code to a language-region tag. Matching is exact and
        /// case-sensitive: "it" becomes "it-IT", while "IT", "pt" or an already regional tag come
        /// back unchanged, and null returns null.
        /// </summary>
        public static string AddRegion(string language)
        {
            switch (language)
            {
                case "fr":
                    language = "fr-FR";
                    break;
                case "en":
                    language = "en-GB";
                    break;
                case "es":
                    language = "es-ES";
                    break;
                case "cs":
                    language = "cs-CZ";
                    break;              
                case "de":
                    language = "de-DE";
                    break;
                case "el":
                    language = "el-GR";
                    break;
                case "hu":
                    language = "hu-HU";
                    break;
                case "it":
                    language = "it-IT";
                    break;
                case "nl":
                    language = "nl_NL";
                    break;
                case "ro":
                    language = "ro_RO";
                    break;
            }
            return language;
        }
    }
}
