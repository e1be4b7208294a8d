/*
 * Builds the weekly wizard step from the view model resolved from the container: a bold caption,
 * then one row per entry in its Days collection. Each row holds the day's localized name and a
 * switch bound to that entry's AtHome flag, so toggles land on the day objects. The back and next
 * buttons bind to the view model's commands by name, leaving the step order to it. The rows are
 * built once here, so days added to Days later are not shown.
 */
using Autofac;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Xamarin.Forms;
using xLanguage = Galsarel.App.LibPages.Localization.AppResources;

namespace Galsarel.App.LibPages.Wizard.Views
{
    /// <summary>
    /// The weekly wizard's step for the days spent at home: a switch per day, back and next.
    /// </summary>
    public class SetWeekDaysView : ViewBase
    {
        public SetWeekDaysView()
        {
            var vm = Bootstrapper.Instance.Container.Resolve<SetWeekDaysViewModel>();
            BindingContext = vm;
            Title = xLanguage.WIZARD_THERMOSTAT_PROGRAMS;

            var days = new StackLayout { Spacing = 10 };
            days.Children.Add(new LabelLibPages
            {
                Text = xLanguage.WIZARD_WEEKLY_LABEL,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            // Each switch takes its day as BindingContext instead of the page's view model, so the
            // AtHome path is resolved against that day.
            foreach (var day in vm.Days)
            {
                var daySwitch = new Switch { BindingContext = day, HorizontalOptions = LayoutOptions.End };
                daySwitch.SetBinding(Switch.IsToggledProperty, nameof(SetWeekDaysViewModel.AtHomeDay.AtHome));
                // The label text is looked up in the resources under the day value's ToString, so
                // each day value needs a resource of the same name. A missing resource gives a
                // null text.
                days.Children.Add(new Grid
                {
                    ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } },
                    Children = { { new LabelLibPages { Text = xLanguage.ResourceManager.GetString(day.Day.ToString()), VerticalOptions = LayoutOptions.Center }, 0, 0 }, { daySwitch, 1, 0 } }
                });
            }

            var cmdBack = new DefaultButton(Common.ImageOrientation.Top) { Source = "img_06.png", FullSize = true, HorizontalOptions = LayoutOptions.Start };
            cmdBack.SetBinding(DefaultButton.ClickCommandProperty, "BackCommand");
            var cmdNext = new DefaultButton(Common.ImageOrientation.Top) { Source = "img_07.png", FullSize = true, HorizontalOptions = LayoutOptions.End };
            cmdNext.SetBinding(DefaultButton.ClickCommandProperty, "NextCommand");

            // Same layout as the other wizard steps: a stretched background under a scroll view,
            // with the day list in the star row and the button bar in the auto row below it.
            Content = new Grid
            {
                Children =
                {
                    new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill },
                    new ScrollView
                    {
                        Content = new Grid
                        {
                            Margin = new Thickness(15, 15, 15, 35),
                            RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = GridLength.Auto } },
                            Children =
                            {
                                { days, 0, 0 },
                                { new Grid { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() }, Children = { { cmdBack, 0, 0 }, { cmdNext, 1, 0 } } }, 0, 1 }
                            }
                        }
                    }
                }
            };
        }
    }
}
