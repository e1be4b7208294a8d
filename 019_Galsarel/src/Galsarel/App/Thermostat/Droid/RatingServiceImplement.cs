using System;
using System.Collections.Generic;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

[assembly: Dependency(typeof(Galsarel.App.Thermostat.Droid.RatingServiceImplement))]

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// The rating page (009 RatingView) over the app's pages: on request, or once the last rating (else
    /// the install of this version) is at least the given days old.
    /// </summary>
    public class RatingServiceImplement : IRatingService
    {
        public void ShowRatingPage()
        {
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(Bootstrapper.InstanceOf<RatingView>());
        }

        public void ShowRatingPage(int daysDelay)
        {
            IDictionary<string, object> properties = Xamarin.Forms.Application.Current.Properties;
            if ((properties.TryGetValue(Constants.LastRatingDate, out object since) || properties.TryGetValue(Constants.FirstAppInstall, out since))
                && (DateTime.Today - (DateTime)since).TotalDays >= daysDelay)
            {
                ShowRatingPage();
            }
        }

        public void HideRatingPage()
        {
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
