/*
 * Opens the about page, the help, the problem report and the rating from the side menu, then
 * checks what the app sends outside itself. Links are checked in the intents recorded on the
 * device context, or in the URIs recorded by HeadlessPlatform. The report is checked in text files
 * under the app directory and in the device's "send_log" values.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Galsarel.Tests
{
    // The about page, help, the report of a problem and the rating from the program's start (the seed user's
    // saved login and home), each opened by its side menu row; what the app opens outside goes to the device's recorders.
    public class OtherJobsTests : JobTest
    {
        /// <summary>
        /// The recorded intents are read under a lock on the list itself. A match needs the
        /// intent's Data to equal the given URI exactly.
        /// </summary>
        internal static bool Opened(string uri)
        {
            lock (Context.StartedActivities)
                return Context.StartedActivities.Any(i => i.Data?.ToString() == uri);
        }

        /// <summary>
        /// Takes the first view, in tree order, that has a gesture recognizer and contains a label
        /// with exactly this text; an outer container with recognizers would match before the row
        /// itself.
        /// </summary>
        static View Link(string text) => Tree(Shown).OfType<View>().First(v => v.GestureRecognizers.Any() && Tree(v).OfType<Label>().Any(l => l.Text == text));

        [Fact]
        public void A11_TheAboutPageShowsTheVersionAndOpensTheWeatherCredits()
        {
            StartLoggedIn(AppResources.SWIPEMENU_ABOUT);
            WaitFor(() => Shown is Galsarel.App.LibPages.UserManager.View.AboutView);
            Assert.True(Says(DependencyService.Get<ICustomApp>().GetAppVersion()));

            Tap(Link("https://openweathermap.org/"));
            WaitFor(() => Opened("https://openweathermap.org/"));
        }

        [Fact]
        public void I1_HelpOpensTheOnlineHelp()
        {
            StartLoggedIn(AppResources.SWIPEMENU_HELP);
            WaitFor(() => Shown is Galsarel.App.LibPages.Help.Views.HelpView);

            Tap(Link(AppResources.HELP_FAQ));
            WaitFor(() => Opened(UrlConstants.CalberixHelpUrl));
        }

        [Fact]
        public void I2_I3_AReportedProblemIsSentWithTheAppsAndTheThermostatsLog()
        {
            // The home's thermostat reached first.
            StartLoggedIn();
            // Gateway 3 must be connected before the report is sent, because the thermostat is
            // asked for its log.
            WaitFor(() => DependencyService.Get<Galsarel.App.LibPages.Service.IConnectionService>().GetGatewayConnection(3)?.LocalConnection == true);
            MenuTap(AppResources.SWIPEMENU_HELP);
            WaitFor(() => Shown is Galsarel.App.LibPages.Help.Views.HelpView);
            Tap(Link(AppResources.HelpReportProblem));
            WaitFor(() => Shown is Galsarel.App.LibPages.Help.Views.ReportProblemView);

            Ui(() => Tree(Shown).OfType<Editor>().Single().Text = "The display stays dark");
            Tap(Tree(Shown).OfType<DefaultButton>().Single());
            // Every .txt file in the app directory and its subfolders is searched until one
            // contains the typed description.
            WaitFor(() => Directory.EnumerateFiles(HeadlessPlatform.AppDirectory, "*.txt", SearchOption.AllDirectories)
                .Any(f => File.ReadAllText(f).Contains("The display stays dark")));
            // I3: the thermostat is asked to send its log under the same id.
            WaitFor(() => device.Values("send_log").ContainsKey("u_code"));
        }

        [Fact]
        public void I4_RateUsOpensTheStoreForAHighRating()
        {
            StartLoggedIn(AppResources.RATE_US);
            // The rating opens as a modal page, so it is found on the modal stack rather than the
            // Detail stack.
            WaitFor(() => Main.Navigation.ModalStack.LastOrDefault() is RatingView);
            Page rating = Ui(() => Main.Navigation.ModalStack.Last());
            var vm = (RatingViewModel)rating.BindingContext;

            Ui(() => Tree(rating).OfType<Syncfusion.SfRating.XForms.SfRating>().First().Value = 5);
            Tap(Tree(rating).OfType<Button>().First(b => b.Command == vm.ContinueCommand));
            WaitFor(() => vm.HighRateFeedbackIsVisible);
            // The popup takes one tap per half second: the store's button is tapped until it answers.
            var store = new Uri(UrlConstants.AndroidStoreUriVELVERO);
            WaitFor(() =>
            {
                // The store button is tapped again only while the store URI has not been opened.
                // The loop ends once the modal stack is empty.
                if (!HeadlessPlatform.OpenedUris.Contains(store))
                    Tap(Tree(rating).OfType<Button>().First(b => b.Command == vm.OpenStoreCommand));
                System.Threading.Thread.Sleep(200);
                return !Main.Navigation.ModalStack.Any();
            });
            Assert.Contains(store, HeadlessPlatform.OpenedUris);
        }
    }
}
