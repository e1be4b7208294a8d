/*
 * Commissioning progress page with a status label, a Wi-Fi settings link and Cancel and refresh
 * buttons. Each tap becomes a request to its host through OnActRequest, tagged with the page type
 * the page was built with. The host drives the page back through its public methods: SetlblOpe
 * writes a localized status message, EnabledRefreshUPNP and EnabledWiFISettings show or hide
 * buttons, and SetActionInError ends the busy state. The IsOperationRunning flag from the base
 * page stops Cancel from sending a second request while the flag is set.
 */
using System;
using System.Threading.Tasks;
using Galsarel.App.Common; 
using Galsarel.App.LibPages.Localization; 
using Galsarel.App.LibPages.Commons.Controls;
using Xamarin.Forms; 
 
namespace Galsarel.App.LibPages
{
	public class cCommissioningConfiguring : cPageMasterTypeContent
	{
		readonly LabelActionResultLibPages _lblOpe;
		readonly LinkButtonLibPages _cmdWiFiSetting;
		readonly DefaultButton _cmdCancel;
		readonly DefaultButton _cmdRefreshUpnp;
        /// <summary>
        /// Chooses which closing sentence SetlblOpe adds to coded errors.
        /// </summary>
        readonly bool _isWifi;

        internal cAppData AppData = cAppData.Instance; 

		public cCommissioningConfiguring(enPagesType PagesType, bool isWifi) 
		{
            _isWifi = isWifi;

            Title = AppResources.PAGENAME_COMMISSIONING;
			lcPagesType = PagesType;

			var lblDescription = new LabelTitleLibPages { Text = AppResources.COMMISSIONING_CONNECT_TO_NETWORK, Margin = new Thickness(10, 5, 10, 0) };

			_lblOpe = new LabelActionResultLibPages
			{
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(10, 15, 10, 0)
			};

			_cmdWiFiSetting = new LinkButtonLibPages
			{
				BackgroundColor = Color.Transparent,
                Font = Font.SystemFontOfSize(NamedSize.Medium),
				TextColor = Color.White,
				Text = AppResources.WIFI_SETTINGS,
				Margin = new Thickness(10, 5, 10, 0),
			};

			_cmdWiFiSetting.Clicked += cmdWiFiSetting_Clicked;
            // On iOS the link starts hidden, but EnabledWiFISettings can still show it.
            if (Device.OS == TargetPlatform.iOS)
                _cmdWiFiSetting.IsVisible = false; 

            _cmdCancel = new DefaultButton(ImageOrientation.TopCenter)
			{
				Source = "img_06.png",
				BackgroundColor = Color.FromRgba(216, 58, 66, 204),
				HorizontalOptions = LayoutOptions.Start
			};

			_cmdCancel.Clicked += cmdCancel_Clicked;

			_cmdRefreshUpnp = new DefaultButton(ImageOrientation.TopCenter)
			{
				Source = "img_07.png",
				HorizontalOptions = LayoutOptions.End
			};

			_cmdRefreshUpnp.Clicked += cmdRefreshUPNP_Clicked;

			var bgImage = new Image()
			{
				Source = ImageSource.FromFile("background.png"),
				Aspect = Aspect.Fill
			};

			var btnGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				ColumnDefinitions =
				{
					new ColumnDefinition{Width = GridLength.Star},
					new ColumnDefinition{Width = GridLength.Star}
				}
			};

			btnGrid.Children.Add(_cmdCancel, 0, 0);
			btnGrid.Children.Add(_cmdRefreshUpnp, 1, 0);

			// Device.OnPlatform takes iOS, Android and Windows Phone values, so only iOS gets a
			// 20-unit top margin. The star last row lets the bottom-aligned button grid sit at the
			// foot of the page.
			var grid1 = new Grid
			{
				Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
				RowDefinitions =
				{
					new RowDefinition{Height = GridLength.Auto},
					new RowDefinition{Height = GridLength.Auto},
					new RowDefinition{Height = GridLength.Auto},
					new RowDefinition{Height = GridLength.Star}
				}
			};

			grid1.Children.Add(lblDescription, 0, 0);
			grid1.Children.Add(_lblOpe, 0, 1);
			grid1.Children.Add(_cmdWiFiSetting, 0, 2); 
			grid1.Children.Add(btnGrid, 0, 3);

			// bgImage is added first so grid1 draws over it.
			var grid = new Grid { Children = { bgImage, grid1 } };
			Content = grid;
		}

		private void cmdWiFiSetting_Clicked(object sender, EventArgs e)
		{
			OnActRequest(lcPagesType, enPageRequestType.GoToWifiSetting, null);
		}

		void cmdCancel_Clicked(object sender, EventArgs e)
		{
			if (!IsOperationRunning)
			{
				IsOperationRunning = true;

				ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS); 

				// The request runs on a background task while the spinner shows.
				Task.Factory.StartNew(() =>
				{
					var dicParam = new System.Collections.Generic.Dictionary<string, object>() {
						{ "EndCommissioning", false }
					};
					OnActRequest(lcPagesType, enPageRequestType.CancelCommissioning, dicParam);
				});

                // This line is reached right after the task is queued, without waiting for it, so
                // releasing the guard does not track the request finishing.
                SetToFalseIsOperationRunning(OperationDelay);
			}
		}

		void cmdRefreshUPNP_Clicked(object sender, EventArgs e)
		{
			var dicParam = new System.Collections.Generic.Dictionary<string, object>() { };
			OnActRequest(lcPagesType, enPageRequestType.RefreshUPNPCommissioning, dicParam);
		}

		/// <summary>
		/// Unlike EnabledRefreshUPNP, this touches views directly, so callers need to be on the
		/// main thread. It clears the busy flag and the spinner set by cmdCancel_Clicked.
		/// </summary>
		public void SetActionInError() 
		{
			IsOperationRunning = false;
			StopSpinningOperation();

			_cmdCancel.IsVisible = true;
			_cmdWiFiSetting.IsVisible = false; 
		}

		public void EnabledRefreshUPNP(bool isEnabled)
		{
			// Marshals to the main thread, so this can be called from any thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				_cmdRefreshUpnp.IsVisible = isEnabled;
			});
		}


        public void EnabledWiFISettings(bool isEnabled)
        {
            _cmdWiFiSetting.IsVisible = isEnabled;
        }

        public void SetlblOpe(string keyString, string message) 
		{
			IsOperationRunning = false;
            // Only the codes (0002) to (0008) get the extra error sentence. For key K, message "
            // (0003)" and _isWifi true, the label shows K's text, ". ", " (0003)", ". " and the
            // WIFI_COMMISSIONING_ERROR text. Any other message is appended straight after K's
            // text.
            if (message == " (0002)" || message == " (0003)" || message == " (0004)" || message == " (0005)" || message == " (0006)" || message == " (0007)" || message == " (0008)")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _lblOpe.Text = AppResources.ResourceManager.GetString(keyString) + ". " + message + ". " + (_isWifi ? AppResources.ResourceManager.GetString("WIFI_COMMISSIONING_ERROR") : AppResources.ResourceManager.GetString("COMMISSIONING_FINAL_ERROR"));
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _lblOpe.Text = AppResources.ResourceManager.GetString(keyString) + message;
                });
            }
		}
		public void StopWait() { }
	}
}
