/*
 * A label that acts as a link: each tap dims it to half opacity for 100 ms, restores it, and only
 * then raises LinkClicked.
 */
using System;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class LabelLinkLibPages : ExtendedLabel
    {
        public event EventHandler LinkClicked;

        TapGestureRecognizer _tapGestureRecognizer;

        public LabelLinkLibPages()
        {
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            _tapGestureRecognizer = new TapGestureRecognizer();
            _tapGestureRecognizer.Tapped += tapGestureRecognizer_Tapped;
            GestureRecognizers.Add(_tapGestureRecognizer);
        }

        void tapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            OnLinkClicked(e);
        }

        /// <summary>
        /// This is async void, so the tap handler returns at once and the event fires on the
        /// continuation after the delay. Rapid taps each run their own fade and each raise
        /// LinkClicked.
        /// </summary>
        async void OnLinkClicked(EventArgs e)
        {
            Opacity = 0.5;
            await Task.Delay(100);
            Opacity = 1;

            if (LinkClicked != null)
                LinkClicked(this, e);
        }
    }
}
