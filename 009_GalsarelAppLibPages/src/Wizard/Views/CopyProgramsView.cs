/*
 * Builds a wizard page that lists thermostat programs for copying and offers a confirm button,
 * with a view model from the Autofac container. The list's items and its selected profile are
 * bound to that view model. The confirm button's command is bound to it too. A title, the list and
 * the button sit in a three-row grid, layered over a full-size background image.
 */
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.Views
{
    /// <summary>
    /// The copy programs view.
    /// </summary>
    public class CopyProgramsView : ViewBase
    {
        public CopyProgramsView() : base()
        {
            var viewModel = Bootstrapper.Instance.Container.Resolve<CopyProgramsViewModel>();
            // Controls added to this page inherit this binding context, so the property paths in
            // the bindings below resolve against the view model.
            BindingContext = viewModel;
            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            LabelLibPages lbTitleConfirm = new LabelLibPages
            {
                Text = AppResources.WIZZARD_TITLE_COPY_PROGRAM,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            CopyProgramListView listProgram = new CopyProgramListView
            {
                RowHeight = 90,
            };

            listProgram.SetBinding(CopyProgramListView.ItemsSourceProperty, new Binding(nameof(CopyProgramsViewModel.ThermostatPrograms)));
            // TwoWay writes a selection made in the list back to SelectedThermostatProfile, and a
            // change made in the view model updates the list's selection.
            listProgram.SetBinding(CopyProgramListView.SelectedProfileProgramProperty, new Binding(nameof(CopyProgramsViewModel.SelectedThermostatProfile), BindingMode.TwoWay));

            DefaultButton confirmCommand = new DefaultButton(ImageOrientation.Center)
            {
                AutomationId = "cmdConfirm",
                FullSize = true,
                Source = "img_04.png",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
            };

            // nameof(viewModel.ConfirmCommand) yields only "ConfirmCommand", so this is a plain
            // property path on the binding context.
            confirmCommand.SetBinding(DefaultButton.ClickCommandProperty, new Binding(nameof(viewModel.ConfirmCommand)));

            Image backgroundImage = new Image
            {
                Source = ImageSource.FromFile(@"background.png"),
                Aspect = Aspect.Fill
            };

            // The title sits in the star column (index 1), which takes whatever width is left. The
            // two auto columns hold nothing, so they size to zero.
            var topStack = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto},
                }
            };
            topStack.Children.Add(lbTitleConfirm, 1, 0);

            // The header row is a fixed 40 units high, the list fills the remaining height, and
            // the last row fits the button.
            var stackConfirm = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{ Height = 40 },
                    new RowDefinition{ Height = GridLength.Star },
                    new RowDefinition{ Height = GridLength.Auto},
                },
                Margin = new Thickness(15, 15, 15, 35),
            };
            stackConfirm.Children.Add(topStack, 0, 0);
            stackConfirm.Children.Add(listProgram, 0, 1);
            stackConfirm.Children.Add(confirmCommand, 0, 2);

            // Both children share the single cell. The background image is added first, so it is
            // drawn behind the content.
            var all = new Grid();
            all.Children.Add(backgroundImage);
            all.Children.Add(stackConfirm);
            Content = all;
        }
    }
}
