/*
 * Builds a dark-themed popup alert from a title, a description and one or two button captions, and
 * sizes it from text heights measured by an ILabelAutoHeight service. The constructor lays out the
 * header, content and footer in CreateControls and hooks Closed, which runs the callback passed to
 * Show(Action). ShowAsync instead lets a caller await the user's choice. It shows the popup on the
 * main thread, blocks a background task until the popup closes, and then returns whether the
 * accept command ran.
 */
using System;
using System.Threading;
using Syncfusion.XForms.PopupLayout;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.Common;
using Xamarin.Forms;
using System.Threading.Tasks;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Helpers;

namespace Galsarel.App.LibPages.Commons.Controls.PopUps
{
	public class SyncFusionAlert : SfPopupLayout
	{
		#region private constants
		private const int TitleFontSize = 18;
		private const int DescriptionFontSize = 14;
		private const double PopupWidth = 296;
		private const int LabelMargin = 15;
		#endregion

		#region fields
		private double _titleHeight;
		private double _descriptionHeight;
		/// <summary>
		/// Callback from Show(Action), run when the popup closes.
		/// </summary>
		private Action _action;
		/// <summary>
		/// Measures rendered text height for a given width and font size; the results drive the
		/// popup height.
		/// </summary>
		private readonly ILabelAutoHeight _getHeightHelper;
		#endregion

		#region constructor
		public SyncFusionAlert(string title, string description, string acceptButtonText, string cancelButtonText = null)
		{
			_getHeightHelper = DependencyService.Get<ILabelAutoHeight>();

			CreateControls(title, description,acceptButtonText, cancelButtonText);
			Closed += OnClosed;
		}
		#endregion

		#region create controls
		private void CreateControls(string title, string description, string acceptButtonText, string cancelButtonText)
		{
			#region title
			// With no title, the header is hidden and no title height is measured.
			if (!string.IsNullOrEmpty(title))
			{
				Label titleLabel = new Label
				{
					Text = title,
					FontSize = TitleFontSize,
					BackgroundColor = BelsavoColor.Gray26,
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.White,
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(LabelMargin, 0, LabelMargin, 0)
				};
				
				StackLayout stackTitle = new StackLayout
				{
					Children = {titleLabel},
					BackgroundColor = BelsavoColor.Gray26
				};
				// Measured at the full popup width, with true passed for the bold title and false
				// for the description below.
				_titleHeight = _getHeightHelper.GetHeight(title, PopupWidth, TitleFontSize, true);


				// The template returns the same prebuilt layout instance on every call.
				DataTemplate _footerView = new DataTemplate(() =>
				{
					return stackTitle;
				});
				PopupView.HeaderTemplate = _footerView;
				PopupView.PopupStyle.HeaderBackgroundColor = BelsavoColor.Gray26;
			}
			else
			{
				PopupView.ShowHeader = false;
			}
			#endregion

			#region description
			StackLayout contentStack = new StackLayout
			{
				Children =
				{
					new Label
					{
						FontSize = DescriptionFontSize,
						BackgroundColor = BelsavoColor.Gray26,
						Text = description,
						TextColor = Color.White,
						HorizontalTextAlignment = TextAlignment.Start,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Margin = new Thickness(LabelMargin, 0, LabelMargin, 0)
					}
				},
				BackgroundColor = BelsavoColor.Gray26
			};
			_descriptionHeight = _getHeightHelper.GetHeight(description, PopupWidth, DescriptionFontSize, false);


			DataTemplate _contentView = new DataTemplate(() =>
			{
				return contentStack;
			});
			PopupView.ContentTemplate = _contentView;
			#endregion

			#region buttons
			// A cancel caption switches the popup to two buttons; without one, only the accept
			// button is configured.
			if (!string.IsNullOrEmpty(cancelButtonText))
			{
				PopupView.AppearanceMode = AppearanceMode.TwoButton;
				PopupView.DeclineButtonText = cancelButtonText.ToUpper();
				PopupView.PopupStyle.AcceptButtonBackgroundColor = BelsavoColor.Gray26;
			}
			// acceptButtonText is required, since a null value throws on ToUpper.
			PopupView.AcceptButtonText = acceptButtonText.ToUpper();
			PopupView.PopupStyle.AcceptButtonBackgroundColor = BelsavoColor.Gray26;
			PopupView.PopupStyle.DeclineButtonBackgroundColor = BelsavoColor.Gray26;
			#endregion

			#region estetic fields
			PopupView.PopupStyle.FooterBackgroundColor = BelsavoColor.Gray26;
			PopupView.FooterHeight = 50;
			PopupView.PopupStyle.BorderColor = BelsavoColor.Gray26;
			#endregion

			#region invisible fields
			PopupView.ShowCloseButton = false;
			#endregion

			#region calculate height for section
			if (!string.IsNullOrEmpty(title))
			{
				// The title height is truncated to int, so 42.7 becomes 42.
				PopupView.HeaderHeight = (int) _titleHeight;
			}
			// Total height is the footer (50) plus the header plus the measured description; with
			// no title, the header height is whatever the popup view already holds.
			PopupView.HeightRequest = PopupView.FooterHeight + PopupView.HeaderHeight + _descriptionHeight;
			#endregion
		}
		#endregion

		#region events
		/// <summary>
		/// Invokes the callback from Show(Action); nothing runs unless one has been set.
		/// </summary>
		private void OnClosed(object sender, EventArgs e)
		{
			// if the user swipes popup layout to close
			_action?.Invoke();
		}
		#endregion

		#region show
		public void Show(Action action)
		{
			Show(false);

			_action = action;
		}

		/// <summary>
		/// The waiting happens on a pool thread via Task.Run, which keeps the main thread free to
		/// show the popup and run its commands. The close can only be signalled if the caller does
		/// not block the main thread while awaiting.
		/// </summary>
		public async Task<bool> ShowAsync()
		{
			bool result = false;
			return await Task.Run(() =>
			{
				ManualResetEvent mre = new ManualResetEvent(false);
				// This needs to be on UI thread
				Device.BeginInvokeOnMainThread(() =>
				{
					// Signals the waiting pool thread once the popup closes, whichever way it was
					// closed.
					Closed += (s, arg) =>
					{
						mre.Set();
					};

					// The accept and decline commands only record the choice; if the popup closes
					// without either running, result stays false.
					PopupView.AcceptCommand = new Command(() =>
					{
						result = true;
					});
					PopupView.DeclineCommand = new Command(() =>
					{
						result = false;
					});
					try
					{
						Show(false);
					}
					catch(Exception e)
					{
						// A failed show is only written to the console and not rethrown.
						System.Console.WriteLine("Error on show process: " + e.StackTrace);
					}
				});
				// Blocks this pool thread until Closed signals, then returns the recorded choice.
				mre.WaitOne();

				return result;
			});
		}
		#endregion
	}
}
