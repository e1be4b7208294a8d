/*
 * Defines five image positions relative to text, plus many alias names that resolve to those five
 * values.
 */
namespace Galsarel.App.Common
{
    /// <summary>
    /// To set the image position with respect to text
    /// </summary>
    public enum ImageOrientation
    {
        ImageToLeft,
        ImageOnTop,
        ImageToRight,
        ImageOnBottom,
        ImageCentered,
        /// <summary>
        /// Each alias carries its target's value, so ImageLeftTextRight equals ImageToLeft (0) and
        /// Vertical equals ImageOnTop (1). ImageOnBottom (3) is reachable only by its own name.
        /// </summary>
        Left = ImageToLeft, Horizontal = ImageToLeft, IconInLeftSide = ImageToLeft, IconOnLeft = ImageToLeft, ImageOnLeft = ImageToLeft,
        ImageLeftTextRight = ImageToLeft, ImageLeft_textRight = ImageToLeft, LeftImageRightText = ImageToLeft, LeftWithText = ImageToLeft, LeftFixedYCentered = ImageToLeft,
        Right = ImageToRight, ImageRight = ImageToRight, AfterText = ImageToRight, RightAlignedText = ImageToRight, RightTop = ImageToRight, RightToLeft = ImageToRight,
        Top = ImageOnTop, Vertical = ImageOnTop, IconOnTop = ImageOnTop, TopCenter = ImageOnTop, TopLeft = ImageOnTop, TopToBottom = ImageOnTop,
        Center = ImageCentered, CenterHorizontal = ImageCentered, TextOverImage = ImageCentered, Vector = ImageCentered
    }
}
