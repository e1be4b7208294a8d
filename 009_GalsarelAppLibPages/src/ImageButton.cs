/*
 * Builds a tappable image: a Grid holding an Image bound to the control's own Source, with a
 * transparent DefaultButton stacked over it in the same cell to catch the press. On each press,
 * while the control is enabled, it optionally flashes the opacity, then raises Clicked and runs
 * ClickCommand with the BindingContext as parameter.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.LibPages.Commons.Controls;
using Xamarin.Forms;
using Galsarel.App.Common;

namespace Galsarel.App.LibPages
{
    public class ImageButton : Grid
    {
		public EventHandler Clicked;

        public static readonly BindableProperty ClickCommandProperty =
			BindableProperty.Create("ClickCommand", typeof(ICommand), typeof(ImageButton), default(ICommand));

        public ICommand ClickCommand
        {
			get { return (ICommand)GetValue(ClickCommandProperty); }
			set { SetValue(ClickCommandProperty, value); }
        }

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create("Source", typeof(FileImageSource), typeof(ImageButton), default(FileImageSource));

        public FileImageSource Source
        {
            get { return (FileImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// When true, the tap skips the opacity flash, leaving Opacity to whatever binding the
        /// caller set.
        /// </summary>
        public bool HasOpacityBinding { get; set; }

        private readonly Image _img;

        public int ImageWidth
        {
            set{ _img.WidthRequest = value;} 
        }

        public ImageButton()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            Margin = new Thickness(0);
            VerticalOptions = LayoutOptions.Fill;
            HorizontalOptions = LayoutOptions.Fill;
            // The image binds to this control so "Source" resolves to SourceProperty; its width
            // starts at 25 and ImageWidth can override it.
            _img = new Image
            {
                BindingContext = this,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            _img.SetBinding(Image.SourceProperty, new Binding("Source"));
			Children.Add(_img);

            var button = new DefaultButton(ImageOrientation.Left)
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
			};

			button.Clicked += tapGestureRecognizer_Tapped;
			Children.Add(button);
        }

		/// <summary>
		/// Opacity drops to 0.5 for 200 ms before Clicked and the command run, so both fire after
		/// that delay; a disabled control ignores the tap entirely.
		/// </summary>
		private async void tapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
			if (this.IsEnabled)
			{
				if (!HasOpacityBinding)
				{
					this.Opacity = 0.5;
					await Task.Delay(200);
					this.Opacity = 1;
				}

				Clicked?.Invoke(this, e);
				if (ClickCommand != null && ClickCommand.CanExecute(this.BindingContext))
				{
					ClickCommand.Execute(this.BindingContext);
				}
			}
        }
    }
}
