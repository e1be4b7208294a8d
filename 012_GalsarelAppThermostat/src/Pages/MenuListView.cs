/*
 * Shows a vertical menu that can scroll, with one row for each object in ItemsSource, each row
 * built from ItemTemplate. Setting either ItemsSource or ItemTemplate calls Populate, which throws
 * away the current content and builds a new StackLayout. The constructor installs a default
 * template. In it, each row binds to its menu item's Title, TextColor, IsVisible and
 * IsUpdateAvailable, and to this control's RowFontSize and RowBackground. A tap on a row first
 * stores the item's page type in the shared cAppData instance. It then runs ItemSelectedCommand,
 * asking for confirmation first if the item is a logout entry, and blocks the row for one second
 * afterwards.
 */
using System;
using System.Collections;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.Thermostat.Pages
{
    /// <summary>
    /// Derives from ScrollView, so Populate puts the stacked rows in Content and the menu scrolls
    /// when the rows are taller than the view.
    /// </summary>
    public class MenuListView : ScrollView
    {
        /// <summary>
        /// Background colour for every row; the default template binds to it with this control as
        /// the binding source.
        /// </summary>
        public static readonly BindableProperty RowBackgroundProperty =
                    BindableProperty.Create(
                                propertyName: "RowBackground",
                                returnType: typeof(Color),
                                declaringType: typeof(MenuListView),
                                defaultValue: Color.FromHex("999999"),
                                defaultBindingMode: BindingMode.OneWay,
                                validateValue: null,
                                propertyChanged: null,
                                propertyChanging: null,
                                coerceValue: null,
                                defaultValueCreator: null);

        /// <summary>
        /// Font size used by the row labels of the default template, bound the same way as
        /// RowBackground.
        /// </summary>
        public static readonly BindableProperty RowFontSizeProperty =
                    BindableProperty.Create(
                                propertyName: "RowFontSize",
                                returnType: typeof(double),
                                declaringType: typeof(MenuListView),
                                defaultValue: 20.0,
                                defaultBindingMode: BindingMode.OneWay,
                                validateValue: null,
                                propertyChanged: null,
                                propertyChanging: null,
                                coerceValue: null,
                                defaultValueCreator: null);

        /// <summary>
        /// Gap between rows. Populate reads it only while it builds the StackLayout, and it has no
        /// change callback, so changing it alone leaves the current rows where they are.
        /// </summary>
        public static readonly BindableProperty SpacingProperty =
                    BindableProperty.Create(
                                propertyName: "Spacing",
                                returnType: typeof(double),
                                declaringType: typeof(MenuListView),
                                defaultValue: 0.0,
                                defaultBindingMode: BindingMode.OneWay,
                                validateValue: null,
                                propertyChanged: null,
                                propertyChanging: null,
                                coerceValue: null,
                                defaultValueCreator: null);

        /// <summary>
        /// Command run for a tapped item. While it is null, every tap goes to the error-message
        /// branch of the tap handler.
        /// </summary>
        public static readonly BindableProperty ItemSelectedCommandProperty =
                    BindableProperty.Create(
                                propertyName: "ItemSelectedCommand",
                                returnType: typeof(System.Windows.Input.ICommand),
                                declaringType: typeof(MenuListView),
                                defaultValue: default(System.Windows.Input.ICommand),
                                defaultBindingMode: BindingMode.OneWay,
                                validateValue: null,
                                propertyChanged: null,
                                propertyChanging: null,
                                coerceValue: null,
                                defaultValueCreator: null);

        /// <summary>
        /// Setting this rebuilds all rows through Populate, even when the new value is the same
        /// collection.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
                    BindableProperty.Create(
                                propertyName: "ItemsSource",
                                returnType: typeof(IEnumerable),
                                declaringType: typeof(MenuListView),
                                defaultValue: default(IEnumerable),
                                defaultBindingMode: BindingMode.OneWay,
                                validateValue: null,
                                propertyChanged: (bindable, value, newValue) => Populate(bindable),
                                propertyChanging: null,
                                coerceValue: null,
                                defaultValueCreator: null);

        /// <summary>
        /// Also rebuilds through Populate. The constructor's assignment triggers one call, which
        /// returns early because ItemsSource is still null.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
                    BindableProperty.Create(
                                propertyName: "ItemTemplate",
                                returnType: typeof(DataTemplate),
                                declaringType: typeof(MenuListView),
                                defaultValue: default(DataTemplate),
                                defaultBindingMode: BindingMode.OneWay,
                                validateValue: null,
                                propertyChanged: (bindable, value, newValue) => Populate(bindable),
                                propertyChanging: null,
                                coerceValue: null,
                                defaultValueCreator: null);

        public MenuListView()
        {
            // Default row template. Each call builds a new label, image, grid and tap handler for
            // one item.
            ItemTemplate = new DataTemplate(() =>
            {
                var textLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                };

                textLabel.SetBinding(Label.TextProperty, "Title");
                // Uses this control as the binding source, not the row's item, so RowFontSize
                // applies to all rows at once.
                textLabel.SetBinding(Label.FontSizeProperty, new Binding("RowFontSize", source: this));
                // TextColor comes from the item, so each entry can have its own colour.
                textLabel.SetBinding(Label.TextColorProperty, "TextColor", BindingMode.Default);
                textLabel.VerticalOptions = LayoutOptions.Center;
                textLabel.Margin = new Thickness(20, 0, 0, 0);

                var grid = new Grid
                {
                    RowSpacing = 0,
                };

                grid.SetBinding(BackgroundColorProperty, new Binding("RowBackground", source: this));
                // The row's visibility is bound to the item's IsVisible, so an entry can hide
                // itself without a rebuild.
                grid.SetBinding(IsVisibleProperty, "IsVisible");

                // Small marker at the right end of the row, with a fixed size of 12 by 12.
                Image updateSymbol = new Image
                {
                    Source = new FileImageSource
                    {
                        File = "red_circle.png",
                    },
                    WidthRequest = 12,
                    HeightRequest = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0,0,20,0),
                };

                // The marker is shown only while the item's IsUpdateAvailable is true.
                updateSymbol.SetBinding(Image.IsVisibleProperty, "IsUpdateAvailable");

                grid.Children.Add(textLabel);
                grid.Children.Add(updateSymbol);

                // OnPlatform gets the same value, 40, for all three platforms, so every row asks
                // for a height of 40.
                grid.HeightRequest = ((int)Device.OnPlatform(40, 40, 40));

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The handler is async because the logout path awaits a dialog, and it captures
                // this control to read ItemSelectedCommand when the tap happens.
                tapGestureRecognizer.Tapped += async (sender, e) =>
                {
                    var view = sender as View;
                    // Populate set the row's BindingContext to the source object, so this gives
                    // back the tapped item.
                    object selectedItem = view?.BindingContext;
                    var item = selectedItem as cMenuItem;
                    // All four checks must pass. A non-cMenuItem item, a disabled item, a null
                    // command or a command that refuses to run all go to the else branch.
                    if (item != null && item.IsEnabled && ItemSelectedCommand != null && ItemSelectedCommand.CanExecute(selectedItem))
                    {
                        // The page type is stored before the command runs, so it is already stored
                        // even if the logout confirmation is later cancelled.
                        cAppData.Instance.req_pagetype = item.PageType;
                        // Disabling the item makes further taps fail the IsEnabled check until the
                        // timer turns it back on.
                        item.IsEnabled = false;
                        if (item.PageType == enPagesType.LOGOUT)
                        {
                            // ShowAsync returns true when the user confirms. Execution pauses
                            // here, so the item stays disabled for as long as the dialog is open.
                            bool result = await new SyncFusionAlert(AppResources.ALERT_WARNING, AppResources.LOGOUT_WARNING, AppResources.OK, AppResources.CANCEL).ShowAsync();
                            if (result )
                                ItemSelectedCommand.Execute(selectedItem);
                        }
                            
                        else
                            ItemSelectedCommand.Execute(selectedItem);

                        // Starts only after the command runs or the dialog closes. The callback
                        // returns false, so it runs once and enables the item again about 1000 ms
                        // later.
                        Device.StartTimer(TimeSpan.FromMilliseconds(1000), () => { item.IsEnabled = true; return false; });
                    }
                    else
                    {
                        // Sent with an empty string as the sender and the enum member's name as
                        // the message, for any tap that failed the checks above.
                        MessagingCenter.Send(string.Empty, CommunicationMessage.RAZNETWORK_ERROR_MSG_INET_DOWN.ToString());
                    }

                };

                grid.GestureRecognizers.Add(tapGestureRecognizer);

                // The grid is wrapped in a ViewCell, and Populate takes the View back out of it.
                var cell = new ViewCell
                {
                    View = grid
                };

                return cell;
            });
        }

        public Color RowBackground
        {
            get
            {
                return (Color)GetValue(RowBackgroundProperty);
            }
            set
            {
                SetValue(RowBackgroundProperty, value);
            }
        }

        public double RowFontSize
        {
            get
            {
                return (double)GetValue(RowFontSizeProperty);
            }
            set
            {
                SetValue(RowFontSizeProperty, value);
            }
        }

        public double Spacing
        {
            get
            {
                return (double)GetValue(SpacingProperty);
            }
            set
            {
                SetValue(SpacingProperty, value);
            }
        }

        public System.Windows.Input.ICommand ItemSelectedCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(ItemSelectedCommandProperty);
            }
            set
            {
                SetValue(ItemSelectedCommandProperty, value);
            }
        }

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Static because the property-changed callbacks pass only the bindable object. It rebuilds
        /// every row from scratch on each call.
        /// </summary>
        private static void Populate(BindableObject bindable)
        {
            var menuListView = (MenuListView)bindable;

            // Force Content to be recreated everytime ItemsSource or ItemTemplate is modified
            menuListView.Content = null;

            var itemsSource = menuListView.ItemsSource;
            var itemTemplate = menuListView.ItemTemplate;

            if (itemsSource == null || itemTemplate == null)
            {
                return;
            }

            var rootStackLayout = new StackLayout
            {
                Spacing = menuListView.Spacing,
            };

            // The collection is read once. Later changes to it show up only when ItemsSource is
            // set again.
            foreach (var item in itemsSource)
            {
                // Each call makes new visuals, so rows never share controls.
                var content = itemTemplate.CreateContent();

                if (!(content is View) && !(content is ViewCell))
                {
                    // Any template content that is neither a View nor a ViewCell stops the
                    // rebuild, and the menu stays empty because Content was already cleared.
                    throw new Exception("Invalid visual object content");
                }

                var visual = content is View ? content as View : ((ViewCell)content).View;
                // This context is what the template's relative bindings and the tap handler read.
                visual.BindingContext = item;

                rootStackLayout.Children.Add(visual);
            }

            // The new layout is shown only after every row is built, so the menu never shows a
            // half-built list.
            menuListView.Content = rootStackLayout;
        }
    }
}
