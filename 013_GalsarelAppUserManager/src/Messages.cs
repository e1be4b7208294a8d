using System.Collections.Generic;
using System.Threading.Tasks;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.UserManager
{
    /// <summary>
    /// Messages shown to the user as an alert on a page: the text of a resource key, with each
    /// parameter's name (e.g. "@Email") replaced by its value.
    /// </summary>
    public class Messages
    {
        public static Messages Instance { get; } = new Messages();

        public void Show(string title, Page page, string key, Dictionary<string, object> Params = null)
        {
            _ = ShowAsync(title, page, key, Params);
        }

        public Task ShowAsync(string title, Page page, string key, Dictionary<string, object> Params = null)
        {
            string text = AppResources.ResourceManager.GetString(key) ?? key;
            foreach (KeyValuePair<string, object> param in Params ?? new Dictionary<string, object>())
                text = text.Replace(param.Key, param.Value?.ToString());
            return page.DisplayAlert(title ?? string.Empty, text, AppResources.OK);
        }
    }
}
