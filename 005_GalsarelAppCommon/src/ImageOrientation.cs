namespace Galsarel.App.Common
{
    /// <summary>
    /// To set the image position with respect to text
    /// </summary>
    public enum ImageOrientation
    {
        /// <summary>
        /// Each value places the image on one side of the text, or centres it.
        /// </summary>
        ImageToLeft,
        ImageOnTop,
        ImageToRight,
        ImageOnBottom,
        ImageCentered
    }
}
