/*
 * Builds the federation terms-and-conditions page. An info image, the terms text and a footer with
 * red cancel and confirm buttons sit over a full-screen background. The buttons bind by name to
 * CancelTermsAndConditionsCommand and ConfirmTermsAndConditionsCommand on the binding context.
 * Params hands incoming page parameters to that context, which must be a TermsAndCondViewModel.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Federation.ViewModels;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Constants = Galsarel.App.Common.Thermostat.Constants;

namespace Galsarel.App.LibPages.Federation.Views
{
    public class TermsAndCondView : ViewBase
    {
        public TermsAndCondView()
        {
            Title = Localization.AppResources.THIRD_PARTIES_ACCESS;

            // Hides the navigation bar's back button, leaving the footer buttons as the on-screen
            // way off the page.
            NavigationPage.SetHasBackButton(this, false);
            
            var warningImage = new Xamarin.Forms.Image
            {
                Source = Xamarin.Forms.ImageSource.FromFile("info.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Joins three localized strings with two Environment.NewLine breaks between each,
            // which leaves a blank line between paragraphs.
            var welcomeLabel = new LabelLibPages
            {
                Text = $"{Localization.AppResources.TERMS_AND_COND_FED_TEXT1}{System.Environment.NewLine}{System.Environment.NewLine}{Localization.AppResources.TERMS_AND_COND_FED_TEXT2}{System.Environment.NewLine}{System.Environment.NewLine}{Localization.AppResources.TERMS_AND_COND_FED_INFO2}",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start
            };

            // Red background, start-aligned in the left footer column.
            var cancelButton = new Commons.Controls.DefaultButton(ImageOrientation.RightAlignedText)
            {
                Source = "cancel.png",
                BackgroundColor = BelsavoColor.Red,
                HorizontalOptions = LayoutOptions.Start
            };
            // Command bindings resolve by name on the binding context; a missing command leaves
            // the button inert.
            cancelButton.SetBinding(Commons.Controls.DefaultButton.ClickCommandProperty, "CancelTermsAndConditionsCommand");

            var confirmButton = new Commons.Controls.DefaultButton(ImageOrientation.RightAlignedText)
            {
                Source = "confirm.png",
                HorizontalOptions = LayoutOptions.End,        
            };
            confirmButton.SetBinding(Commons.Controls.DefaultButton.ClickCommandProperty, "ConfirmTermsAndConditionsCommand");

            var background = new Xamarin.Forms.Image
            {
                Source = "background.png",
                Aspect = Aspect.Fill
            };

            var successImageGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    {warningImage, 0, 0 }
                }
            };

            var successLabelsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto}
                },
                Children =
                {
                    {welcomeLabel,0,0 }
                },
                Padding = new Thickness(16, 0, 16, 0),
                VerticalOptions = LayoutOptions.Center
            };

            // Two equal star columns each take half the footer width: cancel goes in column 0 and
            // confirm in column 1, each aligned to its outer edge.
            var successFooterGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Children =
                {
                   { cancelButton, 0, 0 },
                   { confirmButton, 1, 0 }
                },
            };

            // Rows weighted 1:3:1 give the text three fifths of the height. For example, 500 units
            // after margins yields rows of 100, 300 and 100.
            var contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Star},
                    new RowDefinition{ Height = new GridLength(3, GridUnitType.Star)},
                    new RowDefinition{ Height = GridLength.Star},
                },
                Children =
                {
                       {successImageGrid,0,0 },
                       {successLabelsGrid,0,1 },
                       {successFooterGrid,0,2 }
                }
            };

            // The undivided grid stacks both children in one cell, with the background first so it
            // is drawn underneath.
            Content = new Grid
            {
                Children =
                {
                    background,
                    contentGrid
                }
            };
        }

        /// <summary>
        /// Reading returns null. Assigning casts BindingContext to TermsAndCondViewModel, so the
        /// context must already be that type or the assignment throws.
        /// </summary>
        public Dictionary<string, object> Params
        {
            get { return null; }
            set { ((TermsAndCondViewModel)BindingContext).Params = value; }
        }
    }
}
