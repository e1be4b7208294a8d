/*
 * Wraps Xamarin.Forms INavigation so pages are pushed and popped by view-model type, with
 * IViewFactory resolving each page and its bound view model. Calls go to the navigation given to
 * SetNavigation when set, else to the lazily created default. The parameterless PopAsync and the
 * setup-based PushAsync share one isInCall flag under syncLock. While either one runs, a second
 * call to either returns null or default at once; the other methods do not check the flag.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.Common;
using Xamarin.Forms;


namespace Galsarel.App.LibPages.Navigation
{
	public class Navigator : INavigator
	{
		INavigation customNavigation;

		readonly Lazy<INavigation> navigation;
		readonly IViewFactory viewFactory;
		private bool isInCall = false;
		private object syncLock = new object();


		INavigation Navigation
		{
			// navigation.Value is first evaluated on the first call made while no custom
			// navigation is set.
			get { return customNavigation ?? navigation.Value; }
		}

		public Navigator(Lazy<INavigation> navigation, IViewFactory viewFactory)
		{
			this.navigation = navigation;
			this.viewFactory = viewFactory;

 		}

		public async Task<IViewModel> PopAsync()
		{
			// the locking mechanism is used to prevent double clicking the back button
			// we will only allow a single pop operation at a time
			lock (this.syncLock)
			{
				if (isInCall)
					return null;

				this.isInCall = true;
			}

			try
			{
				Page view = await Navigation.PopAsync();
				// Keeps the flag set for 100 ms after the pop finishes, so a quick second tap is
				// still rejected.
				await Task.Delay(100);
				// Returns the view model of the page that was removed, not of the page now
				// showing; any exception yields null.
				var viewModel = view.BindingContext as IViewModel;
				return viewModel;

			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				lock (this.syncLock)
				{
					this.isInCall = false;
				}
			}
		}

		public async Task<IViewModel> PopModalAsync()
		{
			Page view = await Navigation.PopModalAsync();
			return view.BindingContext as IViewModel;
		}

		public async Task<IViewModel> PopAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel
		{
			// Reads the page second from the top, which becomes visible after the pop, and applies
			// the state to it before popping; with fewer than two pages ElementAt throws.
			var previewViewModel = Navigation.NavigationStack.ElementAt(Navigation.NavigationStack.Count - 2).BindingContext as TViewModel;
			if (setStateAction != null)
				previewViewModel.SetState(setStateAction);
			Page page = await Navigation.PopAsync();
			var viewModel = page.BindingContext as IViewModel;

			return viewModel;
		}
		public async Task<IViewModel> PopModalAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel
		{
			// With more than one modal, the page beneath the top modal receives the state;
			// otherwise the last page of the normal stack does.
			var previousPage = Navigation.ModalStack.Count > 1 ? Navigation.ModalStack.ElementAt(Navigation.ModalStack.Count - 2) : Navigation.NavigationStack.LastOrDefault();
			var previewViewModel = previousPage?.BindingContext as TViewModel;
			if (setStateAction != null)
				previewViewModel.SetState(setStateAction);
			Page page = await Navigation.PopModalAsync();
			var viewModel = page.BindingContext as IViewModel;

			return viewModel;
		}
		public async Task PopToRootAsync()
		{
			await Navigation.PopToRootAsync();
		}


		public async Task<TViewModel> PushAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel
		{
			
			// the locking mechanism is used to prevent double clicking
			// we will only allow a single push operation at a time
			
			TViewModel viewModel = default(TViewModel);
			
			lock (this.syncLock)
			{
				if (isInCall)
				{
					return default(TViewModel);
				}
				this.isInCall = true;
			}


			try
			{
				Page page = viewFactory.Resolve<TViewModel>(out viewModel, setStateAction) as Page;

				await Navigation.PushAsync(page);

				// OnShow is raised through the main-thread queue after the push has completed.
				Device.BeginInvokeOnMainThread(() =>
												{
													viewModel.CallOnShowEvent();
					
												});

				
				// Holds the flag for 300 ms so repeated taps do not push duplicates. Exceptions
				// are swallowed, and the method returns whatever view model Resolve produced, or
				// null.
				await Task.Delay(300);
			}
			catch(Exception)
			{
				
			}
			finally
			{
				lock (this.syncLock)
				{
					this.isInCall = false;
				}

			}
			return viewModel;

		}

		public async Task<TViewModel> PushAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel
		{
			Page page = viewFactory.Resolve<TViewModel>(viewModel) as Page;
			await Navigation.PushAsync(page);
			return viewModel;
		}

		public async Task<TViewModel> PushModalAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel
		{
			TViewModel viewModel;

			Page page = viewFactory.Resolve<TViewModel>(out viewModel, setStateAction) as Page;

			await Navigation.PushModalAsync(page);
			return viewModel;

		}

		public async Task<TViewModel> PushModalAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel
		{
			Page page = viewFactory.Resolve<TViewModel>(viewModel) as Page;

			await Navigation.PushModalAsync(page);
			return viewModel;
		}

		public void SetNavigation(INavigation navigation)
		{
			customNavigation = navigation;
		}


		public cPageMasterTypeContent ViewFor<TViewModel>() where TViewModel : class, IViewModel
		{
			TViewModel viewModel;

			var view = viewFactory.Resolve<TViewModel>(out viewModel, null);

			// Resolves the view without pushing it; a view that is not a cPageMasterTypeContent
			// comes back as null.
			return view as cPageMasterTypeContent;
		}

		public cPageMasterTypeContent View<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel
		{
			var view = viewFactory.Resolve<TViewModel>(viewModel);

			return view as cPageMasterTypeContent;
		}
	}
}
