/*
 * Builds the problem-report page in code. It shows a prompt, a multi-line editor bound two-way to
 * Issue, an explanation, a support link and a send button bound to SendCommand, all in one column.
 * The column sits inside a scroll view over a background image. The binding context is a
 * ReportProblemViewModel from the bootstrapper. The link reaches that view model's
 * CustomerServiceCommand through an event handler rather than a binding.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Help.ViewModels;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Help.Views
{
    public class ReportProblemView : ViewBase
    {
        private readonly ScrollView _scrollView;

        public ReportProblemView() : base()
        {
            // Set before the bindings below so that "Issue" and "SendCommand" resolve on this view
            // model.
            BindingContext = Bootstrapper.InstanceOf<ReportProblemViewModel>();

            Title = AppResources.HelpReportProblem;

            // The top margin is 35 on iOS and 15 elsewhere, following OnPlatform's iOS, Android,
            // Windows Phone argument order.
            var placeholderLabel = new LabelActionResultLibPages
            {
                TextColor = Color.White,
                Text = AppResources.ReportProblemPlaceholder,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(15, Device.OnPlatform<int>(35, 15, 15), 15, 0)
            };
            var editor = new Editor
            {
                BackgroundColor = BelsavoColor.White20,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Editor)),
                Margin = new Thickness(15, 0, 15, 0)
            };
            // TwoWay pushes what the user types back into the view model's Issue property.
            editor.SetBinding(Editor.TextProperty, new Binding("Issue", BindingMode.TwoWay));
            // These handlers reference _scrollView, which is only assigned further down. They run
            // on focus changes after the constructor has finished, so the field is set by then.
            // Scrolling to (0,0) without animation on both focus and unfocus returns the page to
            // its top.
            editor.Focused += (sender, args) => { _scrollView.ScrollToAsync(0, 0, false); };
            editor.Unfocused += (sender, args) => { _scrollView.ScrollToAsync(0, 0, false); };
            var explainLabel = new LabelActionResultLibPages
            {
                TextColor = Color.White,
                Text = AppResources.ReportProblemInfo,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(15, 15, 15, 15)
            };
            var customerServiceLink = new LabelLinkLibPages
            {
                Text = AppResources.ReportProblemSupport,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(15, 15, 15, 0)
            };
            // The null-conditional cast means nothing happens if the binding context is not a
            // ReportProblemViewModel. The view itself is passed as the command parameter.
            customerServiceLink.LinkClicked += (sender, args) =>
            {
                (BindingContext as ReportProblemViewModel)?.CustomerServiceCommand.Execute(this);
            };
            var sendButton = new DefaultButton(ImageOrientation.AfterText)
            {
                Text = AppResources.SEND.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 15, 15, 35)
            };
            sendButton.SetBinding(DefaultButton.ClickCommandProperty, new Binding("SendCommand"));

            /* Background */
            var imgBackground = new Image
            {
                Source = ImageSource.FromFile(@"background.png"),
                Aspect = Aspect.Fill
            };

            /* Grid */
            var grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            // Row 1 is the only Star row, so the editor takes whatever height the four Auto rows
            // leave; the send button sits last, with a bottom margin of 35.
            grid.Children.Add(placeholderLabel, 0, 0);
            grid.Children.Add(editor, 0, 1);
            grid.Children.Add(explainLabel, 0, 2);
            grid.Children.Add(customerServiceLink, 0, 3);
            grid.Children.Add(sendButton, 0, 4);

            // Wrapping the grid in a scroll view keeps every field reachable when the content is
            // taller than the screen. The scroll view is kept in a field so the editor's focus
            // handlers can scroll it.
            _scrollView = new ScrollView
            {
                Content = grid
            };

            /* Page */
            Content = new Grid
            {
                Children =
                {
                    imgBackground,
                    _scrollView
                }
            };
        }
    }
}
