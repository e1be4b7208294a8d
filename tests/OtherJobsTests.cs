using System;
using System.IO;
using System.Linq;
using Android.Content;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.Thermostat;
using Galsarel.App.Thermostat.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Galsarel.Tests
{
    // The about page, help, the report of a problem, the rating and the new-version notice from the program's
    // start (a cached login with the seed's home); what the app opens outside goes to the device's recorders.
    public class OtherJobsTests : JobTest
    {
        internal static bool Opened(string uri)
        {
            lock (Context.StartedActivities)
                return Context.StartedActivities.Any(i => i.Data?.ToString() == uri);
        }

        static View Link(string text) => Tree(Shown).OfType<View>().First(v => v.GestureRecognizers.Any() && Tree(v).OfType<Label>().Any(l => l.Text == text));

        [Fact]
        public void A11_TheAboutPageShowsTheVersionAndOpensTheWeatherCredits()
        {
            StartLoggedIn(enPagesType.About);
            WaitFor(() => Shown is Galsarel.App.LibPages.UserManager.View.AboutView);
            Assert.True(Says(DependencyService.Get<ICustomApp>().GetAppVersion()));

            Tap(Link("https://openweathermap.org/"));
            WaitFor(() => Opened("https://openweathermap.org/"));
        }

        [Fact]
        public void I1_HelpOpensTheOnlineHelp()
        {
            StartLoggedIn(enPagesType.SupportHelp);
            WaitFor(() => Shown is Galsarel.App.LibPages.Help.Views.HelpView);

            Tap(Link(AppResources.HELP_FAQ));
            WaitFor(() => Opened(UrlConstants.CalberixHelpUrl));
        }

        [Fact]
        public void I2_I3_AReportedProblemIsSentWithTheAppsAndTheThermostatsLog()
        {
            // The thermostat reached from its dashboard first.
            StartLoggedIn(enPagesType.Thermostat);
            WaitFor(() => DependencyService.Get<Galsarel.App.LibPages.Service.IConnectionService>().GetGatewayConnection(1)?.LocalConnection == true);
            Navigate(enPagesType.SupportHelp);
            WaitFor(() => Shown is Galsarel.App.LibPages.Help.Views.HelpView);
            Tap(Link(AppResources.HelpReportProblem));
            WaitFor(() => Shown is Galsarel.App.LibPages.Help.Views.ReportProblemView);

            Tree(Shown).OfType<Editor>().Single().Text = "The display stays dark";
            Device.BeginInvokeOnMainThread(() => Tree(Shown).OfType<DefaultButton>().Single().SendClicked());
            WaitFor(() => Directory.EnumerateFiles(HeadlessPlatform.AppDirectory, "*.txt", SearchOption.AllDirectories)
                .Any(f => File.ReadAllText(f).Contains("The display stays dark")));
            // I3: the thermostat is asked to send its log under the same id.
            WaitFor(() => device.Values("send_log").ContainsKey("u_code"));
        }

        [Fact]
        public void I4_RateUsOpensTheStoreForAHighRating()
        {
            StartLoggedIn(enPagesType.Thermostat);
            var menu = ((SideMenuView)Main.Master).VM;
            Device.BeginInvokeOnMainThread(() => menu.ItemSelectedCommand.Execute(menu.AccountItems.First(i => i.PageType == enPagesType.Rate)));
            WaitFor(() => Main.Navigation.ModalStack.LastOrDefault() is RatingView);
            Page rating = Main.Navigation.ModalStack.Last();
            var vm = (RatingViewModel)rating.BindingContext;

            Tree(rating).OfType<Syncfusion.SfRating.XForms.SfRating>().First().Value = 5;
            Tree(rating).OfType<Button>().First(b => b.Command == vm.ContinueCommand).SendClicked();
            WaitFor(() => vm.HighRateFeedbackIsVisible);
            // The popup takes one tap per half second: the store's button is tapped until it answers.
            var store = new Uri(UrlConstants.AndroidStoreUriVELVERO);
            WaitFor(() =>
            {
                if (!HeadlessPlatform.OpenedUris.Contains(store))
                    Device.BeginInvokeOnMainThread(() => Tree(rating).OfType<Button>().First(b => b.Command == vm.OpenStoreCommand).SendClicked());
                System.Threading.Thread.Sleep(200);
                return !Main.Navigation.ModalStack.Any();
            });
            Assert.Contains(store, HeadlessPlatform.OpenedUris);
        }
    }
}
