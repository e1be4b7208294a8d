/*
 * Shows a commissioning page that lists the WiFi networks given to it and turns the user's taps
 * into page requests sent through OnActRequest under the page's own type. An owner fills the list
 * with SetListWiFi and can then call CheckState, which reads that same list to warn when it is
 * missing or empty. Tapping a network runs a check on its authentication mode before a SelectWifi
 * request is raised. The back button raises EndCommissioning, and the refresh button, shown only
 * in one compile mode, raises RefreshWifi. The tap and back handlers share IsOperationRunning, so
 * one accepted action blocks the other until the flag is reset.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Necessario, utilizado para visualizzare una lista di WiFi trovate
    /// </summary>
    public class cManualWiFiList : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Holds the network list; both SetListWiFi and CheckState work on its ItemsSource, so it
        /// is the only state shared with callers.
        /// </summary>
        private readonly ListView _listWiFi;
        internal cAppData AppData = cAppData.Instance;

        public cManualWiFiList(enPagesType PagesType)
        {
            Title = AppResources.PAGENAME_COMMISSIONING;
            lcPagesType = PagesType;
            _listWiFi = new ListView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.Transparent,
                RowHeight = 60,
                Margin = new Thickness(10, 20, 10, 15)
            };
            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so rows
            // are 50 high on iOS and Android and 60 on Windows Phone, overriding the 60 set just
            // above.
            _listWiFi.RowHeight = Device.OnPlatform(50, 50, 60);
            _listWiFi.ItemTapped += ListWiFi_ItemTapped;
            _listWiFi.ItemTemplate = new DataTemplate(() =>
            {
                //Create views with bindings for displaying each property.
                var qualityImage = new Image();
                // Each row's icon comes from the item's Quality string through
                // cStatusConverter4ActionPresent, which maps a ratio such as "30/70" to one of
                // three images.
                qualityImage.SetBinding(
                    Image.SourceProperty,
                    new Binding("Quality", BindingMode.OneWay, new cStatusConverter4ActionPresent(), null));
                var wifiSSID = new LabelLibPages()
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Start

                };
                // The SSID is shown unchanged through the "{0}" format, and its colour depends on
                // the AuthenticationMode value.
                wifiSSID.SetBinding(Label.TextProperty, new Binding("SSID", BindingMode.OneWay, null, null, "{0}",null));
                wifiSSID.SetBinding(Label.TextColorProperty, new Binding("AuthenticationMode", BindingMode.OneWay, new WifiStatusToColorConverter()));

                var viewCell = new ViewCell();

                // The hex value is in ARGB order, so each row has a white background with alpha
                // 0x33, about 20 percent opacity.
                viewCell.View = new StackLayout()
                {
                    Padding = new Thickness(5, 0, 5, 0),
                    BackgroundColor = Color.FromHex("33FFFFFF"),
                    Orientation = StackOrientation.Horizontal,

                    Children =
                    {
                        qualityImage, wifiSSID
                                        }
                };

                return viewCell;
            });

            var _lblTitle = new LabelTitleLibPages
            {
                Text = AppResources.COMMISSIONING_CONNECT_TO_NETWORK,
                Margin = new Thickness(10, 35, 10, 0),
            };

            var _lblTextWifi = new LabelLibPages
            {
                Text = AppResources.MANUAL_CONNECTION_WIFILIST_INFO1,
                Margin = new Thickness(10, 30, 10, 0),
            };
            var btnBack = new DefaultButton(ImageOrientation.Top)
            {
                Source = "img_06.png",
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromRgba(216, 58, 66, 204)
            };
            btnBack.Clicked += OnCancelButtonClicked;

            var btnRefreshWifi = new DefaultButton(ImageOrientation.Top)
            {
                Source = "refresh_wifi.png",
                HorizontalOptions = LayoutOptions.End
            };
            btnRefreshWifi.Clicked += OnRefreshButtonClicked;


            var Background_Image = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            var footerBtnLayout = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions = new ColumnDefinitionCollection
                                               {
                                                   new ColumnDefinition { Width = GridLength.Star },
                                                   new ColumnDefinition { Width = GridLength.Star }
                                               }
            };
            footerBtnLayout.Children.Add(btnBack,0,0);
            // The refresh button is added only when the build is in DISP mode; otherwise the right
            // column of the footer stays empty.
            if (Constants.enCompileModeType == Constants.enCompileMode.DISP)
            {
                footerBtnLayout.Children.Add(btnRefreshWifi, 1, 0);
            }

            // The top margin is 20 on iOS only; the last row takes the rest of the height, which
            // keeps the footer buttons at the bottom.
            var grid = new Grid()
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions = new RowDefinitionCollection
                                               {
                                                   new RowDefinition { Height = GridLength.Auto },
                                                   new RowDefinition { Height = GridLength.Auto },
                                                   new RowDefinition { Height = GridLength.Auto },
                                                   new RowDefinition { Height = GridLength.Star }
                                               }
            };
            grid.Children.Add(_lblTitle, 0,0);
            grid.Children.Add(_lblTextWifi, 0, 1);
            grid.Children.Add(_listWiFi, 0, 2);
            grid.Children.Add(footerBtnLayout, 0, 3);

            var btnScrollGrid = new ScrollView
            {
                Content = grid
            };

            // Both children share one cell, and the scroll view is added second so it is drawn on
            // top of the background image.
            var baseGrig = new Grid();
            baseGrig.Children.Add(Background_Image);
            baseGrig.Children.Add(btnScrollGrid);


            Content = baseGrig;
        }
        /// <summary>
        /// Necasseario, metodo richiamato quando una delle reti WiFi presenti del layout viene tosato
        /// </summary>
        private async void ListWiFi_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The flag is set before any await, so a second tap made while an alert is still open
            // finds it true and is ignored.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                try
                {
                    // Taps on items that are not cWiFiData, or that have a null
                    // AuthenticationMode, raise no request.
                    if (e.Item is cWiFiData WiFiSelected)
                    {
                        var param = new Dictionary<string, object>
                        { { "WiFiSelected",  WiFiSelected } };

                        if (WiFiSelected.AuthenticationMode != null)
                        {
                            // The string comparison is case sensitive, so "wep" takes the last
                            // branch and is sent as a normal selection.
                            if (WiFiSelected.AuthenticationMode.Equals("WEP"))
                            {
                                var RetValueAlert = new SyncFusionAlert(AppResources.ALERT_WARNING, AppResources.WEP_WIFI, AppResources.OK, null);
                                await RetValueAlert.ShowAsync();
                                // WEP networks are refused: the user only gets a single-button
                                // warning, and the method returns after handing the flag to the
                                // delayed reset.
                                SetToFalseIsOperationRunning(1000);
                                return;
                            }
                            else if (WiFiSelected.AuthenticationMode.Equals("OPEN"))
                            {
                                var RetValueAlert = new SyncFusionAlert(AppResources.ALERT_WARNING, AppResources.OPEN_WIFI, AppResources.OK, AppResources.CANCEL);
                                // For an open network the request is raised only if the user
                                // confirms, and "IsOpenWifi" tells the handler that no password is
                                // expected; choosing Cancel sends nothing.
                                if (await RetValueAlert.ShowAsync())
                                {
                                    param.Add("IsOpenWifi", true);
                                    OnActRequest(lcPagesType, enPageRequestType.SelectWifi, param);
                                }
                            }
                            else
                                OnActRequest(lcPagesType, enPageRequestType.SelectWifi, param);
                        }
                    }
                }
                catch { }

                // Any exception from the alerts or the request is ignored, and the flag is still
                // passed to the delayed reset, so the page keeps taking taps.
                SetToFalseIsOperationRunning(1000);
            }
        }
        /// <summary>
        /// Necessario, metodo richiamato quando viene toccazo il pulsante indietro
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;


                // "EndCommissioning" is sent as false together with the EndCommissioning request
                // type.
                var param = new Dictionary<string, object>
                { { "EndCommissioning", false } };


                OnActRequest(lcPagesType, enPageRequestType.EndCommissioning, param);


                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        private void OnRefreshButtonClicked(object sender, EventArgs e)
        {
            // This handler skips the IsOperationRunning guard, so repeated taps each send a
            // RefreshWifi request with an empty parameter set.
            OnActRequest(lcPagesType, enPageRequestType.RefreshWifi, new Dictionary<string, object> {});

        }

        /// <summary>
        /// Metodo per richiedere l'aggiornamento di un etichetta deprecata
        /// </summary>
        /// <param name="KeyString">chiave identificativa dell'etichetta</param>
        /// <param name="Message">il messaggio da visualizzare nell'etichetta</param>
        public void SetlblOpe(string KeyString, string Message)
        {
        }
        /// <summary>
        /// Metodo per richiedere l'aggiornamento della lista WiFi
        /// </summary>
        /// <param name="WiFiList">La lista delle WiFi da visualizzare</param>
        /// <summary>
        /// Tells the user when the thermostat reported no network.
        /// </summary>
        public void CheckState()
        {
            // A null source, a collection of another type or an empty list all count as no
            // networks; call SetListWiFi first, or this check sees the earlier list.
            if (!(_listWiFi.ItemsSource is ObservableCollection<cWiFiData> list) || list.Count == 0)
            {
                ShowError(AppResources.WIFI_NOT_AVAILABLE);
            }
        }

        public void SetListWiFi(ObservableCollection<cWiFiData> WiFiList)
        {
            // The list is replaced by reference, so later changes to the same ObservableCollection
            // appear in the rows without another call.
            _listWiFi.ItemsSource = WiFiList;
        }
    }

    public class cStatusConverter4ActionPresent : IValueConverter
    {
        /// <summary>
        /// Turns a "current/maximum" quality string into a signal icon, for example "30/70" gives
        /// 30/70*100 = 42.86, rounded to 43, which falls in the above-25 band and returns img_14.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null value makes Split throw, and the catch returns the lowest icon.
                var sourceParam = ((string)value).Split('/');
                int SignalPercent = 0;
                // A string with no slash leaves the percentage at 0, which gives img_15.
                if (sourceParam.Length >= 2)
                {
                    double SQ = System.Convert.ToDouble(sourceParam[0]);
                    double SM = System.Convert.ToDouble(sourceParam[1]);
                    // A zero maximum gives Infinity or NaN, which ToInt32 rejects with an
                    // OverflowException, so the catch returns img_15.
                    SignalPercent = System.Convert.ToInt32((SQ / SM) * 100);
                }

                // Percentages above 50 all map to img_13, 26 to 50 map to img_14, and 25 or less
                // map to img_15.
                if (SignalPercent > 75)
                    return ImageSource.FromFile("img_13.png");
                else if (SignalPercent > 50)
                    return ImageSource.FromFile("img_13.png");
                else if (SignalPercent > 25)
                    return ImageSource.FromFile("img_14.png");
                else
                    return ImageSource.FromFile("img_15.png");
            }
            catch
            {
                return ImageSource.FromFile("img_15.png");
            }
        }
   
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is OneWay, so this direction is never needed and throws if it is called.
            throw new NotSupportedException();
        }
    }
}
