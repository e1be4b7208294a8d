// Stand-in for the Syncfusion.Xamarin.SfPopupLayout package (not served): a popup whose view is
// built from its templates when it opens, with accept/decline buttons in its footer that run
// their commands and close it.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AppearanceMode { OneButton, TwoButton }

    public class PopupStyle
    {
        public double CornerRadius { get; set; }
        public double BorderThickness { get; set; }
        public Color BorderColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color FooterBackgroundColor { get; set; }
        public Color AcceptButtonBackgroundColor { get; set; }
        public Color DeclineButtonBackgroundColor { get; set; }
    }

    public class PopupView : ContentView
    {
        internal SfPopupLayout Layout;

        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        /// <summary>
        /// ShowCloseButton, the header and footer heights and PopupStyle are stored but never read
        /// by this stub, so no close button or styling appears, unlike the package, which draws the
        /// popup with them.
        /// </summary>
        public bool ShowCloseButton { get; set; } = true;
        public int HeaderHeight { get; set; }
        public int FooterHeight { get; set; }
        public AppearanceMode AppearanceMode { get; set; }
        public string AcceptButtonText { get; set; }
        public string DeclineButtonText { get; set; }
        public ICommand AcceptCommand { get; set; }
        public ICommand DeclineCommand { get; set; }
        public PopupStyle PopupStyle { get; set; } = new PopupStyle();

        // Lays out header, content and footer as they are when the popup opens.
        internal void Build()
        {
            var stack = new StackLayout();
            if (ShowHeader && HeaderTemplate != null)
                stack.Children.Add((View)HeaderTemplate.CreateContent());
            if (ContentTemplate != null)
                stack.Children.Add((View)ContentTemplate.CreateContent());
            if (ShowFooter)
            {
                var footer = new StackLayout { Orientation = StackOrientation.Horizontal };
                if (AppearanceMode == AppearanceMode.TwoButton)
                    footer.Children.Add(Button(DeclineButtonText, DeclineCommand));
                footer.Children.Add(Button(AcceptButtonText, AcceptCommand));
                stack.Children.Add(footer);
            }
            Content = stack;
        }

        Button Button(string text, ICommand command)
        {
            var button = new Button { Text = text };
            button.Clicked += (s, e) =>
            {
                command?.Execute(null);
                Layout.IsOpen = false;
            };
            return button;
        }
    }

    public class SfPopupLayout : ContentView
    {
        static readonly List<SfPopupLayout> open = new List<SfPopupLayout>();

        // The popups on screen, oldest first (the stand-in's overlay window).
        public static IReadOnlyList<SfPopupLayout> OpenPopups => open;

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create("IsOpen", typeof(bool), typeof(SfPopupLayout), false, propertyChanged: OnIsOpenChanged);

        public SfPopupLayout()
        {
            PopupView = new PopupView { Layout = this };
        }

        public PopupView PopupView { get; }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public event EventHandler Closed;

        /// <summary>
        /// isFullScreen is ignored here, while the package shows the popup over the whole page when
        /// it is true.
        /// </summary>
        public void Show(bool isFullScreen = false)
        {
            IsOpen = true;
        }

        static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var popup = (SfPopupLayout)bindable;
            if ((bool)newValue)
            {
                popup.PopupView.Build();
                open.Add(popup);
            }
            else
            {
                open.Remove(popup);
                popup.Closed?.Invoke(popup, EventArgs.Empty);
            }
        }
    }
}
