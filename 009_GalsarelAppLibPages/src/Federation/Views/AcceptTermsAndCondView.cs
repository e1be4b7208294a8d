/*
 * Builds the terms-and-conditions acceptance page of the federation flow entirely in code. The
 * constructor resolves an AcceptTermsAndCondViewModel through Bootstrapper, makes it the
 * BindingContext and keeps it in a local variable that the event lambdas capture. Tapping the
 * checkbox image flips the view model's IsPrivacyChecked flag. The checkbox image, the confirm
 * button's opacity and its IsEnabled state all follow that one flag through bindings. Tapping the
 * link in the terms text runs PrivacyPolicyLinkCommand, the confirm button runs ConfirmCommand,
 * and navigation data arriving through Params is handed straight to the view model.
 */
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Converters;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Federation.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using System.Collections.Generic;
using Xamarin.Forms;
using AppResources = Galsarel.App.LibPages.Localization.AppResources;

namespace Galsarel.App.LibPages.Federation.Views
{
    public class AcceptTermsAndCondView : ViewBase
    {
        public AcceptTermsAndCondView()
        {
            // The same instance is both the BindingContext and the object the tap and link
            // handlers change, so the bindings and the handlers work on one view model.
            var acceptTermsAndCondViewModel = Bootstrapper.InstanceOf<AcceptTermsAndCondViewModel>();
            BindingContext = acceptTermsAndCondViewModel;

            Title = AppResources.THIRD_PARTIES_ACCESS;
            BackgroundImage = "background.png";

            LabelLibPages lblPreTitle = new LabelLibPages
            {
                Text = AppResources.GALSAREL_REGISTRATION,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };

            // A single Auto row sized to the title; the zero bottom padding leaves the spacing
            // below the title to the outer grid's rows.
            var preTitleGrid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                 {
                     new RowDefinition
                     {
                         Height = GridLength.Auto
                     }
                 },
                Padding = new Thickness(24, 24, 24, 0),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            preTitleGrid.Children.Add(lblPreTitle, 0, 0);

            var contentCheckGrid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                 {
                     new RowDefinition
                     {
                         Height = GridLength.Auto
                     }
                 },
                Padding = new Thickness(24, 0, 24, 0),
                VerticalOptions = LayoutOptions.Start
            };

            //Text
            LabelLinkLibPages lblCondition = new LabelLinkLibPages
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.TERMCOND2
            };
            // The handler runs the command directly rather than through a binding; the
            // null-conditional skips it if no view model was resolved.
            lblCondition.LinkClicked += (sender, args) =>
            {
                acceptTermsAndCondViewModel?.PrivacyPolicyLinkCommand.Execute(this);
            };

            //Checkbox
            Image numberImg = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // nameof only yields the string "IsPrivacyChecked", which the binding resolves against
            // the BindingContext at runtime; the converter turns the bool into the image source
            // for the checked or unchecked state.
            numberImg.SetBinding(Image.SourceProperty, new Binding(nameof(acceptTermsAndCondViewModel.IsPrivacyChecked), converter: new BoolToCheckboxSourceConverter()));

            //OnTap
            var checkPrivacyTap = new TapGestureRecognizer();
            checkPrivacyTap.Tapped += (sender, e) =>
            {
                // Only the flag is changed here; the checkbox image and the confirm button are
                // tied to it solely through their bindings on IsPrivacyChecked.
                if(acceptTermsAndCondViewModel != null)
                {
                    acceptTermsAndCondViewModel.IsPrivacyChecked = !acceptTermsAndCondViewModel.IsPrivacyChecked;
                }
            };
            numberImg.GestureRecognizers.Add(checkPrivacyTap);

            //Final
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0,5,0,5),
            };
            // The checkbox image is added first, so it sits to the left of its caption in this
            // horizontal row.
            stack.Children.Add(numberImg);
            stack.Children.Add(new LabelLibPages()
            {
                Text = AppResources.OPT_TERM_CONDITION_2,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start
            });

            var all = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            all.Children.Add(lblCondition);
            all.Children.Add(stack);

            contentCheckGrid.Children.Add(all, 0, 0);

            var button = new ButtonLibPages { Image = (FileImageSource)"confirm.png" };
            // The binding path resolves against the view model, and BindingMode.Default leaves
            // each target property's own default mode in force.
            button.SetBinding(Button.CommandProperty, new Binding(nameof(AcceptTermsAndCondViewModel.ConfirmCommand), BindingMode.Default));
            // Opacity and IsEnabled both derive from IsPrivacyChecked, so the button's look and
            // whether it accepts taps change together when the checkbox is toggled; while the flag
            // is false, IsEnabled is false.
            button.SetBinding(Button.OpacityProperty, new Binding(nameof(AcceptTermsAndCondViewModel.IsPrivacyChecked), BindingMode.Default, converter: new BoolToOpacityConverter()));
            button.SetBinding(Button.IsEnabledProperty, new Binding(nameof(AcceptTermsAndCondViewModel.IsPrivacyChecked), BindingMode.Default));


            var grid1btn = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(16, 0, 16, 0)
            };

            grid1btn.Children.Add(button, 0, 0);

            // Star weights 1, 3 and 1 give the terms-and-checkbox row three times the share of the
            // title row or the button row; for example, with 500 units to split, the rows get 100,
            // 300 and 100.
            var grid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star), },
                    new RowDefinition { Height = GridLength.Star },
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            grid.Children.Add(preTitleGrid, 0, 0);
            grid.Children.Add(contentCheckGrid, 0, 1);
            grid.Children.Add(grid1btn, 0, 2);

            // Wrapping the grid in a scroll view keeps the text and the button reachable on
            // screens too short to show the whole grid.
            var scrollView = new ScrollView()
            {
                Content = grid,
                Padding = new Thickness(16, 16, 16, 16)
            };

            Content = scrollView;
        }

        /// <summary>
        /// The setter casts BindingContext, which the constructor set to an
        /// AcceptTermsAndCondViewModel, and stores the incoming dictionary on it.
        /// </summary>
        public Dictionary<string, object> Params
        {
            get
            {
                return null;
            }

            set
            {
                (BindingContext as AcceptTermsAndCondViewModel).Params = value;
            }
        }
    }
}
