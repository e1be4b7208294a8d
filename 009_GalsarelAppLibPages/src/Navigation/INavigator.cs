using System;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Navigation
{
    public interface INavigator
    {
        /// <summary>
        /// Must be set before any push or pop can work.
        /// </summary>
        void SetNavigation(INavigation navigation);

        #region navigation
        /// <summary>
        /// Pops the current Page and navigates to the previous Page on the navigation stack. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return a result of false.
        /// </summary>
        /// <returns>Returns true if the Pop request was fulfilled.</returns>
        Task<IViewModel> PopAsync();

        /// <summary>
        /// Pops a modal Page from the navigation stack. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return a result of false.
        /// </summary>
        /// <returns>Returns true if the Pop operation was successful otherwise returns false.</returns>
        Task<IViewModel> PopModalAsync();

        /// <summary>
        /// Pops the current Page and navigates to the previous Page on the navigation stack. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return a result of false. 
        /// Provides the state action for the ViewModel
        /// </summary>
        /// <param name="setStateAction">Action for setting state in previous view model.</param>
        /// <returns>Returns true if the Pop request was fulfilled.</returns>
        Task<IViewModel> PopAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel;

        /// <summary>
        /// Pops a modal Page from the navigation stack. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return a result of false.
        /// Provides the state action for the ViewModel
        /// </summary>
        /// <param name="setStateAction">Action for setting state in previous view model.</param>
        /// <returns>Returns true if the Pop operation was successful otherwise returns false.</returns>
        Task<IViewModel> PopModalAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel;

        /// <summary>
        /// Pops all Pages on the navigation stack except the root Page. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return a result of false.
        /// </summary>
        /// <returns>Returns true if the Pop request was fulfilled.</returns>
        Task PopToRootAsync();

        /// <summary>
        /// Pushes the Page page onto the navigation stack. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return null.
        /// </summary>
        /// <returns>Returns a reference to the new ViewModel, or null if no ViewModel was found for the given page.</returns>
        Task<TViewModel> PushAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel;

        /// <summary>
        /// Pushes the Page page onto the navigation stack. This method operates on a provided ViewModel instance. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return the viewModel.
        /// </summary>
        /// <param name="viewModel">The ViewModel instance that will be bound to the INavigation that has been pushed.</param>
        /// <returns>Returns the same ViewModel instance provided by the viewModel argument.</returns>
        Task<TViewModel> PushAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel;

        /// <summary>
        /// Pushes a Page instance modally to the top of the stack. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return null.
        /// </summary>
        /// <returns>Returns a reference of the viewmodel instance.</returns>
        Task<TViewModel> PushModalAsync<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel;

        /// <summary>
        /// Pushes a Page instance modally to the top of the stack. This method operates on a provided ViewModel instance. 
        /// Navigation should be performed on mobile platforms using Model Bindings or a ViewModel locator. 
        /// This is because of Xamarin abstraction from Page. Otherwise the call will return the viewModel.
        /// </summary>
        /// <param name="viewModel">The ViewModel instance that will be bound to the page that has been pushed.</param>
        /// <returns>Returns the same ViewModel instance provided by the viewModel argument.</returns>
        Task<TViewModel> PushModalAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel;
        #endregion navigation

        #region view factory
        /// <summary>
        /// Resolves the view for a specified viewModel.
        /// </summary>
        /// <typeparam name="TViewModel">The view model type.</typeparam>
        cPageMasterTypeContent ViewFor<TViewModel>() where TViewModel : class, IViewModel;
        
        /// <summary>
        /// Resolves the view for a specified viewModel.
        /// </summary>
        /// <typeparam name="TViewModel">The view model type.</typeparam>
        cPageMasterTypeContent View<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel;
        #endregion view factory
    }
}
