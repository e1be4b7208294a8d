using Autofac;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.XmlStoreData;
using Galsarel.App.LibPages.Service;

namespace Galsarel.App.LibPages.Wizard.ViewModels
{
	/// <summary>
	/// Base view model for reutilize the shared code between all view models inside the wizard
	/// </summary>
    public class WizardViewModelBase : ViewModelBase
    {
		/// <summary>
		/// The shared data is resolved from the container on every access. The wizard pages share
		/// whatever instance the container returns.
		/// </summary>
		protected WizardSharedData WizardSharedData
		{
			get
			{
				return Bootstrapper.Instance.Container.Resolve<WizardSharedData>();
			}
		}
    }
}
