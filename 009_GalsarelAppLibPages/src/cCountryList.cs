/*
 * Maps two-letter country codes to localized country names, and converts between codes, names,
 * culture strings and positions in an alphabetical list of names. The constructor fills a private
 * dictionary once. CountriesList returns the names sorted, and the two GetIndex methods sort the
 * same dictionary by name with the same default string comparer, so under the same current culture
 * an index they return points at that country's name in CountriesList. GetCodeFromCountry and
 * GetCountryFromCode look up in opposite directions, falling back to null and to the GB name
 * respectively. Every lookup scans or re-sorts the dictionary on each call, and nothing is cached.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Localization;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Each constructor call reads the AppResources values at that moment and stores them, so an
    /// instance keeps whatever names those properties returned when it was built.
    /// </summary>
    public class cCountryList
    {
        /// <summary>
        /// Returns a new list on each read, sorted with the default culture-sensitive string
        /// comparer. Changing the returned list does not affect the dictionary, and two reads give
        /// two distinct lists.
        /// </summary>
        public List<string> CountriesList
        {
            get {var countries = dicCountries.Values.ToList(); countries.Sort(); return countries; }
        }

        /// <summary>
        /// Key is the upper-case two-letter code and value is the display name. Keys use the
        /// default ordinal string equality, so lookups by code are case-sensitive.
        /// </summary>
        private Dictionary<string, string> dicCountries = new Dictionary<string, string>();

        /// <summary>
        /// Replaces the field's initial empty dictionary with the full table. The collection
        /// initializer calls Add for each pair, so a repeated code would throw ArgumentException
        /// here and the object would not be created. The listed order has no effect on results,
        /// because every consumer sorts by name.
        /// </summary>
        public cCountryList()
        {
            dicCountries = new Dictionary<string, string>
            {
                {"AD", AppResources.COUNTRY_AD},
                {"AE", AppResources.COUNTRY_AE} ,
                {"AF", AppResources.COUNTRY_AF} ,
                {"AG", AppResources.COUNTRY_AG} ,
                {"AI", AppResources.COUNTRY_AI} ,
                {"AL", AppResources.COUNTRY_AL} ,
                {"AM", AppResources.COUNTRY_AM} ,
                {"AN", AppResources.COUNTRY_AN} ,
                {"AO", AppResources.COUNTRY_AO} ,
                {"AQ", AppResources.COUNTRY_AQ} ,
                {"AR", AppResources.COUNTRY_AR} ,
                {"AS", AppResources.COUNTRY_AS} ,
                {"AT", AppResources.COUNTRY_AT} ,
                {"AU", AppResources.COUNTRY_AU} ,
                {"AW", AppResources.COUNTRY_AW} ,
                {"AX", AppResources.COUNTRY_AX} ,
                {"AZ", AppResources.COUNTRY_AZ} ,
                {"BA", AppResources.COUNTRY_BA} ,
                {"BB", AppResources.COUNTRY_BB} ,
                {"BD", AppResources.COUNTRY_BD} ,
                {"BE", AppResources.COUNTRY_BE} ,
                {"BF", AppResources.COUNTRY_BF} ,
                {"BG", AppResources.COUNTRY_BG} ,
                {"BH", AppResources.COUNTRY_BH} ,
                {"BI", AppResources.COUNTRY_BI} ,
                {"BJ", AppResources.COUNTRY_BJ} ,
                {"BL", AppResources.COUNTRY_BL} ,
                {"BM", AppResources.COUNTRY_BM} ,
                {"BN", AppResources.COUNTRY_BN} ,
                {"BO", AppResources.COUNTRY_BO} ,
                {"BQ", AppResources.COUNTRY_BQ} ,
                {"BR", AppResources.COUNTRY_BR} ,
                {"BS", AppResources.COUNTRY_BS} ,
                {"BT", AppResources.COUNTRY_BT} ,
                {"BV", AppResources.COUNTRY_BV} ,
                {"BW", AppResources.COUNTRY_BW} ,
                {"BY", AppResources.COUNTRY_BY} ,
                {"BZ", AppResources.COUNTRY_BZ} ,
                {"CA", AppResources.COUNTRY_CA} ,
                {"CC", AppResources.COUNTRY_CC} ,
                {"CD", AppResources.COUNTRY_CD} ,
                {"CF", AppResources.COUNTRY_CF} ,
                {"CG", AppResources.COUNTRY_CG} ,
                {"CH", AppResources.COUNTRY_CH} ,
                {"CI", AppResources.COUNTRY_CI} ,
                {"CK", AppResources.COUNTRY_CK} ,
                {"CL", AppResources.COUNTRY_CL} ,
                {"CM", AppResources.COUNTRY_CM} ,
                {"CN", AppResources.COUNTRY_CN} ,
                {"CO", AppResources.COUNTRY_CO} ,
                {"CR", AppResources.COUNTRY_CR} ,
                {"CU", AppResources.COUNTRY_CU} ,
                {"CV", AppResources.COUNTRY_CV} ,
                {"CW", AppResources.COUNTRY_CW} ,
                {"CX", AppResources.COUNTRY_CX} ,
                {"CY", AppResources.COUNTRY_CY} ,
                {"CZ", AppResources.COUNTRY_CZ} ,
                {"DE", AppResources.COUNTRY_DE} ,
                {"DJ", AppResources.COUNTRY_DJ} ,
                {"DK", AppResources.COUNTRY_DK} ,
                {"DM", AppResources.COUNTRY_DM} ,
                {"DO", AppResources.COUNTRY_DO} ,
                {"DZ", AppResources.COUNTRY_DZ} ,
                {"EC", AppResources.COUNTRY_EC} ,
                {"EE", AppResources.COUNTRY_EE} ,
                {"EG", AppResources.COUNTRY_EG} ,
                {"EH", AppResources.COUNTRY_EH} ,
                {"ER", AppResources.COUNTRY_ER} ,
                {"ES", AppResources.COUNTRY_ES} ,
                {"ET", AppResources.COUNTRY_ET} ,
                {"FI", AppResources.COUNTRY_FI} ,
                {"FJ", AppResources.COUNTRY_FJ} ,
                {"FK", AppResources.COUNTRY_FK} ,
                {"FM", AppResources.COUNTRY_FM} ,
                {"FO", AppResources.COUNTRY_FO} ,
                {"FR", AppResources.COUNTRY_FR} ,
                {"GA", AppResources.COUNTRY_GA} ,
                {"GB", AppResources.COUNTRY_GB} ,
                {"GD", AppResources.COUNTRY_GD} ,
                {"GE", AppResources.COUNTRY_GE} ,
                {"GF", AppResources.COUNTRY_GF} ,
                {"GG", AppResources.COUNTRY_GG} ,
                {"GH", AppResources.COUNTRY_GH} ,
                {"GI", AppResources.COUNTRY_GI} ,
                {"GL", AppResources.COUNTRY_GL} ,
                {"GM", AppResources.COUNTRY_GM} ,
                {"GN", AppResources.COUNTRY_GN} ,
                {"GP", AppResources.COUNTRY_GP} ,
                {"GQ", AppResources.COUNTRY_GQ} ,
                {"GR", AppResources.COUNTRY_GR} ,
                {"GS", AppResources.COUNTRY_GS} ,
                {"GT", AppResources.COUNTRY_GT} ,
                {"GU", AppResources.COUNTRY_GU} ,
                {"GW", AppResources.COUNTRY_GW} ,
                {"GY", AppResources.COUNTRY_GY} ,
                {"HK", AppResources.COUNTRY_HK} ,
                {"HM", AppResources.COUNTRY_HM} ,
                {"HN", AppResources.COUNTRY_HN} ,
                {"HR", AppResources.COUNTRY_HR} ,
                {"HT", AppResources.COUNTRY_HT} ,
                {"HU", AppResources.COUNTRY_HU} ,
                {"ID", AppResources.COUNTRY_ID} ,
                {"IE", AppResources.COUNTRY_IE} ,
                {"IL", AppResources.COUNTRY_IL} ,
                {"IM", AppResources.COUNTRY_IM} ,
                {"IN", AppResources.COUNTRY_IN} ,
                {"IO", AppResources.COUNTRY_IO} ,
                {"IQ", AppResources.COUNTRY_IQ} ,
                {"IR", AppResources.COUNTRY_IR} ,
                {"IS", AppResources.COUNTRY_IS} ,
                {"IT", AppResources.COUNTRY_IT} ,
                {"JE", AppResources.COUNTRY_JE} ,
                {"JM", AppResources.COUNTRY_JM} ,
                {"JO", AppResources.COUNTRY_JO} ,
                {"JP", AppResources.COUNTRY_JP} ,
                {"KE", AppResources.COUNTRY_KE} ,
                {"KG", AppResources.COUNTRY_KG} ,
                {"KH", AppResources.COUNTRY_KH} ,
                {"KI", AppResources.COUNTRY_KI} ,
                {"KM", AppResources.COUNTRY_KM} ,
                {"KN", AppResources.COUNTRY_KN} ,
                {"KP", AppResources.COUNTRY_KP} ,
                {"KR", AppResources.COUNTRY_KR} ,
                {"KW", AppResources.COUNTRY_KW} ,
                {"KY", AppResources.COUNTRY_KY} ,
                {"KZ", AppResources.COUNTRY_KZ} ,
                {"LA", AppResources.COUNTRY_LA} ,
                {"LB", AppResources.COUNTRY_LB} ,
                {"LC", AppResources.COUNTRY_LC} ,
                {"LI", AppResources.COUNTRY_LI} ,
                {"LK", AppResources.COUNTRY_LK} ,
                {"LR", AppResources.COUNTRY_LR} ,
                {"LS", AppResources.COUNTRY_LS} ,
                {"LT", AppResources.COUNTRY_LT} ,
                {"LU", AppResources.COUNTRY_LU} ,
                {"LV", AppResources.COUNTRY_LV} ,
                {"LY", AppResources.COUNTRY_LY} ,
                {"MA", AppResources.COUNTRY_MA} ,
                {"MC", AppResources.COUNTRY_MC} ,
                {"MD", AppResources.COUNTRY_MD} ,
                {"ME", AppResources.COUNTRY_ME} ,
                {"MF", AppResources.COUNTRY_MF} ,
                {"MG", AppResources.COUNTRY_MG} ,
                {"MH", AppResources.COUNTRY_MH} ,
                {"MK", AppResources.COUNTRY_MK} ,
                {"ML", AppResources.COUNTRY_ML} ,
                {"MM", AppResources.COUNTRY_MM} ,
                {"MN", AppResources.COUNTRY_MN} ,
                {"MO", AppResources.COUNTRY_MO} ,
                {"MP", AppResources.COUNTRY_MP} ,
                {"MQ", AppResources.COUNTRY_MQ} ,
                {"MR", AppResources.COUNTRY_MR} ,
                {"MS", AppResources.COUNTRY_MS} ,
                {"MT", AppResources.COUNTRY_MT} ,
                {"MU", AppResources.COUNTRY_MU} ,
                {"MV", AppResources.COUNTRY_MV} ,
                {"MW", AppResources.COUNTRY_MW} ,
                {"MX", AppResources.COUNTRY_MX} ,
                {"MY", AppResources.COUNTRY_MY} ,
                {"MZ", AppResources.COUNTRY_MZ} ,
                {"NA", AppResources.COUNTRY_NA} ,
                {"NC", AppResources.COUNTRY_NC} ,
                {"NE", AppResources.COUNTRY_NE} ,
                {"NF", AppResources.COUNTRY_NF} ,
                {"NG", AppResources.COUNTRY_NG} ,
                {"NI", AppResources.COUNTRY_NI} ,
                {"NL", AppResources.COUNTRY_NL} ,
                {"NO", AppResources.COUNTRY_NO} ,
                {"NP", AppResources.COUNTRY_NP} ,
                {"NR", AppResources.COUNTRY_NR} ,
                {"NU", AppResources.COUNTRY_NU} ,
                {"NZ", AppResources.COUNTRY_NZ} ,
                {"OM", AppResources.COUNTRY_OM} ,
                {"PA", AppResources.COUNTRY_PA} ,
                {"PE", AppResources.COUNTRY_PE} ,
                {"PF", AppResources.COUNTRY_PF} ,
                {"PG", AppResources.COUNTRY_PG} ,
                {"PH", AppResources.COUNTRY_PH} ,
                {"PK", AppResources.COUNTRY_PK} ,
                {"PL", AppResources.COUNTRY_PL} ,
                {"PM", AppResources.COUNTRY_PM} ,
                {"PN", AppResources.COUNTRY_PN} ,
                {"PR", AppResources.COUNTRY_PR} ,
                {"PS", AppResources.COUNTRY_PS} ,
                {"PT", AppResources.COUNTRY_PT} ,
                {"PW", AppResources.COUNTRY_PW} ,
                {"PY", AppResources.COUNTRY_PY} ,
                {"QA", AppResources.COUNTRY_QA} ,
                {"RE", AppResources.COUNTRY_RE} ,
                {"RO", AppResources.COUNTRY_RO} ,
                {"RS", AppResources.COUNTRY_RS} ,
                {"RU", AppResources.COUNTRY_RU} ,
                {"RW", AppResources.COUNTRY_RW} ,
                {"SA", AppResources.COUNTRY_SA} ,
                {"SB", AppResources.COUNTRY_SB} ,
                {"SC", AppResources.COUNTRY_SC} ,
                {"SD", AppResources.COUNTRY_SD} ,
                {"SE", AppResources.COUNTRY_SE} ,
                {"SG", AppResources.COUNTRY_SG} ,
                {"SH", AppResources.COUNTRY_SH} ,
                {"SI", AppResources.COUNTRY_SI} ,
                {"SJ", AppResources.COUNTRY_SJ} ,
                {"SL", AppResources.COUNTRY_SL} ,
                {"SK", AppResources.COUNTRY_SK} ,
                {"SM", AppResources.COUNTRY_SM} ,
                {"SN", AppResources.COUNTRY_SN} ,
                {"SO", AppResources.COUNTRY_SO} ,
                {"SR", AppResources.COUNTRY_SR} ,
                {"SS", AppResources.COUNTRY_SS} ,
                {"ST", AppResources.COUNTRY_ST} ,
                {"SV", AppResources.COUNTRY_SV} ,
                {"SX", AppResources.COUNTRY_SX} ,
                {"SY", AppResources.COUNTRY_SY} ,
                {"SZ", AppResources.COUNTRY_SZ} ,
                {"TC", AppResources.COUNTRY_TC} ,
                {"TD", AppResources.COUNTRY_TD} ,
                {"TF", AppResources.COUNTRY_TF} ,
                {"TG", AppResources.COUNTRY_TG} ,
                {"TH", AppResources.COUNTRY_TH} ,
                {"TJ", AppResources.COUNTRY_TJ} ,
                {"TK", AppResources.COUNTRY_TK} ,
                {"TL", AppResources.COUNTRY_TL} ,
                {"TM", AppResources.COUNTRY_TM} ,
                {"TN", AppResources.COUNTRY_TN} ,
                {"TO", AppResources.COUNTRY_TO} ,
                {"TR", AppResources.COUNTRY_TR} ,
                {"TT", AppResources.COUNTRY_TT} ,
                {"TV", AppResources.COUNTRY_TV} ,
                {"TW", AppResources.COUNTRY_TW} ,
                {"TZ", AppResources.COUNTRY_TZ} ,
                {"UA", AppResources.COUNTRY_UA} ,
                {"UG", AppResources.COUNTRY_UG} ,
                {"UM", AppResources.COUNTRY_UM} ,
                {"US", AppResources.COUNTRY_US} ,
                {"UY", AppResources.COUNTRY_UY} ,
                {"UZ", AppResources.COUNTRY_UZ} ,
                {"VA", AppResources.COUNTRY_VA} ,
                {"VC", AppResources.COUNTRY_VC} ,
                {"VE", AppResources.COUNTRY_VE} ,
                {"VG", AppResources.COUNTRY_VG} ,
                {"VI", AppResources.COUNTRY_VI} ,
                {"VN", AppResources.COUNTRY_VN} ,
                {"VU", AppResources.COUNTRY_VU} ,
                {"WF", AppResources.COUNTRY_WF} ,
                {"WS", AppResources.COUNTRY_WS} ,
                {"YE", AppResources.COUNTRY_YE} ,
                {"YT", AppResources.COUNTRY_YT} ,
                {"ZA", AppResources.COUNTRY_ZA} ,
                {"ZM", AppResources.COUNTRY_ZM} ,
                {"ZW", AppResources.COUNTRY_ZW}
            };
        }
        /// <summary>
        /// Turns a culture string into a country code and returns that code's index in the
        /// name-sorted list, or -1. Example: "it-IT" has a hyphen, so Split gives ["it","IT"];
        /// element 1 is "IT", upper-casing keeps it, no switch case applies, and the position of
        /// the IT entry among the alphabetically sorted names is returned.
        /// </summary>
        public int GetIndexFromCultureCode(string culture)
        {
            string externalCountryCode = culture;
            // Any exception becomes -1. For instance, a null culture fails at Contains and lands
            // in the catch, as does anything thrown by Utils.AddRegion.
            try
            {

                // Only a string without a hyphen is passed to Utils.AddRegion, and what it returns
                // decides whether the next branch applies.
                if (!externalCountryCode.Contains("-"))
                {
                    externalCountryCode = Utils.AddRegion(externalCountryCode);
                }
                // When a hyphen is present, only the second segment is kept. "fr-FR" gives "FR", a
                // three-part "a-b-c" gives "b", and a trailing hyphen as in "fr-" gives an empty
                // segment.
                if (externalCountryCode.Contains("-"))
                {
                    externalCountryCode = externalCountryCode.Split('-')[1];
                }
                // Upper-casing lets "it-it" match the upper-case, case-sensitive dictionary keys
                // just as "it-IT" does.
                if (!string.IsNullOrEmpty(externalCountryCode))
                {
                    externalCountryCode = externalCountryCode.ToUpper();
                }
                // Maps leftovers that are not country keys: an empty segment and "EN" become "GB",
                // "CS" becomes "CZ", and "EL" becomes "GR". These cases are reached when the
                // string is still a bare language code after the previous steps; for example, "cs"
                // left without a hyphen becomes "CS" and then "CZ". Any other code passes through
                // unchanged and yields -1 below if it is not a key.
                switch (externalCountryCode)
                {
                    case "":
                    case "EN":
                        externalCountryCode = "GB";
                        break;
                    case "CS":
                        externalCountryCode = "CZ";
                        break;
                    case "EL":
                        externalCountryCode = "GR";
                        break;
                }

                // Sorts the pairs by name with a stable sort and the default comparer, copies them
                // to a list, and returns the position of the first pair whose key equals the code.
                // FindIndex gives -1 when none does, and the sort is redone on every call.
                return dicCountries.OrderBy(p => p.Value).ToList().FindIndex(pair => pair.Key == externalCountryCode);

            }
            catch (Exception ex)
            {
                // This is the same -1 as for a code that is not found, so callers cannot tell a
                // failure from an absent code.
                return -1;
            }
        }
        /// <summary>
        /// Reverse lookup by display name with a linear scan. string.Equals is ordinal and
        /// case-sensitive, so the name must match the stored text exactly, as it does when taken
        /// from CountriesList.
        /// </summary>
        public string GetCodeFromCountry(string countryDesc)
        {
            try
            {
                // When nothing matches, FirstOrDefault yields the default pair, whose Key is null,
                // so the method returns null rather than the catch branch's value. The catch is
                // reached only if something throws, such as a stored name being null.
                KeyValuePair<string,string> Country =  dicCountries.FirstOrDefault(p => p.Value.Equals(countryDesc));
                return Country.Key;
            }
            catch (Exception ex)
            {
                return "";
            }
           
        }
        /// <summary>
        /// Returns the stored name for an exact, case-sensitive code, and the GB name for any code
        /// that is not a key, so "gb" and "XX" both give the GB name. A null code makes TryGetValue
        /// throw ArgumentNullException, which is not caught here.
        /// </summary>
        public string GetCountryFromCode(string code)
        {
            if (dicCountries != null)
            {
                string countryDescription;
                if (dicCountries.TryGetValue(code, out countryDescription))
                {
                    return countryDescription;
                }
            }
            // The fallback reads AppResources.COUNTRY_GB at call time rather than the value stored
            // in the dictionary.
            return AppResources.COUNTRY_GB;
        }
        /// <summary>
        /// Works like the last step of GetIndexFromCultureCode but without any normalization, so
        /// the code must already be an upper-case key: "it" gives -1 while "IT" gives the IT
        /// position. The result indexes the same name order that CountriesList uses.
        /// </summary>
        public int GetIndexFromCountryCode(string code)
        {
            try
            {
                return dicCountries.OrderBy(p => p.Value).ToList().FindIndex(pair => pair.Key == code);
            }
            catch (Exception ex)
            {
                // Same -1 as a code that is absent from the dictionary.
                return -1;
            }
           
            
        }
     }
}
