/*
 * Builds, entirely in code, the wizard start page shown for new programs. Its state and actions
 * come from a StartWizardNewProgramsViewModel resolved from the Autofac container. Three buttons
 * (start wizard, copy program and program manually) send their clicks to view-model commands and
 * take their enabled state from view-model flags; the labels and images are fixed. Everything is
 * stacked in a four-row grid inside a scroll view, and that scroll view is laid over a stretched
 * background image.
 */
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Galsarel.App.LibPages.Wizard.Views
{
    public class StartWizardNewProgramsView : ViewBase
    {
        public StartWizardNewProgramsView()
        {
            // The view model becomes BindingContext before any binding is made. Each binding path
            // below, such as StartWizardCommand, is looked up by name on this object, so renaming
            // a view-model property breaks the matching binding here.
            BindingContext = Bootstrapper.Instance.Container.Resolve<StartWizardNewProgramsViewModel>();
            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            // The font size is the platform's Medium named size for a Label, so it varies by
            // device and is not a fixed number.
            var lbTitle = new LabelLibPages
            {
                Text = AppResources.TITLE_START_WIZARD,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };

            var btnOk = new DefaultButton(ImageOrientation.Left)
            {
                Source = "start_wizard.png",
                AutomationId = "cmdOk",
                Text = AppResources.START_WIZARD
            };
            btnOk.SetBinding(DefaultButton.ClickCommandProperty, new Binding("StartWizardCommand", BindingMode.Default));
            // The start button and the manual-program button both read IsStartWizardEnabled, so
            // they are always enabled or disabled together.
            btnOk.SetBinding(IsEnabledProperty, new Binding("IsStartWizardEnabled", BindingMode.Default));

            var btnCopy = new DefaultButton(ImageOrientation.Left)
            {
                Source = "copy.png",
                AutomationId = "cmdCopy",
                BackgroundColor = BelsavoColor.BlueButton,
                Text = AppResources.WIZARD_COPY_PROGRAM
            };
            btnCopy.SetBinding(DefaultButton.ClickCommandProperty, new Binding("CopyProgramsCommand", BindingMode.Default));
            // The copy button has its own flag, IsAtLeastOneProgram, so it can be off while
            // starting the wizard is allowed, or the reverse.
            btnCopy.SetBinding(IsEnabledProperty, new Binding("IsAtLeastOneProgram", BindingMode.Default));

            var btnProgramManually = new DefaultButton(ImageOrientation.Left)
            {
                Source = "program_manual.png",
                AutomationId = "cmdProgramManually",
                Text = AppResources.PROGRAM_MANUALLY,
                BackgroundColor = BelsavoColor.Red
            };
            btnProgramManually.SetBinding(DefaultButton.ClickCommandProperty, new Binding("ProgramManuallyCommand", BindingMode.Default));
            btnProgramManually.SetBinding(IsEnabledProperty, new Binding("IsStartWizardEnabled", BindingMode.Default));


            var lbTitleProgramView = new LabelLibPages
            {
                Text = AppResources.NEW_PROGRAM_INFO,
                VerticalOptions = LayoutOptions.Start
            };
            var lbProgramInfo = new LabelLibPages
            {
                Text = AppResources.NEW_PROGRAM_INFO_2,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start
            };

            // Spacing, padding and margin are all zero, so the two info labels sit directly one
            // under the other as one text block in the grid's star row.
            var stackInfo = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Margin = 0,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    lbTitleProgramView,
                    lbProgramInfo,
                }
            };

            // Thickness(0, 15) leaves 15 units above and below the image and none at the sides.
            // The 125 by 100 size is only a request to the layout.
            var imageWizard = new Image
            {
                Source = ImageSource.FromFile("wizard.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15),
                HeightRequest = 100,
                WidthRequest = 125
            };

            var imageBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            var btnStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.End,
                Children = {
                                btnOk,
                                btnCopy,
                                btnProgramManually
                            }
            };


            // The margin is 15 on the left, top and right and 35 at the bottom. The rows hold the
            // title (fixed at 40), the image (sized to content), the info block (star, takes the
            // leftover height) and the buttons (sized to content), with every child in column 0.
            var gridVerticalPanel = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),

                RowDefinitions =
                {
                    new RowDefinition {Height = 40 },
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto},
                },

                Children =
                        {
                            {
                                lbTitle,0,0
                            },
                            {
                                imageWizard,0,1
                            },
                            {
                                stackInfo,0,2
                            },
                            {
                                btnStackLayout,0,3
                            }
                        }
            };

            var scrollView = new ScrollView { Content = gridVerticalPanel };


            // This grid has no row or column definitions, so both children share one cell. The
            // scroll view, added second, is drawn over the background image, which Aspect.Fill
            // stretches to the cell without keeping its proportions.
            Content = new Grid
            {
                Children =
                {
                    imageBackground,
                    scrollView
                }
            };
        }
    }
}
