/*
 * Static checks on an e-mail address and a password; each returns false instead of throwing on
 * null or malformed input.
 */
using System.Text.RegularExpressions;

namespace Galsarel.App.LibPages
{
    public static class cValidationData
    {
        public static bool IsEmailValid(string EmailIn)
        {

            try
            {
                string e = EmailIn;

                // A null input passes the first test, throws at Contains and ends in the catch as
                // false.
                if (e != "" && !EmailIn.Contains(" ")) // "  @  ."
                {
                    string[] dom = e.Split('@');
                    if (dom.Length > 1)
                    {
                        string[] rightdom = dom[1].Split('.');
                        if (rightdom[0].Length > 1 && rightdom[1].Length > 1) return true; // dominio
                    }
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsValidPassord(this string password)
        {
            if (string.IsNullOrWhiteSpace(password) ||
                password.StartsWith(" ") || password.EndsWith(" "))
            {
                    return false;
            }

            // Requires at least 8 characters, an ASCII letter, a digit and one listed symbol, so
            // "abc12345" fails for lack of a symbol.
            var hasMinLength = password.Length >= 8;
            var hasLetter = new Regex(@"[a-zA-Z]+");
            var hasDigit = new Regex(@"[0-9]+");
            var hasSpecialChar = new Regex(@"[@#$%^&*\-+=\[\]{}|\\:'`,.?!/~();<>\""\\_]");
            return hasMinLength && hasLetter.IsMatch(password) && hasDigit.IsMatch(password) && hasSpecialChar.IsMatch(password);
        }

    }
}
