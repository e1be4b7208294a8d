/*
 * Defines three reusable Xamarin.Forms controls with fixed styling: a filled action button, a
 * transparent text-style link button, and a horizontal navigation row made of a label, a hidden
 * red dot and a trailing arrow image. The two Button subclasses only set appearance in their
 * constructors. The navigation row is a StackLayout, so it has no native click. It attaches a
 * TapGestureRecognizer that first raises its own Click event and then runs the bindable
 * ClickCommand. It also exposes IsRedDotVisible as a bindable property whose change callback shows
 * or hides the dot.
 */
using Xamarin.Forms;
using static Galsarel.App.Common.Thermostat.Constants;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// Primary action button: a full-width, square-cornered bar using the shared Colors.GreenButton
    /// hex value with white text.
    /// </summary>
    public class ButtonLibPages : Button
    {
        public ButtonLibPages()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            HeightRequest = 54;
            BorderRadius = 0;
            MinimumWidthRequest = 136;
            BackgroundColor = Color.FromHex(Colors.GreenButton);
            Font = Font.SystemFontOfSize(NamedSize.Medium);
            TextColor = Color.White;
        }
    }

    /// <summary>
    /// Link-style button: same width behaviour as ButtonLibPages but with no background fill and
    /// black text.
    /// </summary>
    public class ButtonLinkLibPages : Button
    {
        public ButtonLinkLibPages()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            HeightRequest = 50;            
            BackgroundColor = Color.Transparent;
            Font = Font.SystemFontOfSize(NamedSize.Medium);
            TextColor = Color.Black;
           
        }
    }

    public class ButtonNavigateLibPages : Xamarin.Forms.StackLayout
    {
        /// <summary>
        /// Holds a tag supplied by the caller; this control stores and returns it but never reads
        /// it itself.
        /// </summary>
        private string _CommandType = "";
        private Label lblText;
        private Image _imgRedDot;
        private Image ImgNav;

        public string CommandType
        {
            get { return _CommandType; }
            set { _CommandType = value; }
        }

        /// <summary>
        /// Text goes to the label; ImageButton, when not empty, replaces the default arrow image
        /// file "img_07.png".
        /// </summary>
        public ButtonNavigateLibPages(string Text, string CommandType,string ImageButton = "")            
        {
            #region content            
         

            lblText = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "",
                TextColor = Color.White,
                VerticalTextAlignment =Xamarin.Forms.TextAlignment.Center
            };

          


            ImgNav = new Image()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("img_07.png")
            };

            _CommandType = CommandType;

            // Starts hidden to match the false default of IsRedDotVisible, because the change
            // callback only runs when that property's value actually changes.
            _imgRedDot = new Image
            {
                Source = new FileImageSource { File = "red_circle.png" },
                WidthRequest = 12,
                HeightRequest = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 4, 0),
                IsVisible = false
            };
        #endregion

            Spacing = 0;
            Orientation = StackOrientation.Horizontal;
            Padding = new Thickness(10, 0, 5, 5);
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = BelsavoColor.White20;
            HeightRequest = 40;

            if (ImageButton != "")
            {
                ImgNav.Source = Xamarin.Forms.ImageSource.FromFile(ImageButton);
            }

            // Child order sets the left-to-right layout: the label takes the free width, then the
            // dot, then the arrow at the end.
            this.Children.Add(lblText);
            this.Children.Add(_imgRedDot);
            this.Children.Add(ImgNav);            

            lblText.Text = Text;

         

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Raises Click before ClickCommand so event subscribers run first; CanExecute is asked
            // with null while Execute receives this control as its parameter.
            tapGestureRecognizer.Tapped += (sender, e) => {
                OnClick(this, e);
                if (ClickCommand != null && ClickCommand.CanExecute(null))
                {
                    ClickCommand.Execute(this);
                }
            };

            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public void SetText(string NewText)
        {
            lblText.Text = NewText;
        }

        /// <summary>
        /// One-way by default, so a view-model command bound here flows into the control but is
        /// never written back.
        /// </summary>
        public static readonly BindableProperty ClickCommandProperty =
           BindableProperty.Create("ClickCommand", typeof(System.Windows.Input.ICommand), typeof(ButtonNavigateLibPages), null, BindingMode.OneWay, null, null, null, null, null);

        public System.Windows.Input.ICommand ClickCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public delegate void OnClickEventHandler(object sender, System.EventArgs e);
        public event OnClickEventHandler Click;
        public void OnClick(object sender, System.EventArgs e)
        {
            OnClickEventHandler handler = Click;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public static readonly BindableProperty IsRedDotVisibleProperty =
        BindableProperty.Create(
            propertyName: "IsRedDotVisible",
            returnType: typeof(bool),
            declaringType: typeof(ButtonNavigateLibPages),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnIsRedDotVisibleChange);

        public bool IsRedDotVisible
        {
            set { SetValue(IsRedDotVisibleProperty, value); }
            get { return (bool)GetValue(IsRedDotVisibleProperty); }
        }

        /// <summary>
        /// Mirrors the bindable value onto the dot image; values that are not bool, or owners that
        /// are not this control type, are ignored.
        /// </summary>
        private static void OnIsRedDotVisibleChange(BindableObject bindable, object oldvalue, object newvalue)
        {
            var page = bindable as ButtonNavigateLibPages;
            if (page != null && newvalue is bool)
            {
                var value = (bool)newvalue;
                page._imgRedDot.IsVisible = value;
            }
        }
    }

}
