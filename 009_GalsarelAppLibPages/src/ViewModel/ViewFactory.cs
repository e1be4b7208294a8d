/*
 * Maps view model types to view types and builds a page by resolving both from the Autofac context
 * and setting the view's BindingContext to the view model. Register fills the map, and the Resolve
 * overloads read it.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.ViewModel
{
    public class ViewFactory : IViewFactory
    {
        private readonly IComponentContext ComponentContext;
        /// <summary>
        /// Keyed by view model type; Register overwrites an existing key, so the last registration
        /// wins.
        /// </summary>
        private readonly IDictionary<Type, Type> Map = new Dictionary<Type, Type>();

        public ViewFactory(IComponentContext componentContext)
        {
            ComponentContext = componentContext;
        }

        public void Register<TViewModel, TView>()
            where TViewModel : class, IViewModel
            where TView : VisualElement
        {
            Map[typeof(TViewModel)] = typeof(TView);
        }

        public VisualElement Resolve<TViewModel>(Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel
        {
            TViewModel viewModel;
            return Resolve(out viewModel, setStateAction);
        }

        /// <summary>
        /// A single-instance view model yields the same object on each call. A type never
        /// registered throws KeyNotFoundException at the map lookup. The state action runs through
        /// SetState before binding, so the view binds to the updated view model.
        /// </summary>
        public VisualElement Resolve<TViewModel>(out TViewModel viewModel, Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel
        {
            viewModel = ComponentContext.Resolve<TViewModel>();
            var viewType = Map[typeof(TViewModel)];

            // Any VisualElement is accepted here.
            VisualElement view = ComponentContext.Resolve(viewType) as VisualElement;

            if (setStateAction != null)
            {
                viewModel.SetState(setStateAction);
            }

            view.BindingContext = viewModel;

            return view;
        }

        /// <summary>
        /// Binds the caller's view model as is, with no container lookup for it and no SetState
        /// call.
        /// </summary>
        public VisualElement Resolve<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel
        {
            var viewType = Map[typeof(TViewModel)];

            VisualElement view = ComponentContext.Resolve(viewType) as VisualElement;

            view.BindingContext = viewModel;

            return view;
        }

    }
}
