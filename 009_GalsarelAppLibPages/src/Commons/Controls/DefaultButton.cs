/*
 * Builds a tappable button from a Grid holding an image, two text lines and a thin bar on top. The
 * child views are made once and never replaced; Arrange only clears them and places them again in
 * rows and columns whenever Orientation or FullSize changes. All children are input-transparent,
 * so a tap anywhere reaches the Grid's single gesture recognizer, which calls SendClicked. The
 * enabled state drives both behaviour and look: SendClicked ignores presses while disabled, and
 * Fade dims the button unless NoFade is set.
 */
using System;
using System.Windows.Input;
using Galsarel.App.Common;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
    /// <summary>
    /// The app's button: an image and one or two lines of text laid out by the orientation given,
    /// an optional bar on top, pressed by a tap, which raises Clicked and runs ClickCommand (with
    /// the button itself as parameter when SendContext is set).
    /// </summary>
    public class DefaultButton : Grid
    {
        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(nameof(ClickCommand), typeof(ICommand), typeof(DefaultButton));
        /// <summary>
        /// Each property's change callback copies the new value straight into the matching child
        /// view, so setting Text from code or a binding updates the label at once.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(DefaultButton), null, propertyChanged: (b, o, n) => ((DefaultButton)b)._text.Text = (string)n);
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(DefaultButton), null, propertyChanged: (b, o, n) => ((DefaultButton)b).SetImage((string)n));
        public static readonly BindableProperty TextVisibleProperty = BindableProperty.Create("TextVisible", typeof(bool), typeof(DefaultButton), true, propertyChanged: (b, o, n) => ((DefaultButton)b)._texts.IsVisible = (bool)n);
        public static readonly BindableProperty FirstTextAlignmentProperty = BindableProperty.Create("FirstTextAlignment", typeof(LayoutOptions), typeof(DefaultButton), LayoutOptions.Center, propertyChanged: (b, o, n) => ((DefaultButton)b)._text.HorizontalOptions = (LayoutOptions)n);
        /// <summary>
        /// Edit shows the top bar and any other mode hides it, through OnItemViewModeChanged.
        /// </summary>
        public static readonly BindableProperty ItemViewModeProperty = BindableProperty.Create("ItemViewMode", typeof(TimelineViewMode), typeof(DefaultButton), TimelineViewMode.None, propertyChanged: OnItemViewModeChanged);

        /// <summary>
        /// Stays hidden until SetImage receives a non-empty source, so a text-only button leaves
        /// its image cell empty.
        /// </summary>
        private readonly Image _image = new Image { Aspect = Aspect.AspectFit, IsVisible = false, InputTransparent = true };
        private readonly Label _text = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, InputTransparent = true };
        /// <summary>
        /// The second line stays hidden until TextSecondLine is given a non-empty string.
        /// </summary>
        private readonly Label _secondText = new Label { HorizontalOptions = LayoutOptions.Center, IsVisible = false, InputTransparent = true };
        private readonly StackLayout _texts = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, InputTransparent = true };
        /// <summary>
        /// Four units high, in row 0 of every layout Arrange builds; it shows only through
        /// IsTopBarVisible, SetEditMode or ItemViewMode.
        /// </summary>
        private readonly BoxView _topBar = new BoxView { HeightRequest = 4, Color = Color.White, VerticalOptions = LayoutOptions.Start, IsVisible = false, InputTransparent = true };
        private ImageOrientation _orientation;
        private bool _fullSize;
        private bool _noFade;

        public event EventHandler Clicked;

        public DefaultButton(ImageOrientation orientation = ImageOrientation.Left)
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            // The labels go into the stack before Orientation is set, because the Orientation
            // setter runs Arrange, which places the stack as one unit.
            _texts.Children.Add(_text);
            _texts.Children.Add(_secondText);
            Orientation = orientation;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => SendClicked();
            GestureRecognizers.Add(tap);
        }

        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public string TextSecondLine
        {
            get { return _secondText.Text; }
            set { _secondText.Text = value; _secondText.IsVisible = !string.IsNullOrEmpty(value); }
        }

        public Color TextColor
        {
            get { return _text.TextColor; }
            set { _text.TextColor = value; _secondText.TextColor = value; }
        }

        public double FontSize
        {
            get { return _text.FontSize; }
            // The second line is always 70% of the first; e.g. 20 gives 14.
            set { _text.FontSize = value; _secondText.FontSize = value * 0.7; }
        }

        public int ImageHeightRequest { set { _image.HeightRequest = value; } }
        public int ImageWidthRequest { set { _image.WidthRequest = value; } }
        public LayoutOptions ImageHorizontalOptions { set { _image.HorizontalOptions = value; } }
        public LayoutOptions ImageVerticalOptions { set { _image.VerticalOptions = value; } }

        /// <summary>
        /// The image fills the whole button instead of keeping its own size beside the text.
        /// </summary>
        public bool FullSize
        {
            get { return _fullSize; }
            // Rearranges at once, so the image cell switches between Star and Auto.
            set { _fullSize = value; Arrange(); }
        }

        /// <summary>
        /// A disabled button keeps its full opacity instead of fading.
        /// </summary>
        public bool NoFade
        {
            get { return _noFade; }
            // Reapplies the opacity right away instead of waiting for the next IsEnabled change.
            set { _noFade = value; Fade(); }
        }

        public bool SendContext { get; set; }
        public bool HasTopBar { get; set; }

        public bool IsTopBarVisible
        {
            get { return _topBar.IsVisible; }
            set { _topBar.IsVisible = value; }
        }

        public ImageOrientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; Arrange(); }
        }

        /// <summary>
        /// Presses the button as a tap does: nothing while disabled, else Clicked, then ClickCommand.
        /// </summary>
        public void SendClicked()
        {
            // A disabled button raises nothing, whether pressed by a tap or called from code.
            if (!IsEnabled)
            {
                return;
            }
            Clicked?.Invoke(this, EventArgs.Empty);
            // Clicked always runs first; ClickCommand then runs only if it is set and CanExecute,
            // called with the same parameter, returns true.
            object parameter = SendContext ? this : null;
            if (ClickCommand != null && ClickCommand.CanExecute(parameter))
            {
                ClickCommand.Execute(parameter);
            }
        }

        /// <summary>
        /// Marks the button as the one being edited (the bar on top shows).
        /// </summary>
        public void SetEditMode()
        {
            IsTopBarVisible = true;
        }

        public void SetViewMode()
        {
            IsTopBarVisible = false;
        }

        public DefaultButton SetBindingEx(BindableProperty property, string path, IValueConverter converter = null)
        {
            // Returns the button, so several bindings can be chained in one expression.
            SetBinding(property, new Binding(path, converter: converter));
            return this;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // IsEnabled has no change callback of its own here, so this override is where a
            // disabled button gets dimmed.
            if (propertyName == IsEnabledProperty.PropertyName)
            {
                Fade();
            }
        }

        private static void OnItemViewModeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((TimelineViewMode)newValue == TimelineViewMode.Edit)
            {
                ((DefaultButton)bindable).SetEditMode();
            }
            else
            {
                ((DefaultButton)bindable).SetViewMode();
            }
        }

        private void Fade()
        {
            // E.g. disabled with NoFade off gives 0.5; enabled, or NoFade on, gives 1.
            Opacity = IsEnabled || NoFade ? 1 : 0.5;
        }

        private void SetImage(string source)
        {
            // Null and empty both clear the image and hide it; any other string is loaded as a
            // file by name.
            _image.Source = string.IsNullOrEmpty(source) ? null : ImageSource.FromFile(source);
            _image.IsVisible = !string.IsNullOrEmpty(source);
        }

        /// <summary>
        /// Puts the image and the text in their cells: beside each other (image left or right),
        /// above each other (image on top or bottom) or in one cell (image centred under the text).
        /// Row 0 holds the bar on top.
        /// </summary>
        private void Arrange()
        {
            // Starts from an empty grid each time, so earlier rows, columns and spans never pile
            // up.
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            // Row 0 is sized to its content, the bar, so it takes no room while the bar is hidden.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Children.Add(_topBar, 0, 0);
            // FullSize lets the image's cell take all spare space; otherwise the cell is only as
            // big as the image.
            GridLength imageSize = _fullSize ? GridLength.Star : GridLength.Auto;
            switch (_orientation)
            {
                case ImageOrientation.ImageToLeft:
                case ImageOrientation.ImageToRight:
                    bool left = _orientation == ImageOrientation.ImageToLeft;
                    RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                    ColumnDefinitions.Add(new ColumnDefinition { Width = left ? imageSize : GridLength.Star });
                    ColumnDefinitions.Add(new ColumnDefinition { Width = left ? GridLength.Star : imageSize });
                    Children.Add(_image, left ? 0 : 1, 1);
                    Children.Add(_texts, left ? 1 : 0, 1);
                    // Two columns exist here, so the bar is stretched across both.
                    SetColumnSpan(_topBar, 2);
                    break;
                case ImageOrientation.ImageOnTop:
                case ImageOrientation.ImageOnBottom:
                    bool top = _orientation == ImageOrientation.ImageOnTop;
                    // With the image on top it sits in row 1 and the text in row 2; the bottom
                    // order swaps them, and in both cases the image's row is the one sized by
                    // FullSize.
                    RowDefinitions.Add(new RowDefinition { Height = top ? imageSize : GridLength.Auto });
                    RowDefinitions.Add(new RowDefinition { Height = top ? GridLength.Auto : imageSize });
                    Children.Add(_image, 0, top ? 1 : 2);
                    Children.Add(_texts, 0, top ? 2 : 1);
                    break;
                default:
                    // Any other orientation stacks the image and the text in the same cell, with
                    // the text drawn over the image because it is added later.
                    RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                    Children.Add(_image, 0, 1);
                    Children.Add(_texts, 0, 1);
                    break;
            }
            // With FullSize the image is stretched over its cell; without it, the options set
            // through ImageHorizontalOptions and ImageVerticalOptions are kept as they are.
            _image.HorizontalOptions = _fullSize ? LayoutOptions.Fill : _image.HorizontalOptions;
            _image.VerticalOptions = _fullSize ? LayoutOptions.Fill : _image.VerticalOptions;
        }
    }
}
