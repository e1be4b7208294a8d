/*
 * Builds the first wizard step, where the user picks between a daily and a weekly thermostat
 * program. The constructor resolves SelectProgramTypeViewModel from the Autofac container held by
 * Bootstrapper and sets it as the BindingContext, so every SetBinding below finds its path
 * (NextCommand, IsDaily, IsWeekly) on that view model. The two option toggles write their state
 * back through two-way bindings, and the Next button passes control to the view model's command,
 * so the view holds no selection state of its own. All controls sit in one grid laid over a
 * full-screen background image.
 */
using Autofac;
using Xamarin.Forms;

using xLanguage = Galsarel.App.LibPages.Localization.AppResources;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.ViewModel;

namespace Galsarel.App.LibPages.Wizard.Views
{
    
    public class SelectProgramTypeView : ViewBase
    {
        /// <summary>
        /// After BindingContext is set, the class never reads this field again; everything else
        /// goes through the bindings.
        /// </summary>
        private SelectProgramTypeViewModel vm;

        public SelectProgramTypeView()
        {
            // The view model must be registered in the container before this page is constructed,
            // because Autofac's Resolve throws for an unregistered type.
            vm = Bootstrapper.Instance.Container.Resolve<SelectProgramTypeViewModel>();
            BindingContext = vm;

            Title = xLanguage.WIZARD_THERMOSTAT_PROGRAMS;


            LabelLibPages title = new LabelLibPages
            {
                Text = xLanguage.TITLE_PROGRAM_WIZARD,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            LabelLibPages progType = new LabelLibPages
            {
                Text = xLanguage.WIZARD_PROGRAM_TYPE,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            LabelLibPages weeklyLabel = new LabelLibPages
            {
                Text = xLanguage.WIZARD_WEEKLY_LABEL,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            LabelLibPages dailyLabel = new LabelLibPages
            {
                Text = xLanguage.WIZARD_DAILY_LABEL,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            DefaultButton cmdNext = new DefaultButton(Common.ImageOrientation.Top)
            {
                AutomationId = "cmdNext",
                FullSize = true,
                Source = "img_07.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            
            // The path is looked up by name on the BindingContext at run time, so renaming
            // NextCommand in the view model breaks this binding without a compile error.
            cmdNext.SetBinding(DefaultButton.ClickCommandProperty, "NextCommand");

            // The constructor argument picks Color mode, but the object initializer runs after the
            // constructor, so ColorMode ends up as Image and the two option images show the on/off
            // state. Width and height requests of -1 are the Xamarin.Forms "no request" value, so
            // the size comes from the content.
            ToggleButton imgOptTerm1Ok = new ToggleButton(ColorToggleMode.Color)
            {
                ColorMode = ColorToggleMode.Image,
                OnColorSource = "option_on.png",
                OffColorSource = "option_off.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                IsRadio = true,
                HeightRequest = -1,
                WidthRequest = -1,
                ImageHeightRequest = 20,
                ImageWidthRequest = 30,
                Orientation = Common.ImageOrientation.LeftWithText,
                AutomationId = "imgOptTerm1Ok",
                Text = xLanguage.WIZARD_PROGRAM_TYPE_DAILY
            };
            
            // TwoWay lets a tap set IsDaily in the view model, and any change the view model makes
            // to IsDaily shows up on this toggle.
            imgOptTerm1Ok.SetBinding(ToggleButton.ToggledProperty, "IsDaily", BindingMode.TwoWay);

            ToggleButton imgOptTerm1Ko = new ToggleButton(ColorToggleMode.Color)
            {
                ColorMode = ColorToggleMode.Image,
                OnColorSource = "option_on.png",
                OffColorSource = "option_off.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                IsRadio = true,
                HeightRequest = -1,
                WidthRequest = -1,
                ImageHeightRequest = 20,
                ImageWidthRequest = 30,
                Orientation = Common.ImageOrientation.LeftWithText,
                AutomationId = "imgOptTerm1Ko",
                Text = xLanguage.WIZARD_PROGRAM_TYPE_WEEKLY
            };
            // Same pattern as the daily option, tied to IsWeekly; this view does nothing itself to
            // keep IsDaily and IsWeekly exclusive.
            imgOptTerm1Ko.SetBinding(ToggleButton.ToggledProperty, "IsWeekly", BindingMode.TwoWay);
            

            Image img = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            

            // The star/auto/star columns split the spare width equally on both sides, which
            // centers the auto middle column holding both toggles. Each option gets a fixed
            // 30-unit row.
            Grid li = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = new GridLength(30) }
                }
            };

            li.Children.Add(imgOptTerm1Ok, 1, 0);
            li.Children.Add(imgOptTerm1Ko, 1, 1);

            // Row 0 holds the title at a fixed 50 units, rows 1 to 3 hold the labels at their
            // content height, row 4 is the star row for the options grid, and row 5 holds Next.
            // Every child goes in the single column 0.
            Grid grid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions =
                {
                    new RowDefinition { Height=new GridLength(50) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            grid.Children.Add(title, 0, 0);
            grid.Children.Add(progType, 0, 1);
            grid.Children.Add(weeklyLabel, 0, 2);
            grid.Children.Add(dailyLabel, 0, 3);
            grid.Children.Add(li, 0, 4);
            grid.Children.Add(cmdNext, 0, 5);

            

            ScrollView scrollView = new ScrollView { Content = grid };
            // Both children sit in the same cell, so they overlap. The image is added first and is
            // drawn underneath, outside the ScrollView, so it stays put while the form scrolls
            // over it.
            Content = new Grid
            {
                Children =
                {
                    img,
                    scrollView
                }

            };
        }
    }
}
