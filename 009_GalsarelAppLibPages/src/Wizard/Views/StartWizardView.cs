/*
 * Builds in code the general wizard start page: a title, a wizard image, an info text and two
 * buttons (start wizard and program manually), laid out in a four-row grid inside a scroll view
 * over a background image. A StartWizardViewModel resolved from the Autofac container is the
 * binding context. It supplies both button commands and the single flag that enables them.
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
    public class StartWizardView : ViewBase
    {
        public StartWizardView()
        {
            // This is set before the bindings below. StartWizardCommand, ProgramManuallyCommand
            // and IsStartWizardEnabled are looked up by name on this view model.
            BindingContext = Bootstrapper.Instance.Container.Resolve<StartWizardViewModel>();
            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            // The title uses the platform's Medium named size for a Label, so its size depends on
            // the device.
            var lbTitle = new LabelLibPages
            {
                Text = AppResources.TITLE_AIR_GALSAREL,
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
            btnOk.SetBinding(IsEnabledProperty, new Binding("IsStartWizardEnabled", BindingMode.Default));

            var btnProgramManually = new DefaultButton(ImageOrientation.Left)
            {
                Source = "program_manual.png",
                AutomationId = "cmdProgramManually",
                Text = AppResources.PROGRAM_MANUALLY,
                BackgroundColor = BelsavoColor.Red
            };
            btnProgramManually.SetBinding(DefaultButton.ClickCommandProperty, new Binding("ProgramManuallyCommand", BindingMode.Default));
            // This is the same flag the start button uses, so the two buttons are always enabled
            // or disabled together.
            btnProgramManually.SetBinding(IsEnabledProperty, new Binding("IsStartWizardEnabled", BindingMode.Default));

            var lbProgramInfo = new LabelLibPages
            {
                Text = AppResources.START_WIZARD_INFO,
            };

            // No size request is set, so the image is measured by its own content. Thickness(0,
            // 15) adds 15 units above and below it and none at the sides.
            var imageWizard = new Image
            {
                Source = ImageSource.FromFile("wizard.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 15)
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
                                btnProgramManually
                            }
            };


            // The rows hold the title at a fixed 40, the image sized to content, the info text in
            // the star row that takes the leftover height, and the buttons sized to content. The
            // margin is 35 at the bottom and 15 on the other sides.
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
                                lbProgramInfo,0,2
                            },
                            {
                                btnStackLayout,0,3
                            }
                        }
            };

            // The scroll view lets the grid's content scroll when it is taller than the screen.
            var scrollView = new ScrollView { Content = gridVerticalPanel };


            // With no row or column definitions, the background and the scroll view share one
            // cell. The scroll view, added second, is drawn on top of the image, which Aspect.Fill
            // stretches to fill the cell.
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
