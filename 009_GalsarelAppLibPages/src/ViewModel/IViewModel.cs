using System.ComponentModel;

namespace Galsarel.App.LibPages.ViewModel
{
    /// <summary>
    /// Abstraction of view model.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {

        #region call events

        /// <summary>
        /// Title of view associated with this view model.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Flag indicating that view model is busy with some long going operation
        /// </summary>
        bool IsBusy { get; set; }
        /// <summary>
        /// Sets the view model state.
        /// </summary>
        void SetState<T>(System.Action<T> action) where T : class, IViewModel;

        /// <summary>
        /// Call when the view model view disappears from the screen.
        /// </summary>
        void CallOnDissapearing();

        /// <summary>
        /// Call when the view model view shows from on the screen.
        /// </summary>
        void CallOnShowEvent();

        /// <summary>
        /// Return true if the back button press is overriden and handled by a user.
        /// </summary>
        /// <returns>True if the back button press is handled by a user, otherwise false.</returns>
        bool CallOnBackButtonPressed();
        #endregion call events
    }
}
