// Stand-in for Mono.Android's Java.Util.Locale (the device's locale is this process's culture) and
// Java.Util.BitSet.
using System.Collections.Generic;
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language)
        {
            // Kept as given; Java lowercases it.
            Language = language;
            Country = "";
        }

        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                return new Locale(culture.TwoLetterISOLanguageName) { Country = culture.Name.Contains('-') ? new RegionInfo(culture.Name).TwoLetterISORegionName : "" };
            }
        }

        public string Language { get; }

        public string Country { get; private set; }
    }

    public class BitSet : Java.Lang.Object
    {
        readonly HashSet<int> bits = new HashSet<int>();

        /// <summary>
        /// Negative indexes are kept; Java throws.
        /// </summary>
        public void Set(int bitIndex) => bits.Add(bitIndex);
    }
}
