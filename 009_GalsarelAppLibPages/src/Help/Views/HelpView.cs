/*
 * Builds the help page in code. Two navigation buttons are stacked in a grid and bound by name to
 * the CustomerServiceCommand and ReportProblemCommand of a HelpViewModel obtained from the
 * bootstrapper. The grid is laid over a stretched background image.
 */
using Galsarel.App.Common.Helpers;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Help.ViewModels;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Help.Views
{
    public class HelpView : ViewBase
    {
        private double _lastBackPressTime;
        private readonly IAlert _alert;

        public HelpView()
        {
            // The binding context is set first so the two button bindings below resolve against
            // this view model by property name.
            BindingContext = ViewModel.Bootstrapper.InstanceOf<HelpViewModel>();

            Title = AppResources.SWIPEMENU_HELP;

            var buttonCustomerService = new ButtonNavigateLibPages(AppResources.HELP_FAQ,
                string.Empty, string.Empty);
            buttonCustomerService.SetBinding(ButtonNavigateLibPages.ClickCommandProperty,
                new Binding("CustomerServiceCommand"));

            var buttonReport = new ButtonNavigateLibPages(AppResources.HelpReportProblem,
                string.Empty, string.Empty);
            buttonReport.SetBinding(ButtonNavigateLibPages.ClickCommandProperty,
                new Binding("ReportProblemCommand"));
            
            // Device.OnPlatform takes its iOS, Android and Windows Phone values in that order, so
            // the top padding is 31, 11 or 0. The Star third row absorbs the leftover height,
            // which keeps both Auto-sized buttons at the top.
            var grid = new Grid()
            {
                Padding = new Thickness(15, Device.OnPlatform(31, 11, 0), 15, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            grid.Children.Add(buttonCustomerService, 0, 0);
            grid.Children.Add(buttonReport, 0, 1);

            var backgroundImage = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // With AbsoluteLayoutFlags.All, the rectangle (0,0,1,1) is proportional, so both
            // children fill the whole layout. The grid is added after the image and is drawn over
            // it.
            var layout = new AbsoluteLayout
            {
                Children =
                        {
                            { backgroundImage, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                            { grid, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                        }
            };

            Content = layout;

            _alert = DependencyService.Get<IAlert>();
        }
    }
}
