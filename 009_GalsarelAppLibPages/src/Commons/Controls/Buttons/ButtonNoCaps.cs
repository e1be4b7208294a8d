/*
 * A Xamarin.Forms Button subclass adding no members or behaviour.
 */
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.Buttons
{
    public class ButtonNoCaps : Button
    {
        public ButtonNoCaps() { }
    }
}
