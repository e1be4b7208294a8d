/*
 * Lists GWsInfo items, one row each with a thermostat icon, the item's name, a red dot while an
 * update is available and an image on the right. Each row's tap is handled on the row's content,
 * and the tapped item is stored in SelectedThermostat. That property, not the list's own
 * selection, carries the item to whatever binds to it, and it stays null until the first tap on a
 * GWsInfo row.
 */
using System;

using Xamarin.Forms;
using Syncfusion.SfRangeSlider.XForms;
using Syncfusion.SfRating.XForms;

using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;

namespace Galsarel.App.LibPages.Commons.Controls.ListViews
{
    public class ThermostatListView : ListView
    {
        public static readonly BindableProperty SelectedThermostatProperty =
            BindableProperty.Create(propertyName: "SelectedThermostat", returnType: typeof(GWsInfo),
                                    declaringType: typeof(ThermostatListView), defaultValue: null,
                                    defaultBindingMode: BindingMode.OneWay);

        public GWsInfo SelectedThermostat
        {
            get { return (GWsInfo)GetValue(SelectedThermostatProperty); }
            set { SetValue(SelectedThermostatProperty, value); }
        }

        public ThermostatListView()
        {
            VerticalOptions = LayoutOptions.Fill;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            SeparatorVisibility = SeparatorVisibility.None;
            RowHeight = 40;

            // The template runs once per cell, so every row gets its own views and its own tap
            // recognizer, all wired to this list's handler.
            ItemTemplate = new DataTemplate(() =>
            {
                Image imageSinistra = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromFile("thermostat.png")
                };

                LabelLibPages labelNumeroCentrale = new LabelLibPages
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.White
                };
                // The Name text passes through EmptyNameConverter before it is shown.
                labelNumeroCentrale.SetBinding(Label.TextProperty, "Name", BindingMode.OneWay,
                    converter: new EmptyNameConverter(), stringFormat: "{0}");

                Image imageDestra = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Source = ImageSource.FromFile("img_07.png")
                };

                // The 4-unit right margin keeps a gap between the dot and the right-hand image.
                Image imageCerchio = new Image
                {
                    Source = new FileImageSource { File = "red_circle.png" },
                    WidthRequest = 12,
                    HeightRequest = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 4, 0)
                };
                // The dot is shown only while the row item's IsUpdateAvailable is true.
                imageCerchio.SetBinding(IsVisibleProperty, "IsUpdateAvailable");

                // Children run left to right in the order listed; the name label expands to take
                // the free space, pushing the dot and the right image to the end.
                StackLayout stackImmaginiCentrale = new StackLayout
                {
                    Padding = new Thickness(15, 1, 0, 1),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children = { imageSinistra, labelNumeroCentrale, imageCerchio, imageDestra }
                };

                // The recognizer is attached to the inner stack, which becomes the sender in the
                // handler and inherits the cell's item as its BindingContext.
                var tapGesture = new TapGestureRecognizer();
                stackImmaginiCentrale.GestureRecognizers.Add(tapGesture);
                tapGesture.Tapped += ThermostatGestureRecognizer_Tapped;

                // The outer stack adds 5 units of left padding around the row content.
                return new CustomViewCell
                {
                    SelectedBackgroundColor = Color.FromHex("#e9e9e9"),
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(5, 0, 0, 0),
                        Spacing = 0,
                        Children = { stackImmaginiCentrale }
                    }
                };
            });
        }

        /// <summary>
        /// Reads the tapped row's item from the sender stack's BindingContext; if it is null or not
        /// a GWsInfo, SelectedThermostat keeps its previous value.
        /// </summary>
        void ThermostatGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            GWsInfo item = (sender as StackLayout)?.BindingContext as GWsInfo;
            if (item != null)
            {
                SelectedThermostat = item;
            }
        }
    }
}
