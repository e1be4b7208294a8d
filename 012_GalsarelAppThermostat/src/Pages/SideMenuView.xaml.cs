/*
 * Defines the side-menu page. It shows a home picker, a list of home items, an empty filler area
 * and a list of account items, all bound to a `SideMenuViewModel` that the page creates for
 * itself. A bindable flag tracks the view model's `IsUpdateAvailable` and swaps the page icon for
 * a warning variant. A messaging-center subscription refreshes the picker's displayed home name
 * when a rename message arrives.
 */
using System;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.Thermostat.Pages.ViewModels;
using Xamarin.Forms;

namespace Galsarel.App.Thermostat.Pages
{
    public class SideMenuView : ContentPage
    {
        /// <summary>
        /// Defaults to false and binds one way. The change callback swaps the page icon. The
        /// constructor binds it to `IsUpdateAvailable`.
        /// </summary>
        public static readonly BindableProperty IsRedDotVisibleProperty = BindableProperty.Create(propertyName: "IsRedDotVisible", returnType: typeof(bool),
declaringType: typeof(SideMenuView), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnIsRedDotVisibleChange);

        public MenuListView HomeItems { get; set; }
        public MenuListView AccountItems { get; set; }

        public SideMenuPicker PickerHome { get; set; }

        public SideMenuViewModel VM;

        public bool IsRedDotVisible
        {
            get { return (bool)GetValue(IsRedDotVisibleProperty); }
            set { SetValue(IsRedDotVisibleProperty, value); }
        }

        /// <summary>
        /// Returns early unless the target is a `SideMenuView` and the new value is a bool. On iOS
        /// the icon file name has no extension. On other platforms the string converts implicitly
        /// with `.png`, so true on Android gives `"menuWarning.png"`.
        /// </summary>
        private static void OnIsRedDotVisibleChange(BindableObject bindable, object oldvalue, object newvalue)
        {
            var menu = bindable as SideMenuView;
            if (menu == null || !(newvalue is bool))
                return;
            var show = (bool)newvalue;
            var icon = new FileImageSource();
            if (Device.OS == TargetPlatform.iOS)
            {
                icon = new FileImageSource
                {
                    File = show ? "menuWarning" : "menu"
                };
            }
            else
            {
                icon = show ? "menuWarning.png" : "menu.png";
            }
            menu.Icon = icon;
        }

        public SideMenuView()
        {
            Icon = "menu.png";
            Title = "menu";
            BackgroundColor = Color.FromHex("7F7F7F");

            VM = new SideMenuViewModel();

            BindingContext = VM;
            // Registers this page as the subscriber. Any `ChangeNameInSideMenu` message with an
            // `enPagesType` payload calls `SetNewName`.
            MessagingCenter.Subscribe<object, enPagesType>(this, CommunicationMessage.ChangeNameInSideMenu.ToString(), SetNewName, null);
            Content = CreateControls();

            // Resolves against `VM` through the `BindingContext` set above. The icon callback runs
            // only when `IsUpdateAvailable` differs from the current value, which starts at false.
            this.SetBinding(SideMenuView.IsRedDotVisibleProperty, new Binding("IsUpdateAvailable"));
        }

        private Grid CreateControls()
        {
            PickerHome = new SideMenuPicker { SelectItemTitle = AppResources.SWIPEMENU_HOME, AutomationId = "PickerHome", DisplayMemberPath = "Name" };
            PickerHome.SetBinding(SideMenuPicker.IsVisibleProperty, new Binding(nameof(SideMenuViewModel.HomeVisible)));
            PickerHome.SetBinding(SideMenuPicker.ItemsProperty, new Binding(nameof(SideMenuViewModel.HomeList)));
            // Two-way, so a home picked by the user is written back to `SelectedHome`.
            PickerHome.SetBinding(SideMenuPicker.SelectedItemProperty, new Binding(nameof(SideMenuViewModel.SelectedHome), mode: BindingMode.TwoWay));
            PickerHome.SetBinding(SideMenuPicker.IsPickerEnabledProperty, new Binding(nameof(SideMenuViewModel.PickerEnabled), mode: BindingMode.TwoWay));

            HomeItems = new MenuListView
            {
                Spacing = 3,
            };
            HomeItems.SetBinding(IsVisibleProperty, new Binding(nameof(SideMenuViewModel.HomeListVisible)));
            // Both menu lists share the same `ItemSelectedCommand`, so the command receives taps
            // from either list.
            HomeItems.SetBinding(MenuListView.ItemSelectedCommandProperty, new Binding(nameof(SideMenuViewModel.ItemSelectedCommand)));
            HomeItems.SetBinding(MenuListView.ItemsSourceProperty, new Binding(nameof(SideMenuViewModel.HomeItems)));

            AccountItems = new MenuListView
            {
                RowBackground = Color.FromHex("7F7F7F"),
                RowFontSize = Device.OnPlatform(18, 18, 18),
            };
            AccountItems.SetBinding(IsVisibleProperty, new Binding(nameof(SideMenuViewModel.AccountListVisible)));
            AccountItems.SetBinding(MenuListView.ItemSelectedCommandProperty, new Binding(nameof(SideMenuViewModel.ItemSelectedCommand)));
            AccountItems.SetBinding(MenuListView.ItemsSourceProperty, new Binding(nameof(SideMenuViewModel.AccountItems)));

            var sl = new StackLayout();

            // Row 0 is a fixed 43 units for the picker. Row 1 sizes to the home items. Row 2 takes
            // all the remaining height for the filler. Row 3 keeps the account items at the
            // bottom, above 10 units of bottom padding.
            var g = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = 43},
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Star},
                    new RowDefinition{Height = GridLength.Auto},
                },
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 10),
            };
            g.Children.Add(HomeItems, 0, 1);
            g.Children.Add(AccountItems, 0, 3);
            g.Children.Add(PickerHome, 0, 0);
            g.Children.Add(sl, 0, 2);

            // Tapping the empty filler row collapses an expanded picker and sets its grid row span
            // back to 1.
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (sender, args) =>
            {
                if (PickerHome != null && PickerHome.IsExpanded)
                {
                    PickerHome.IsExpanded = false;
                    PickerHome.SetGridRowSpan(1);
                }
            };
            sl.GestureRecognizers.Add(tgr);
            return g;
        }

        /// <summary>
        /// Ignores both arguments. It looks up the gateway whose `ID` matches the current
        /// `PlantID`. If `PlantGatewaysInfo` is null or has no match, nothing changes.
        /// </summary>
        private void SetNewName(object arg, enPagesType t)
        {
            var currPlant = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);
            if (currPlant != null)
            {
                SideMenuPicker.SetNewValue(PickerHome, currPlant.Name);
            }
        }
    }
}
