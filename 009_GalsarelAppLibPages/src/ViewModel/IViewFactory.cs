using System;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.ViewModel
{
    /// <summary>
    /// This interface for creating a view.
    /// </summary>
    public interface IViewFactory
    {
        /// <summary>
        /// Register both view model and relevant view
        /// </summary>
        /// <typeparam name="TViewModel">View model</typeparam>
        /// <typeparam name="TView">VIew</typeparam>
        void Register<TViewModel, TView>()
            where TViewModel : class, IViewModel
            where TView : VisualElement;

        /// <summary>
        /// Resolve view from view model
        /// </summary>
        VisualElement Resolve<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel;

        /// <summary>
        /// Resolve view from view model
        /// </summary>
        VisualElement Resolve<TViewModel>(out TViewModel viewModel, Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel;

        /// <summary>
        /// Resolve the view with a provided ViewModel instance.
        /// </summary>
        /// <typeparam name="TViewModel">The ViewModel type.</typeparam>
        /// <param name="viewModel">The ViewModel instance to bind the view.</param>
        /// <returns>Returns the resolved view.</returns>
        VisualElement Resolve<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel;
    }
}
