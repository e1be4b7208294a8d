/*
 * Acts as the app's master/detail shell, with a side menu as master and the current page wrapped
 * in a NavigationPage as detail. Navigation requests arrive through MessagingCenter, either as a
 * chosen menu item or as a bare page type. The RequestPage handler turns each request into a Page.
 * The page type then decides the navigation bar, back button and swipe gesture before Detail is
 * replaced on the main thread. After each change the app manager's Detail reference is updated to
 * match. Repeated Home presses within 2.5 seconds are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Galsarel.App.Common;
using Galsarel.App.AppManager.Thermostat;
using Galsarel.App.AppManager;
using Galsarel.App.LibPages;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Enums;
using System.Threading;

namespace Galsarel.App.Thermostat.Pages
{
    public class MainView : MasterDetailPage
    {
        private readonly SideMenuView _sideMenu;
        private readonly cAppManagerThermostat _lcAppManagerThermostat;
        internal cAppData appData = cAppData.Instance;

        /// <summary>
        /// This is the minimum gap, in milliseconds, between two accepted Home presses.
        /// </summary>
        private int ThresholdForSpamming = 2500;
        /// <summary>
        /// Holds the time of the last Home navigation, in milliseconds since DateTime.MinValue.
        /// </summary>
        private double _lastHomePressTime;

        private const string Home = "Home";

        /// <summary>
        /// The handler fills PageOut by reference. If it leaves PageOut null, navigation stops.
        /// </summary>
        public delegate void RequestPageEventHandler(enPagesType PagesType, ref Page PageOut);

        public MainView(cAppManagerThermostat AppManagerThermostat)
        {
            _lcAppManagerThermostat = AppManagerThermostat;
            // The manager receives whatever Detail holds at construction time. It is refreshed
            // after every successful navigation.
            _lcAppManagerThermostat.Detail = Detail;

            _lcAppManagerThermostat.AppData.PlantGatewaysInfoChanged += PlantGatewaysInfoChanged;

            _sideMenu = new SideMenuView();
            MasterBehavior = MasterBehavior.Popover;

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // only iOS gets the 50-unit top padding.
            _sideMenu.Padding = new Thickness(0, Device.OnPlatform(50, 0, 0), 0, 0);
            Master = _sideMenu;

            // Both subscriptions end in NavigateTo(enPagesType, cMenuItem). Only the menu-item
            // path passes a menu, and SetNavVisibility needs that menu to change anything.
            MessagingCenter.Subscribe<cMenuItem>(this, CommunicationMessage.ActionSideMenu_Navigate.ToString(), NavigateTo);
            MessagingCenter.Subscribe<string, enPagesType>(this, CommunicationMessage.Cross_NavigateRequested.ToString(), NavigateTo);

            MessagingCenter.Subscribe<string, bool>(this, CommunicationMessage.ActionSideMenu_ChangeGestureStatus.ToString(), (o, result) =>
            {
                // A true flag in the message turns the swipe gesture off.
                IsGestureEnabled = !result;
            });

            MessagingCenter.Subscribe<string>(string.Empty, CommunicationMessage.Manage_CloseMenu.ToString(), (o) =>
            {
                IsPresented = false;
            });

            BackgroundImage = "background.png";

        }

        public event RequestPageEventHandler RequestPage;

        private void OnRequestPage(enPagesType PagesType, ref Page PageOut)
        {
            // The handler is copied to a local so that a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            var handler = RequestPage;
            if (handler != null)
                handler(PagesType, ref PageOut);
        }


        private void PlantGatewaysInfoChanged(object sender, EventArgs args)
        {
            if (appData != null)
            {
                _sideMenu.VM.SetHomeData(appData.PlantGatewaysInfo);
            }
        }


        #region public methods

        public void NotifyApp(enNotifyApp NotifyAppType, Dictionary<string, object> Params)
        {
            _sideMenu.VM.NotifyApp(NotifyAppType, Params);
        }
        #endregion

        #region Methods
        private void NavigateTo(cMenuItem menu)
        {
            if (menu == null)
                return;

            // Only HomeView requests are throttled. Example: a press accepted at 10,000 ms
            // followed by one at 11,000 ms gives 10,000 > 11,000 − 2,500 = 8,500, so the second is
            // ignored. A press at 13,000 ms gives 10,000 > 10,500, which is false, so it
            // navigates.
            if (menu.PageType == enPagesType.HomeView)
            {
                //Home can be spammed so logic is here
                if (!string.IsNullOrEmpty(menu.Title))
                {
                    if (menu.Title.Equals(Home, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // No press is blocked while Detail is not yet a NavigationPage, so the
                        // first Home navigation always passes.
                        if (Detail is NavigationPage)
                        {
                            if (_lastHomePressTime > (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds - ThresholdForSpamming)
                            {
                                return;
                            }
                        }
                    }
                }
                // This runs for every Home-type request that is not dropped, including ones whose
                // title is not "Home".
                _lastHomePressTime = (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds;
            }

            NavigateTo(menu.PageType, menu);
        }

        private void NavigateTo(string sender, enPagesType pageType)
        {
            NavigateTo(pageType, null);
        }

        private void NavigateTo(enPagesType pageType, cMenuItem menu)
        {
            try
            {
                Page displayPage = null;

                this.OnRequestPage(pageType, ref displayPage);

                if (displayPage == null)
                    return;

                // The gesture is re-enabled for every page. Because the ValidateAddressView case
                // queues its disable on the main thread after this call, that disable runs last
                // and wins.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsGestureEnabled = true;
                });

                // The boolean passed to SetNavVisibility shows or hides the navigation bar.
                // HomeView and ResidencySelectionView hide the back button, while the default case
                // shows it.
                switch (pageType)
                {
                    case enPagesType.LoginPage:
                        SetNavVisibility(menu, displayPage, true);
                        break;

                    case enPagesType.ConnectionView:
                    case enPagesType.LocationListView:
                    case enPagesType.FindAppointmentView:
                    case enPagesType.LoadingDataView:
                        SetNavVisibility(menu, displayPage, false);
                        break;

                    case enPagesType.ValidateAddressView:
                        {
                            SetNavVisibility(menu, displayPage, false);
                            //Disable left menu gesture to go back navigation
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                IsGestureEnabled = false;
                            });
                        }
                        break;

                    case enPagesType.HomeView:
                    case enPagesType.ResidencySelectionView:
                        SetNavVisibility(menu, displayPage, true);
                        NavigationPage.SetHasBackButton(displayPage, false);
                        break;

                    case enPagesType.ProgrammationEntryView:
                        SetNavVisibility(menu, displayPage, false);
                        break;

                    default:
                        SetNavVisibility(menu, displayPage, true);
                        NavigationPage.SetHasBackButton(displayPage, true);
                        break;
                }

                if (Detail != null && Detail.Navigation != null)
                {
                    // Iterates over a snapshot of the current stack and clears any NavigationPage
                    // parent. This runs before Detail is replaced.
                    foreach (var page in Detail.Navigation.NavigationStack.ToList())
                    {
                        if (page.Parent is NavigationPage)
                            page.Parent = null;
                    }
                }

                if ((Detail != null) && (pageType == enPagesType.HomeView))
                {
                    // When Home is requested and the stack holds exactly two pages including the
                    // returned one, the top page is popped instead of building a new
                    // NavigationPage. ProgramModeView always gets a new one. PopAsync is not
                    // awaited.
                    if (Detail.Navigation?.NavigationStack.Count == 2 &&
                        Detail.Navigation.NavigationStack.Contains(displayPage) &&
                        !(displayPage is Galsarel.App.LibPages.Thermostat.Views.ProgramModeView))
                    {
                        Detail.Navigation.PopAsync();
                    }
                    else
                    {
                        if (ThreadHelper.IsOnMainThread)
                        {
                            Detail = new NavigationPage(displayPage);
                        }
                        else
                        {
                            // Off the main thread, creating the NavigationPage is posted to the
                            // main thread, and this thread blocks until it finishes. After 15
                            // seconds without completion, the TimeoutException goes to the outer
                            // catch, which skips the manager update and closing the menu.
                            ManualResetEvent _mreCreateDetail = new ManualResetEvent(false);
                            _mreCreateDetail.Reset();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Detail = new NavigationPage(displayPage);
                                _mreCreateDetail.Set();
                            });
                            if (!_mreCreateDetail.WaitOne(15000))
                                throw new System.TimeoutException();
                        }
                    }
                }
                else
                {
                    if (ThreadHelper.IsOnMainThread)
                    {
                        Detail = new NavigationPage(displayPage);
                    }
                    else
                    {
                        ManualResetEvent _mreCreateDetail = new ManualResetEvent(false);
                        _mreCreateDetail.Reset();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Detail = new NavigationPage(displayPage);
                            _mreCreateDetail.Set();
                        });
                        if (!_mreCreateDetail.WaitOne(15000))
                            throw new System.TimeoutException();
                    }
                }

                // This keeps the manager's Detail pointing at the page just installed, or still
                // shown after a pop.
                _lcAppManagerThermostat.Detail = Detail;

                try
                {
                    // Closes the side menu after navigation.
                    IsPresented = false;
                }
                catch (Exception e)
                {
                    var message = e.Message;
                }
            }
            catch (Exception e)
            {
                var message = e.Message;
            }
        }

        /// <summary>
        /// Without a menu item nothing changes. Otherwise the bar is set on the main thread,
        /// directly or by posting.
        /// </summary>
        private void SetNavVisibility(cMenuItem menu, Page displayPage, bool showHideNav)
        {
            if (menu == null)
                return;

            if (ThreadHelper.IsOnMainThread)
            {
                SetNavigationBar(menu, displayPage, showHideNav);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => SetNavigationBar(menu, displayPage, showHideNav));
            }
        }

        private void SetNavigationBar(cMenuItem menu, Page displayPage, bool value)
        {
            // On Android the visibility is sent as a message with the menu item as sender. On
            // other platforms it is set directly on the page.
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                MessagingCenter.Send(menu, CommunicationMessage.MenuItem_SetMenuVisibility.ToString(), value);
            }
            else
            {
                NavigationPage.SetHasNavigationBar(displayPage, value);
            }
        }
   
        #endregion
    }
}
