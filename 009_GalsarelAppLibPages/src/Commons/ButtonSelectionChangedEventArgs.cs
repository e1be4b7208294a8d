namespace Galsarel.App.LibPages.Commons
{
    using System.Collections.ObjectModel;
    using Syncfusion.SfPicker.XForms;

    /// <summary>
    /// Eent args used when the button picers valeu is changed
    /// </summary>
    public class ButtonSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        /// <summary>
        /// Holds both selections itself, so handlers read OldValue and NewValue from here and not
        /// from the base picker arguments.
        /// </summary>
        public ButtonSelectionChangedEventArgs(Collection<object> oldValue, Collection<object> newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public Collection<object> OldValue { get; }

        public Collection<object> NewValue { get; }
    }
}
