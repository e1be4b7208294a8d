/*
 * Shows an hour and a minute as large text in a three-column grid with a colon between them, and
 * raises Clicked when the grid is tapped. Hour and Minute are bindable strings whose change
 * callbacks copy the new value straight into the matching label. ButtonEnabled drives a private
 * flag that the tap handler checks, and it also switches the background and the text opacity. The
 * labels and the tap recognizer are all built in the constructor, so the callbacks and the handler
 * only ever touch views created there.
 */
using System;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.Buttons
{
    public class TimeButton : Grid
    {
        /// <summary>
        /// Mirrors ButtonEnabled and is read on every tap to decide whether Clicked is raised; it
        /// starts true to match that property's default of true.
        /// </summary>
        private bool _clickEnabled;
        private Label _lblMinute;
        private Label _lblbHour;
        private TapGestureRecognizer _tapGestureRecognizer;
        private LabelLibPages _lblSeparator;

        public TimeButton()
        {
            _clickEnabled = true;

            BackgroundColor = BelsavoColor.Gray60;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
            _lblSeparator = new LabelLibPages()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 29,
                Text = ":"
            };

            // The 30-unit left margin here and the right margin on the minute label keep the
            // digits away from the outer edges of the grey background.
            _lblbHour = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(30, 0, 0, 0),
                FontSize = 30,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };
            _lblMinute = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 30, 0),
                FontSize = 30,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The two star columns split the leftover width equally and the auto column fits the
            // colon, so the separator stays centred between hour and minute whatever their text
            // widths.
            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition(){Width = GridLength.Star },
                new ColumnDefinition(){Width = GridLength.Auto },
                new ColumnDefinition(){Width = GridLength.Star }
            };

            Children.Add(_lblbHour, 0, 0);
            Children.Add(_lblSeparator, 1, 0);
            Children.Add(_lblMinute, 2, 0);

            // The recognizer sits on the whole grid, so a tap on the gaps between labels also
            // counts.
            _tapGestureRecognizer = new TapGestureRecognizer();
            _tapGestureRecognizer.Tapped += OnTimeButtonTapped;
            GestureRecognizers.Add(_tapGestureRecognizer);
        }

        public event EventHandler Clicked;

        void OnTimeButtonTapped(object sender, EventArgs e)
        {
            if (_clickEnabled)
            {
                // The event args are passed as null, so subscribers must not read them.
                Clicked?.Invoke(this, null);
            }
        }

        #region Bindable Properties
        public static readonly BindableProperty HourProperty = BindableProperty.Create(
            propertyName: "Hour",
            defaultBindingMode: BindingMode.OneWay,
            declaringType: typeof(TimeButton),
            returnType: typeof(string),
            defaultValue: null,
            propertyChanged: HourPropertyChanged
        );

        public string Hour
        {
            get { return (string)GetValue(HourProperty); }
            set { SetValue(HourProperty, value); }
        }

        /// <summary>
        /// A value that is not a string becomes null through the cast and clears the label; the
        /// label check guards against a callback arriving before the constructor has created it.
        /// </summary>
        public static void HourPropertyChanged(BindableObject bindable, object value, object newValue)
        {
            TimeButton view = bindable as TimeButton;
            if (view != null)
            {
                if (view._lblbHour != null)
                {
                    view._lblbHour.Text = newValue as string;
                }
            }
        }

        public static readonly BindableProperty MinuteProperty = BindableProperty.Create(
            propertyName: "Minute",
            defaultBindingMode: BindingMode.OneWay,
            declaringType: typeof(TimeButton),
            returnType: typeof(string),
            defaultValue: null,
            propertyChanged: MinutePropertyChanged
            );

        public string Minute
        {
            get { return (string)GetValue(MinuteProperty); }
            set { SetValue(MinuteProperty, value); }
        }

        public static void MinutePropertyChanged(BindableObject bindable, object value, object newValue)
        {
            TimeButton view = bindable as TimeButton;
            if (view != null)
            {
                if (view._lblMinute != null)
                {
                    view._lblMinute.Text = newValue as string;
                }
            }
        }

        public static readonly BindableProperty ButtonEnabledProperty = BindableProperty.Create(
            propertyName: "ButtonEnabled",
            declaringType: typeof(TimeButton),
            returnType: typeof(bool),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: ButtonEnabledPropertyChanged
            );

        public bool ButtonEnabled
        {
            get { return (bool)GetValue(ButtonEnabledProperty); }
            set { SetValue(ButtonEnabledProperty, value); }
        }

        public static void ButtonEnabledPropertyChanged(BindableObject bindable, object value, object newValue)
        {
            // A non-bool new value is ignored, leaving the flag, the background and the text
            // colours as they were.
            if (bindable is TimeButton timeButton && newValue is bool btnEnabled)
            {
                timeButton._clickEnabled = btnEnabled;
                timeButton.BackgroundColor = btnEnabled ? BelsavoColor.Gray60 : BelsavoColor.Gray30;
                // The disabled alpha of 125 out of 255 draws the text at roughly half opacity
                // while keeping it white.
                timeButton.SetColor(btnEnabled ? Color.FromRgba(255, 255, 255, 255) : Color.FromRgba(255, 255, 255, 125));
            }
        }

        /// <summary>
        /// Colours all three labels together, and only once all of them exist, so the hour, colon
        /// and minute never end up in different colours.
        /// </summary>
        private void SetColor(Color color)
        {
            if (_lblbHour != null && _lblSeparator != null && _lblMinute != null)
            {
                _lblbHour.TextColor = color;
                _lblSeparator.TextColor = color;
                _lblMinute.TextColor = color;
            }
        }
        #endregion
    }
}
