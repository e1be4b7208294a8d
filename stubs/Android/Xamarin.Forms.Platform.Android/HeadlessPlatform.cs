// Part of the stand-in for Xamarin.Forms.Platform.Android: what its renderers do for pages (answer alerts,
// mark shown pages platform-enabled, raise Appearing/Disappearing on navigation and for a flyout page's
// pages), done without a screen; a page shown is logged (D/HeadlessPlatform). A run or a test reads here what
// was shown and sets how alerts are answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class Alert
    {
        public string Title;
        public string Message;
        public string Accept;
        public string Cancel;
        public bool Answer;
    }

    public static class HeadlessPlatform
    {
        static readonly object subscriber = new object();

        // The app's own folder (properties, files): GALSAREL_APP_DIR, else a folder in the temp folder.
        public static string AppDirectory => Directory.CreateDirectory(Environment.GetEnvironmentVariable("GALSAREL_APP_DIR") ?? Path.Combine(Path.GetTempPath(), "galsarel-app")).FullName;

        // Every alert shown since Forms.Init, with the answer given.
        public static readonly List<Alert> Alerts = new List<Alert>();

        // How the user answers an alert: true for the accept button. By default: accept, if there is one.
        public static Func<Alert, bool> AlertResponder;

        // Every address the app asked the device to open (Device.OpenUri).
        public static readonly List<Uri> OpenedUris = new List<Uri>();

        internal static void AnswerAlerts()
        {
            Alerts.Clear();
            OpenedUris.Clear();
            AlertResponder = alert => alert.Accept != null;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                var alert = new Alert { Title = args.Title, Message = args.Message, Accept = args.Accept, Cancel = args.Cancel };
                alert.Answer = AlertResponder(alert);
                lock (Alerts)
                {
                    Alerts.Add(alert);
                }
                args.SetResult(alert.Answer);
            });
        }

        internal static void Load(Application application)
        {
            Application.Current = application;
            application.SendStart();
            application.ModalPushed += (sender, e) =>
            {
                Top(application, 1).SendDisappearing();
                Show(e.Modal);
            };
            application.ModalPopped += (sender, e) =>
            {
                e.Modal.SendDisappearing();
                Show(Top(application, 0));
            };
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    application.MainPage?.SendDisappearing();
                }
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Show(application.MainPage);
                }
            };
            Show(application.MainPage);
        }

        // The page shown under the top `depth` modal pages.
        static Page Top(Application application, int depth)
        {
            var modals = application.NavigationProxy.ModalStack;
            return modals.Count > depth ? modals[modals.Count - 1 - depth] : application.MainPage;
        }

        static void Show(Page page)
        {
            if (page == null)
            {
                return;
            }
            Enable(page);
            page.SendAppearing();
            global::Android.Util.Log.Debug(nameof(HeadlessPlatform), "shown " + ((page as IPageContainer<Page>)?.CurrentPage ?? page).GetType().FullName);
            // A flyout page's pages are shown with it (on Android each page's renderer raises its Appearing).
            if (page is FlyoutPage flyout)
            {
                Show(flyout.Flyout);
                Show(flyout.Detail);
            }
        }

        static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
            if (element is NavigationPage navigation)
            {
                navigation.Pushed -= OnPushed;
                navigation.Pushed += OnPushed;
                navigation.Popped -= OnPopped;
                navigation.Popped += OnPopped;
                navigation.PoppedToRoot -= OnPopped;
                navigation.PoppedToRoot += OnPopped;
            }
            if (element is FlyoutPage flyout)
            {
                flyout.PropertyChanging -= OnDetailChanging;
                flyout.PropertyChanging += OnDetailChanging;
                flyout.PropertyChanged -= OnDetailChanged;
                flyout.PropertyChanged += OnDetailChanged;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Enable(child);
            }
        }

        static void OnDetailChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(FlyoutPage.Detail))
            {
                ((FlyoutPage)sender).Detail?.SendDisappearing();
            }
        }

        static void OnDetailChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FlyoutPage.Detail))
            {
                Show(((FlyoutPage)sender).Detail);
            }
        }

        static void OnPushed(object sender, NavigationEventArgs e)
        {
            var stack = ((NavigationPage)sender).Navigation.NavigationStack;
            stack[stack.Count - 2].SendDisappearing();
            Show(e.Page);
        }

        static void OnPopped(object sender, NavigationEventArgs e)
        {
            foreach (var page in e is PoppedToRootEventArgs toRoot ? toRoot.PoppedPages : new[] { e.Page })
            {
                page.SendDisappearing();
            }
            Show(((NavigationPage)sender).CurrentPage);
        }
    }
}
