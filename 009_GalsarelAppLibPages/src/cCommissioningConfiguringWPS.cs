/*
 * WPS commissioning page that lists discovered UPnP devices by MAC address. A selection, a Cancel
 * tap or a refresh tap becomes a request to its host through OnActRequest, tagged with the page
 * type the page was built with. The host drives the page back: SetUPNPDevice binds the device
 * list, SetlblOpe writes localized status text, EnabledRefreshUPNP toggles the refresh button, and
 * SetActionInError relabels Cancel as a finish button.
 */
using System;  
using Galsarel.App.Common; 
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization; 
using Xamarin.Forms; 

namespace Galsarel.App.LibPages
{
	public class cCommissioningConfiguringWPS : cPageMasterTypeContent, IPageMaster
	{
		readonly LabelActionResultLibPages _lblOpe;
		readonly DefaultButton _cmdCancel;
		readonly DefaultButton _cmdRefresh;
		readonly ListView _listUPNPDevice;

		internal cAppData AppData = cAppData.Instance; 

		public cCommissioningConfiguringWPS(enPagesType PagesType)
		{
			Title = AppResources.PAGENAME_COMMISSIONING;
			lcPagesType = PagesType;

			_listUPNPDevice = new ListView
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.Default,
				SeparatorColor = Color.Transparent,
				HeightRequest = 120,
				RowHeight = 40,
				Margin = new Thickness(10, 0, 10, 0),
			};

			// Replaces the RowHeight of 40 set above: 50 on iOS and Android, 60 on Windows Phone.
			_listUPNPDevice.RowHeight = Device.OnPlatform(50, 50, 60);

			_listUPNPDevice.ItemSelected += ListUPNPDevice_ItemSelected;

			_listUPNPDevice.ItemTemplate = new DataTemplate(() =>
			{
				var Img = new Image
				{
					Source = ImageSource.FromFile("img_04.png"),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				var lblName = new LabelLibPages
				{
					VerticalTextAlignment = TextAlignment.Start,
					TextColor = Color.White,
				};

				// One-way binding to each item's MAC property, so a value m shows as MAC:m.
				lblName.SetBinding(Label.TextProperty, new Binding("MAC", BindingMode.OneWay, stringFormat: "MAC:{0}"));

				return new ViewCell
				{
					View = new StackLayout
					{
						Padding = new Thickness(5, 0, 5, 0),
						BackgroundColor = Color.FromHex("33FFFFFF"),
						Orientation = StackOrientation.Horizontal,
						Children = { Img, lblName }
					}
				};
			});

			_lblOpe = new LabelActionResultLibPages
			{
				Margin = new Thickness(10, 10, 10, 0)
			};

			var lblDescription = new LabelTitleLibPages { Text = AppResources.COMMISSIONING_CONNECT_TO_NETWORK, Margin = new Thickness(10, 5, 10, 0) };

			var lblDescription1 = new LabelLibPages { Text = AppResources.COMMISSIONING_SELECTDEVICE_WPS, Margin = new Thickness(10, 0, 10, 0) };
			_cmdCancel = new DefaultButton(ImageOrientation.TopCenter)
			{
				Source = "img_06.png",
				HorizontalOptions = LayoutOptions.Start,
				BackgroundColor = Color.FromRgba(216, 58, 66, 204)
			};

			_cmdCancel.Clicked += cmdCancel_Clicked;

			// Starts hidden; only EnabledRefreshUPNP changes its visibility.
			_cmdRefresh = new DefaultButton(ImageOrientation.TopCenter)
			{
				Source = "img_07.png",
				IsVisible = false,
				HorizontalOptions = LayoutOptions.End
			};

			_cmdRefresh.Clicked += cmdRefresh_Clicked;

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

			var grid1 = new Grid
			{
				Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
				RowDefinitions =
				{
					new RowDefinition{Height = GridLength.Auto},
					new RowDefinition{Height = GridLength.Auto},
					new RowDefinition{Height = GridLength.Auto},
					new RowDefinition{Height = GridLength.Auto},
					new RowDefinition{Height = GridLength.Star}
				}
			};

			grid1.Children.Add(lblDescription, 0, 0);
			grid1.Children.Add(_lblOpe, 0, 1);
			grid1.Children.Add(lblDescription1, 0, 2);
			grid1.Children.Add(_listUPNPDevice, 0, 3);
			grid1.Children.Add(btnGrid, 0, 4);

			var grid = new Grid { Children = { bgImage, grid1 } };
			Content = grid;
		}

		/// <summary>
		/// Unlike the other commissioning page, the cancel request runs here on the UI thread with
		/// no spinner, inside the IsOperationRunning guard.
		/// </summary>
		void cmdCancel_Clicked(object sender, EventArgs e)
		{
			if (!IsOperationRunning)
			{
				IsOperationRunning = true;
				var dicParam = new System.Collections.Generic.Dictionary<string, object>() { };

				dicParam.Add("EndCommissioning", false);
				OnActRequest(lcPagesType, enPageRequestType.CancelCommissioning, dicParam);

                SetToFalseIsOperationRunning(OperationDelay);
			}
		}

		void cmdRefresh_Clicked(object sender, EventArgs e)
		{
			var dicParam = new System.Collections.Generic.Dictionary<string, object>() { };
			OnActRequest(lcPagesType, enPageRequestType.RefreshUPNPCommissioning, dicParam);
		}

		public void SetActionInError()
		{
			// ToUpper uses the current culture.
			_cmdCancel.Text = AppResources.COMMISSIONING_FINISH.ToUpper();
			_cmdCancel.IsVisible = true;
		}

		/// <summary>
		/// Not marshaled to the main thread, so callers need to be on it.
		/// </summary>
		public void EnabledRefreshUPNP(bool IsEnabled)
		{
			_cmdRefresh.IsVisible = IsEnabled;
		}

		public void SetUPNPDevice(System.Collections.ObjectModel.ObservableCollection<cUPNPDevice> UPNPDeviceList)
		{
			// The list observes the ObservableCollection, so later adds and removes show up
			// without calling this again.
			_listUPNPDevice.ItemsSource = UPNPDeviceList;
		}

		void ListUPNPDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				// SelectedItem is null when the selection is cleared, and casting null succeeds,
				// so the request then carries null. A selection that is not a cUPNPDevice throws
				// here; that exception, and any failure in OnActRequest, is swallowed by the empty
				// catch.
				var UPNPDeviceSelected = (cUPNPDevice)e.SelectedItem;

				var dicParam = new System.Collections.Generic.Dictionary<string, object>() {
					{ "DeviceWPSSelected", UPNPDeviceSelected }
				};

				OnActRequest(lcPagesType, enPageRequestType.SelectedWPSCommissioning, dicParam);
			}
			catch { }
		}

		public void SetlblOpe(string KeyString, string Message)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// string.Format still parses braces even with no arguments: {{ becomes {, and a
				// placeholder like {0} throws FormatException. A null resource lookup concatenates
				// as empty, which leaves only Message.
				_lblOpe.Text = string.Format(AppResources.ResourceManager.GetString(KeyString) + Message, new object[0]);
			});
		}
		public void StopWait() { }
	}
}
