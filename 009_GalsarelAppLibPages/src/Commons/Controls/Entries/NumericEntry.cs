/*
 * Numeric text entry that restores the previous text when the new text is not an integer, and
 * lowers any value above MaxValue to MaxValue. All checking happens in its own TextChanged
 * handler, where setting Text raises TextChanged again for the corrected value.
 */
using Syncfusion.SfRangeSlider.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Galsarel.App.Common;

namespace Galsarel.App.LibPages.Commons.Controls.Entries
{
    /// <summary>
    /// Entry numerica per temperature
    /// </summary>
    public class NumericEntry : CustomEntry
    {
        public NumericEntry()
        {
            BackgroundColor = BelsavoColor.White20;
            Keyboard = Keyboard.Numeric;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            TextColor = Color.White;
            HeightRequest = 35;
            HorizontalTextAlignment = TextAlignment.Center;
            VerticalOptions = LayoutOptions.Center;
            
            TextChanged += Entry_TextChanged;
            MaxValue = 100;
            // Three characters allow 101 to 999 to be typed; these are then lowered to 100.
            MaxLength = 3;
        }

        /// <summary>
        /// It is checked on each text change and is not re-applied to text already present.
        /// </summary>
        public int MaxValue { get; set; }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var thisEntry = (NumericEntry)sender;

            string newValue = e.NewTextValue;
            int newUint;
            bool success = int.TryParse(newValue, out newUint);

            // Empty text is accepted so the field can be cleared; "1a" fails to parse and reverts
            // to the old text.
            if (!success && !string.IsNullOrEmpty(newValue))
            {
                thisEntry.Text = e.OldTextValue;
            }

            // Typing "150" parses to 150, which exceeds 100, so the text becomes "100"; the
            // follow-up change parses 100 and leaves it. Only the upper bound is checked, so "-5"
            // passes unchanged.
            if (success && newUint > thisEntry.MaxValue)
            {
                thisEntry.Text = MaxValue.ToString();
            }
        }
    }
} 
