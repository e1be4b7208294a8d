/*
 * Picker renderer that styles the native text box when a CustomPicker is attached. It takes the
 * text size from the element, or 13 sp by default, plus the element's background colour, a single
 * line, and white centred text with 20-pixel side padding.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Galsarel.App.Common;

namespace Galsarel.App.Thermostat.Droid
{
    public class CustomPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {

                var element = (CustomPicker)e.NewElement;
                if (element != null)
                {
                    if(element.TextSize.HasValue)
                        Control.SetTextSize(Android.Util.ComplexUnitType.Sp, element.TextSize.Value);
                    else
                        Control.SetTextSize(Android.Util.ComplexUnitType.Sp, 13f);

                        // Colour components are converted to the Android colour scale.
                        Control.SetBackgroundColor(element.BackgroundColor.ToAndroid());
                    Control.SetSingleLine();
                }

                // Errors while applying the fixed styling are swallowed. A failure leaves the
                // remaining settings unapplied but does not stop rendering.
                try
                {                    
                    Control.SetTextColor(Android.Graphics.Color.White);
                    Control.TextLocale = new Java.Util.Locale("no_nb");
                    Control.Gravity = Android.Views.GravityFlags.Center;
                    Control.TextAlignment = Android.Views.TextAlignment.Center;    
                    Control.SetPadding(20,0,20,0 );               
                }
                catch (Exception) { } //Added to avoid exceptions

            }
        }


        /// <summary>
        /// Long-press is turned off when the native control is created, so it applies before any
        /// element is attached.
        /// </summary>
        protected override Android.Widget.EditText CreateNativeControl()
        {
            var ctrl = base.CreateNativeControl();
            ctrl.LongClickable = false;
            return ctrl;
        }

    }
}
