// Stand-in for the Rg.Plugins.Popup package (not served): popup pages on a stack of their own,
// above the app's navigation.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new Navigation();

        class Navigation : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack;

            /// <summary>
            /// animate is ignored and nothing is drawn: the page is only put on the stack and sent
            /// Appearing, whereas the package shows it above the current page.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                stack.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAllAsync(bool animate = true)
            {
                while (stack.Count > 0)
                {
                    var page = stack[stack.Count - 1];
                    stack.RemoveAt(stack.Count - 1);
                    page.SendDisappearing();
                }
                return Task.CompletedTask;
            }
        }
    }
}
