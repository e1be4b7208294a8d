/*
 * Keeps one app-wide MSAL public client application in the static PCA field.
 * RelaodPublicClientApplication rebuilds it from the client id, a redirect URI built from that id,
 * the B2C authority and the iOS keychain group.
 */
using System;

namespace Galsarel.App.Common.Thermostat
{
    public class MicrosoftIdentityHelper
    {
        public static Microsoft.Identity.Client.IPublicClientApplication PCA;
        public static object UiParent = null;
        static string Base64UrlDecode(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = Convert.FromBase64String(s);
            var decoded = System.Text.Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
            return decoded;
        }
        /// <summary>
        /// Each call replaces PCA with a new instance, so code still holding the old one keeps the
        /// old authority. SetApiUrlsAndConstants calls this after it switches portals.
        /// </summary>
        public static void RelaodPublicClientApplication()
        {
            PCA = Microsoft.Identity.Client.PublicClientApplicationBuilder.Create(Constants.ClientId)
                                .WithRedirectUri($"msal{Constants.ClientId}://auth")
                                .WithB2CAuthority(UrlConstants.Authority)
                                .WithIosKeychainSecurityGroup(Constants.ApplicationGroupName)
                                .Build();
        }
    }

}
