/*
 * Registered with Xamarin.Forms' DependencyService, shows and hides the new version page as a
 * modal over the main page, and opens a link with an Android view intent.
 */
using Android.Content;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Droid.NewVersionInfoServiceImplement))]

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// The new version page (009 NewVersionInfoView) over the app's pages, and the store opened by an intent.
    /// </summary>
    public class NewVersionInfoServiceImplement : INewVersionInfoService
    {
        public void ShowNewVersionInfoPage()
        {
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(Bootstrapper.InstanceOf<NewVersionInfoView>());
        }

        public void HideNewVersionInfoPage()
        {
            // Pops whatever modal is on top, so it hides the new version page only while that page
            // is the topmost modal; the pop is not awaited.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public void OpenUri(string uri)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
            // Needed because the intent is started from the application context rather than from
            // an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
