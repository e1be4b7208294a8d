/*
 * A DefaultButton that flips its Toggled state on each click and restyles itself for the new
 * state. ColorMode picks the styling: Transparency paints the background with OnColor or a copy of
 * it at 60% alpha, Image swaps Source between two image names, and Color makes ColorModeChanged do
 * nothing. Changes to Toggled, assignments to ColorMode and changes to OnColor all reapply the
 * look. A click runs SwitchCommand with the state from before the flip.
 */
using System;
using Galsarel.App.Common;
using System.Windows.Input;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    public class ToggleButton : DefaultButton
    {
    /// <summary>
    /// When set, a click on a button that is already on does nothing, so such a button can only be
    /// switched off from code or a binding.
    /// </summary>
    public bool IsRadio { get; set; }
     
        public static readonly BindableProperty OffColorSourceProperty = BindableProperty.Create(nameof(OffColorSource), typeof(string), typeof(ToggleButton), "option_off.png", BindingMode.OneWay);
        public string OffColorSource
        {
            get { return (string)GetValue(OffColorSourceProperty); }
            set { SetValue(OffColorSourceProperty, value); }
        }

        public static readonly BindableProperty OnColorSourceProperty = BindableProperty.Create(nameof(OnColorSource), typeof(string), typeof(ToggleButton), "option_on.png", BindingMode.OneWay);
        public string OnColorSource
        {
            get { return (string)GetValue(OnColorSourceProperty); }
            set { SetValue(OnColorSourceProperty, value); }
        }

        public static readonly BindableProperty OffColorProperty = BindableProperty.Create(nameof(OffColor), typeof(Color), typeof(ToggleButton), BelsavoColor.Gray20, BindingMode.OneWay);
        public Color OffColor
        {
            get { return (Color)GetValue(OffColorProperty); }
            set { SetValue(OffColorProperty, value); }
        }

        public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(ToggleButton), BelsavoColor.Gray40, BindingMode.OneWay, propertyChanged: OnOnColorChanged);
        public Color OnColor
        {
            get { return (Color)GetValue(OnColorProperty); }
            set { SetValue(OnColorProperty, value); }
        }

        /// <summary>
        /// Backs ColorMode, which is a plain property rather than a bindable one, so its setter is
        /// what reapplies the look.
        /// </summary>
        private ColorToggleMode colorMode;

        /// <summary>
        /// In Transparency mode, OffColor is rederived from the new OnColor at 60% of its alpha;
        /// for example, an opaque OnColor gives an OffColor with alpha 0.6. The background is then
        /// repainted in every mode, including Color mode, where ColorModeChanged itself changes
        /// nothing.
        /// </summary>
        private static void OnOnColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ToggleButton toggle = (ToggleButton)bindable;
            Color color = (Color)newValue;

            if (toggle.ColorMode == ColorToggleMode.Transparency)
            {
                toggle.OffColor = Color.FromRgba(color.R, color.G, color.B, color.A * 0.6f);
            }

            if (toggle.Toggled)
            {
                toggle.BackgroundColor = color;
            }
            else
            {
                toggle.BackgroundColor = toggle.OffColor;
            }
        }

        public ToggleButton(ColorToggleMode mode = ColorToggleMode.Color)
            : base(ImageOrientation.Left)
        {
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
            WidthRequest = 300;
            TextColor = Color.White;
            // Toggled already defaults to false, so this assignment raises no change callback, and
            // the ColorMode assignment after it is what applies the initial look.
            Toggled = false;
            ColorMode = mode;
            Clicked += OnToggleButtonClicked;
        }

        public static readonly BindableProperty SwitchCommandProperty = BindableProperty.Create(nameof(SwitchCommand), typeof(ICommand), typeof(ToggleButton));
        public ICommand SwitchCommand
        {
            get { return (ICommand)GetValue(SwitchCommandProperty); }
            set { SetValue(SwitchCommandProperty, value); }
        }

        public static readonly BindableProperty IsToggleEnabledProperty = BindableProperty.Create(nameof(IsToggleEnabled), typeof(bool), typeof(ToggleButton), true);
        public bool IsToggleEnabled
        {
            get { return (bool)GetValue(IsToggleEnabledProperty); }
            set { SetValue(IsToggleEnabledProperty, value); }
        }

        public static readonly BindableProperty ToggledProperty = BindableProperty.Create(nameof(Toggled), typeof(bool), typeof(ToggleButton), false, BindingMode.TwoWay, propertyChanged: OnToggledChanged);
        public bool Toggled
        {
            get { return (bool)GetValue(ToggledProperty); }
            set { SetValue(ToggledProperty, value); }
        }

        /// <summary>
        /// Restyles through ColorModeChanged; when HasTopBar is set, it also shows the top bar only
        /// while the button is toggled on.
        /// </summary>
        public static void OnToggledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ToggleButton toggle = (ToggleButton)bindable;
            toggle.ColorModeChanged((bool)newValue);

            if (toggle.HasTopBar)
            {
                toggle.IsTopBarVisible = (bool)newValue;
            }
        }

        public ColorToggleMode ColorMode
        {
            get => colorMode;
            set
            {
                colorMode = value;
                ColorModeChanged(Toggled);
            }
        }

        /// <summary>
        /// Applies the look for the given state. Transparency recomputes OffColor from OnColor,
        /// then uses OnColor when on and OffColor when off; Image chooses between OnColorSource and
        /// OffColorSource; Color changes nothing.
        /// </summary>
        public void ColorModeChanged(bool toggleOn)
        {
            switch (ColorMode)
            {
                case ColorToggleMode.Color:
                    break;
                case ColorToggleMode.Transparency:
                    OffColor = OnColor.MultiplyAlpha(0.6);
                    BackgroundColor = toggleOn ? OnColor : OffColor;
                    break;
                case ColorToggleMode.Image:
                    Source = toggleOn ? OnColorSource : OffColorSource;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets the button to off and sizes it as a 60 by 60 item with a top bar, font size 16
        /// and info as its second line of text.
        /// </summary>
        public void SetDayModeTemp(string info = "")
        {
            Toggled = false;
            HasTopBar = true;
            HeightRequest = 60;
            WidthRequest = 60;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
            FontSize = 16;
            TextSecondLine = info;
            NoFade = true;
        }

        /// <summary>
        /// Subscribed to Clicked in the constructor, so it runs on every click.
        /// </summary>
        void OnToggleButtonClicked(object sender, EventArgs e)
        {         
            if (IsRadio && Toggled)
            {
                return;
            }
            if (IsToggleEnabled)
            {
                // The command gets the state from before the flip; for example, a button that is
                // off passes false and then turns on. With IsToggleEnabled false, neither the
                // command nor the flip happens.
                SwitchCommand?.Execute(Toggled);
                Toggled = !Toggled;
            }
        }

    }
}
