/*
 * Three display modes, Color, Transparency and Image, for a toggle control.
 */
namespace Galsarel.App.LibPages.Commons.Controls
{
    public enum ColorToggleMode
    {
        Color,
        Transparency,
        Image
    }
}
