/*
 * An entry that caps text length and hides its placeholder while the user edits an empty field.
 * The placeholder is stashed in PlaceholderKey on focus, or when the text becomes empty while
 * focused, and is put back on unfocus.
 */
using Xamarin.Forms;
using System;
using Galsarel.App.Common;

namespace Galsarel.App.LibPages
{
    public class EntryLibPages : CustomEntry
    {
        public string PlaceholderKey;
        private int _MaxLenght = 50;

        public int MaxLenght
        {
            get { return _MaxLenght; }
            set { _MaxLenght = value; }
        }

        public EntryLibPages() : base()
        {
            PlaceholderColor = Color.FromHex("#7FFFFFFF");
            BackgroundColor = BelsavoColor.White20;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            TextColor = Color.White;
            HeightRequest = 35;
            HorizontalTextAlignment = TextAlignment.Center;
            VerticalOptions = LayoutOptions.Center;
            TextChanged += EntryLibPages_TextChanged;
            Focused += OnFocused;
            Unfocused += OnUnfocused;
        }

		/// <summary>
		/// After this the placeholder is no longer stashed or restored on focus changes; the length
		/// cap stays.
		/// </summary>
		public void UnhookFromFocusedEvents()
		{
			Focused -= OnFocused;
			Unfocused -= OnUnfocused;
		}

		private void EntryLibPages_TextChanged(object sender, TextChangedEventArgs e)
        {
            var senderControl = (EntryLibPages)sender;
            var newTextValue = e.NewTextValue;
            // Drops only the last character, so typing one past the default limit of 50 gives 51
            // characters, trimmed back to 50.
            if (!string.IsNullOrEmpty(newTextValue) && newTextValue.Length > senderControl.MaxLenght)
            {
                newTextValue = newTextValue.Remove(newTextValue.Length - 1);
                senderControl.Text = newTextValue;
            }

            if (newTextValue == "" && senderControl.Placeholder != "" && senderControl.IsFocused)
            {
                senderControl.PlaceholderKey = senderControl.Placeholder;
                senderControl.Placeholder = "";
            }
        }

        private void OnFocused(object sender, FocusEventArgs e)
        {
            PlaceholderKey = Placeholder;
            // Appending a space and then trimming changes the text twice, which runs the text
            // handler. Null or empty text ends up as an empty string, and Trim also strips
            // whitespace the text already had.
            Text = Text + " ";
            Text = Text.Trim();
        }

        private void OnUnfocused(object sender, FocusEventArgs e)
        {
            Placeholder = PlaceholderKey;
        }
    }
}
