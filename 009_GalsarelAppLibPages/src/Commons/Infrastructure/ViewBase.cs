namespace Galsarel.App.LibPages.Commons.Infrastructure
{
    using Galsarel.App.Common;
    using Galsarel.App.LibPages.ViewModel;

    /// <summary>
    /// The application base view notifies its
    /// view model of events inside the app: OnDisappearing, OnAppearing, ...
    /// </summary>
    public class ViewBase : cPageMasterTypeContent
    {
        /// <summary>
        /// if ViewModel is of Type IViewModel call CallOnShowEvent().
        /// </summary>
        protected override void OnAppearing()
        {
            // The view model is told before the base page runs its own appearing logic. A binding
            // context that is null or not an IViewModel is skipped.
            if (this.BindingContext is IViewModel)
            {
                (this.BindingContext as IViewModel).CallOnShowEvent();
            }

            base.OnAppearing();
        }

        /// <summary>
        /// if ViewModel is of Type IViewModel call CallOnDissapearing().
        /// </summary>
        protected override void OnDisappearing()
        {
            // The view model is notified first, then the base page's disappearing logic runs.
            if (this.BindingContext is IViewModel)
            {
                (this.BindingContext as IViewModel).CallOnDissapearing();
            }

            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is IViewModel)
            {
                // The view model's result replaces the base handling completely, so the base
                // back-button behaviour never runs for an IViewModel context.
                return (this.BindingContext as IViewModel).CallOnBackButtonPressed();
            }
            return base.OnBackButtonPressed();
        }
    }
}
