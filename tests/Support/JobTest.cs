using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.Thermostat;
using Galsarel.App.Thermostat.Pages;
using Galsarel.Stubs.Cloud;
using it.calravia.thermostat;
using RESTsrv.Client;
using Syncfusion.XForms.PopupLayout;
using Thermostat;
using Xamarin.Forms;
using Xunit;
using Program = Android.Runtime.Program;

namespace Galsarel.Tests
{
    // Base of the job tests that run from the program's start: the cloud stand-in with its seed
    // (stubs/Cloud/seed.json), the thermostat stand-in answering at 127.0.0.1, the app's addresses pointed
    // at them, and the helpers that read and drive the pages shown.
    public abstract class JobTest : FormsTest, IDisposable
    {
        protected readonly CloudServer cloud = new CloudServer();
        protected readonly ThermostatDevice device = new ThermostatDevice(new ThermostatSettings());

        protected JobTest()
        {
            cloud.Load(File.ReadAllText("../../../../stubs/Cloud/seed.json"));
            string url = "http://127.0.0.1:" + cloud.Start(0);
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", url);
            Environment.SetEnvironmentVariable("GALSAREL_OUTOFSERVICE_URL", url + "/outofservice.json");
            Environment.SetEnvironmentVariable("GALSAREL_PROBE_URL", url + "/outofservice.json");
            Environment.SetEnvironmentVariable("GALSAREL_WEATHER_URL", url + "/data/2.5/weather");
            Environment.SetEnvironmentVariable("GALSAREL_MQTT_URL", "tcp://127.0.0.1:1");
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo>();
            (cAppData.Instance.Token, cAppData.Instance.LoginRequired, cAppData.Instance.LoginNotBkRequired) = ("", false, false);
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppDataLogin.Instance.RememberLogin) = ("", "", 0);
            device.Start();
        }

        public new void Dispose()
        {
            Stop();
            device.Dispose();
            cloud.Stop();
            // The addresses stay this machine's: the app's background work (push registration, re-login) outlives the test.
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("", "");
            base.Dispose();
        }

        static Thread mainThread;

        // The app started as the host starts it (Program.Run: a main thread of its own with its loop), once
        // MainActivity's start has run on it. A settings file that the previous test's app wrote into this
        // test's folder in its last moments is not what this start loads.
        protected static void Launch()
        {
            string settings = Path.Combine(Xamarin.Forms.Platform.Android.HeadlessPlatform.AppDirectory, "UserFiles", "settings.xml");
            if (File.Exists(settings))
                File.Delete(settings);
            mainThread = new Thread(() => Program.Run(typeof(MainActivity).Assembly)) { IsBackground = true, Name = "main" };
            mainThread.Start();
            Assert.True(SpinWait.SpinUntil(() => Program.Activity != null, 60000));
            Ui(() => 0);
        }

        // The app leaves the screen and its main loop ends.
        protected static void Stop()
        {
            Program.Stop();
            mainThread?.Join(30000);
            mainThread = null;
        }

        // A start with the seed user's saved login and home as the cloud numbers them (plant 2, its gateway 3 at
        // 127.0.0.1 and the others given): the home, logged in again in the background; then the side menu's row.
        protected static void StartLoggedIn(string row = null, params GWsInfo[] others)
        {
            (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password) = ("user@example.com", "Password1");
            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
            var plant = new PlantGWsInfo { ID = 2, Name = "Home", Lat = 45.46, Lng = 9.19 };
            plant.Gateways.Add(new GWsInfo(3, 2, "00:03:50:00:00:01", "Living room", "12345", 0, "") { IPAddress = "127.0.0.1" });
            plant.Gateways.AddRange(others);
            cAppData.Instance.PlantGatewaysInfo = new List<PlantGWsInfo> { plant };
            (cAppData.Instance.PlantID, cAppData.Instance.GatewayID) = (2, 3);
            Launch();
            WaitFor(() => (Shown is Galsarel.App.LibPages.Thermostat.Views.ProgramModeView || Shown is Galsarel.App.LibPages.Thermostat.Views.DashboardView) && cAppData.Instance.Token != "");
            if (row != null)
                MenuTap(row);
        }

        // Runs on the app's main thread and waits for it, as a finger's tap and the screen's reading do.
        [ThreadStatic] static bool onMain;

        protected static T Ui<T>(Func<T> f)
        {
            if (onMain)
                return f();
            T result = default;
            Exception error = null;
            var done = new ManualResetEventSlim();
            Device.BeginInvokeOnMainThread(() =>
            {
                onMain = true;
                try { result = f(); } catch (Exception e) { error = e; } finally { onMain = false; done.Set(); }
            });
            if (!done.Wait(30000))
                throw new TimeoutException("The main thread is blocked.");
            if (error != null)
                throw new AggregateException(error);
            return result;
        }

