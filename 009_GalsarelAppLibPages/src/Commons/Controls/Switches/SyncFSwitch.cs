/*
 * Two-segment Syncfusion segmented control styled as a compact on/off switch with empty labels.
 * Its selection handler recolors the control: segment 0 gets a transparent fill and light gray
 * border, and any other index gets a green fill and border. The selector color is the same in both
 * states.
 */
using Syncfusion.XForms.Buttons;
using SelectionChangedEventArgs = Syncfusion.XForms.Buttons.SelectionChangedEventArgs;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.Switches
{
    public class SyncFSwitch:SfSegmentedControl
    {
        public SyncFSwitch() {

            CornerRadius = 13;
            SegmentHeight = 25;
            BorderThickness = 1;
            WidthRequest = 50;
            VisibleSegmentsCount = 2;
            // Two empty strings create two text-free segments. The selected index is the switch
            // state.
            ItemsSource = new List<string> { string.Empty, string.Empty };
            SegmentPadding = 0;
            SegmentCornerRadius = 13;
            DisplayMode = SegmentDisplayMode.Text;
            SelectionIndicatorSettings = new SelectionIndicatorSettings()
            {
                StrokeThickness = 3,
                CornerRadius = 13,
                Position = SelectionIndicatorPosition.Fill
            };

            SelectionChanged += OnSelectionChanged;

        }

        /// <summary>
        /// Static, so it reads the control from the sender rather than from an instance. Only index
        /// 0 counts as off.
        /// </summary>
        static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var control = sender as SfSegmentedControl;

            if (control != null)
            {
                if (e.Index.Equals(0))
                {
                    control.Color = Color.Transparent;
                    control.SelectionIndicatorSettings.Color = BelsavoColor.WhiteSelector;
                    control.BorderColor = Color.LightGray;
                }
                else
                {
                    control.Color = BelsavoColor.GreenSwitch;
                    control.SelectionIndicatorSettings.Color = BelsavoColor.WhiteSelector;
                    control.BorderColor = BelsavoColor.GreenSwitch;
                }
            }
        }
    }
}
