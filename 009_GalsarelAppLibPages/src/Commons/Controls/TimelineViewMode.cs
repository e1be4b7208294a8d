namespace Galsarel.App.LibPages.Commons.Controls
{
    /// <summary>
    /// Describes timeline mode
    /// </summary>
    public enum TimelineViewMode
    {
        /// <summary>
        /// View only mode
        /// </summary>
        View,
        /// <summary>
        /// Editable mode
        /// </summary>
        Edit,
        /// <summary>
        /// None
        /// </summary>
        None

    }
}