        protected static void Ui(Action a) => Ui(() => { a(); return 0; });

        // Waits for a condition, read on the test's thread (the screen's reads go to the main thread).
        protected static void WaitFor(Func<bool> done)
        {
            Func<bool> holds = () => { try { return done(); } catch (Exception) { return false; } };
            bool held = false;
            for (int i = 0; i < 600 && !(held = holds()); i++)
                Thread.Sleep(100);
            Assert.True(held || done());
        }

        // A page that drops taps while its operation runs and for a moment after (its view model's busy flag) takes
        // them again: the flag read on the main thread, after what the main thread is doing.
        protected static void WhenFree(Galsarel.App.LibPages.ViewModel.ViewModelBase page)
            => WaitFor(() => Ui(() => !(bool)typeof(Galsarel.App.LibPages.ViewModel.ViewModelBase).GetProperty("IsOperationRunning", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page)));

        protected static MainView Main => Ui(() => (MainView)Application.Current.MainPage);

        protected static INavigation Detail => Ui(() => Main.Detail.Navigation);

        protected static Page Shown => Ui(() => Detail.ModalStack.LastOrDefault() ?? ((NavigationPage)Main.Detail).CurrentPage);

        // The view model of the page on top of the detail's stack, once it is there.
        protected static T Top<T>() where T : class
        {
            WaitFor(() => Ui(() => Detail.NavigationStack.LastOrDefault()?.BindingContext is T));
            return Ui(() => (T)Detail.NavigationStack.Last().BindingContext);
        }

        protected static List<Element> Tree(Element element) => Ui(() => All(element).ToList());

        static IEnumerable<Element> All(Element element)
            => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        protected static List<Element> Popups => Ui(() => SfPopupLayout.OpenPopups.ToArray().SelectMany(p => All(p.PopupView)).ToList());

        protected static T Control<T>(string id) where T : Element
            => Ui(() => All(Shown).Concat(Popups).OfType<T>().First(e => e.AutomationId == id));

        protected static void Type(string id, string text) => Ui(() => Control<Entry>(id).Text = text);

        protected static void Press(string id) => Tap(Control<DefaultButton>(id));

        // A control tapped as a finger taps it: a button's click, a view's tap recognizer (an image button's is its
        // inner button's).
        protected static void Tap(Element control) => Ui(() =>
        {
            if (control is Button button)
                button.SendClicked();
            else if (control is Galsarel.App.LibPages.ImageButton image)
                Tap(image.Children.OfType<DefaultButton>().Single());
            else
                ((View)control).GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped((View)control);
        });

        // The control of the page on screen or of an open popup that runs this command, tapped once the command takes it
        // (a page drops taps while it is busy).
        protected static void Press(ICommand command)
        {
            WaitFor(() => Ui(() => command.CanExecute(null)));
            Tap(Ui(() => All(Shown).Concat(Popups).First(e => Runs(e, command))));
        }

        static bool Runs(Element e, ICommand command)
            => e is Button b ? b.Command == command
            : e is ButtonNavigateLibPages n ? n.ClickCommand == command
            : e is DefaultButton d ? d.ClickCommand == command
            : e is Galsarel.App.LibPages.ImageButton i ? i.ClickCommand == command
            : e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == command);

        // The first button showing this text (as the page shows it), tapped.
        protected static void Press(Func<Element, bool> which) => Tap(Ui(() => All(Shown).Concat(Popups).First(which)));

        // The open popup's button with this text (as it shows it: an alert's are upper case), tapped once the popup shows.
        protected static void Answer(string text)
        {
            WaitFor(() => Popups.OfType<Button>().Any(b => b.Text == text));
            Press(e => e is Button b && b.Text == text);
        }

        protected static bool Says(string text) => Ui(() => All(Shown).Concat(Popups).OfType<Label>().Any(l => l.Text == text));

        // The login page's credentials typed and its button tapped.
        protected static void LogIn(string user, string password)
        {
            Type("txtUser", user);
            Type("txtPwd", password);
            Thread.Sleep(600); // the page takes one tap per half second
            Tap(Tree(Shown).OfType<DefaultButton>().Single(b => b.AutomationId == null));
        }

        // A row of the side menu tapped, the menu open.
        protected static void MenuTap(string title) => Ui(() =>
        {
            Main.IsPresented = true;
            Tap(All(Main.Master).OfType<Grid>().First(g => g.BindingContext is cMenuItem m && m.Title == title && g.GestureRecognizers.Count > 0));
        });

        // The cloud's record, read as the app reads it, with the seed user's login.
        protected static cClientREST Cloud()
            => new cClientREST("CRO", new cClientREST("CRO").LoginUser("user@example.com", "Password1", "").Result.Token);
    }
}
