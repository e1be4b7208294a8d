/*
 * Holds small Forms control subclasses and a device record. CustomViewCell adds a selected
 * background colour, and CustomPicker adds a nullable text size. cUPNPDevice counts as equal by
 * MAC alone.
 */
using Xamarin.Forms;

namespace Galsarel.App.Common
{
    public class CustomViewCell: ViewCell
    {
        /// <summary>
        /// A cell uses this colour until one is set.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create("SelectedBackgroundColor", typeof (Color), typeof (CustomViewCell), Color.FromHex("#e9e9e9"), BindingMode.OneWay);

        public Color SelectedBackgroundColor
        {
            get { return (Color) GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }

    public class LabelTemp : Label
    {
        public LabelTemp()
        {

        }
    }



    public class CustomPicker : Picker
    {
        /// <summary>
        /// This is a plain property, not a BindableProperty, so a binding can't target it.
        /// </summary>
        public float? TextSize { set; get; }
    }

    public class CustomEntry : Entry
    {
        public CustomEntry()
        {

        }
    }

    public class LinkButtonLibPages : Button
    {
    }

    public class ExtendedLabel : Label
    {

    }

    public class cUPNPDevice
    {
        private string _MAC = "";
        public string MAC
        {
            get { return _MAC; }
            set {   _MAC = value;  }
        }

        public string IP { get; set; }

        /// <summary>
        /// Any other type makes the cast throw. A null obj casts fine but then throws on _MAC. Both
        /// are caught and return false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                cUPNPDevice nObj = (cUPNPDevice)obj;
                if (nObj._MAC == this._MAC) return true;
                else return false;
            }
            catch { return false;  }
        }

        public override int GetHashCode()
        {
            // Only MAC is hashed, which matches Equals, so two devices with one MAC but different
            // IPs are treated as duplicates.
            return _MAC == null ? 0 : _MAC.GetHashCode();
        }
    }
}
