/*
 * Supplies the view model behind the notice view; it only stores the injected navigator and
 * forwards the show event to its base class.
 */
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;

namespace Galsarel.App.LibPages.Commons.Controls.PopUps
{
    public class NewVersionInfoViewModel : ViewModelBase
    {
        public NewVersionInfoViewModel(INavigator navigator)
        {
            this.Navigator = navigator;
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
        }
    }
}
