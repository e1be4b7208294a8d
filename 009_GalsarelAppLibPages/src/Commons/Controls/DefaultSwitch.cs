/*
 * A two-button toggle: two DefaultButtons sit side by side in equal columns, and the boolean
 * FirstEnabled records which one is selected. Tapping a button calls SwitchFirst or SwitchSecond,
 * which sets FirstEnabled and then runs the bound SwitchCommand. The FirstEnabled change callback
 * recolors both buttons, giving the selected one OnColor and the other OffColor. Button text and
 * image come from bindings to this control's TextFirst/TextSecond and ImageFirst/ImageSecond
 * properties.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls
{
	public class DefaultSwitch : Grid
	{
		/// <summary>
		/// Created in the constructor. The FirstEnabled callback dereferences both buttons, so they
		/// must exist before FirstEnabled first changes.
		/// </summary>
		DefaultButton _cmdFirst;
		DefaultButton _cmdSecond;
		/// <summary>
		/// Read by both buttons' can-execute delegates, so false blocks switching through the
		/// buttons. SwitchFirst and SwitchSecond called directly do not check it.
		/// </summary>
		public bool IsSwitchingEnabled { get; set; }

		public static readonly BindableProperty OffColorProperty = 
            BindableProperty.Create(
		    propertyName: "OffColor",
			returnType: typeof(Color),
		    declaringType: typeof(DefaultSwitch),
			defaultValue: BelsavoColor.Gray20,
		    defaultBindingMode: BindingMode.TwoWay);
        
		public static readonly BindableProperty OnColorProperty = 
            BindableProperty.Create(
		    propertyName: "OnColor",
			returnType: typeof(Color),
		    declaringType: typeof(DefaultSwitch),
			defaultValue: BelsavoColor.Gray40,
		    defaultBindingMode: BindingMode.TwoWay);
		
		public static readonly BindableProperty SwitchCommandProperty = 
            BindableProperty.Create(
		    propertyName: "SwitchCommand",
		    returnType: typeof(ICommand),
		    declaringType: typeof(DefaultSwitch),
		    defaultBindingMode: BindingMode.TwoWay);
		
		public static readonly BindableProperty TextFirstProperty = 
            BindableProperty.Create(
		    propertyName: "TextFirst",
		    returnType: typeof(string),
		    declaringType: typeof(DefaultSwitch),
			defaultValue: "ON",
		    defaultBindingMode: BindingMode.TwoWay);
		
		public static readonly BindableProperty TextSecondProperty = 
            BindableProperty.Create(
		    propertyName: "TextSecond",
		    returnType: typeof(string),
		    declaringType: typeof(DefaultSwitch),
			defaultValue: "OFF",
		    defaultBindingMode: BindingMode.TwoWay);

		public static readonly BindableProperty ImageFirstProperty = 
            BindableProperty.Create(
		    propertyName: "ImageFirst",
		    returnType: typeof(string),
		    declaringType: typeof(DefaultSwitch),
            defaultValue: "",
		    defaultBindingMode: BindingMode.TwoWay);
		
		public static readonly BindableProperty ImageSecondProperty = 
            BindableProperty.Create(
		    propertyName: "ImageSecond",
		    returnType: typeof(string),
		    declaringType: typeof(DefaultSwitch),
            defaultValue: "",
		    defaultBindingMode: BindingMode.TwoWay);

		/// <summary>
		/// Defaults to true, but the constructor sets it to false, so a new switch starts with the
		/// second button selected. The callback fires only when the value actually changes.
		/// </summary>
		public static readonly BindableProperty FirstEnabledProperty = 
            BindableProperty.Create(
		    propertyName: "FirstEnabled",
		    returnType: typeof(bool),
		    declaringType: typeof(DefaultSwitch),
		    defaultValue: true,
		    defaultBindingMode: BindingMode.TwoWay,
		    propertyChanged: OnFirstEnabled);
		

		public Color OffColor
		{
			get { return (Color)GetValue(OffColorProperty); }
			set 
			{ SetValue(OffColorProperty, value); }
		}
		
		public Color OnColor
		{
			get { return (Color)GetValue(OnColorProperty); }
			set 
			{ SetValue(OnColorProperty, value); }
		}

		public ICommand SwitchCommand
		{
			get { return (ICommand)GetValue(SwitchCommandProperty); } 
			set { SetValue(SwitchCommandProperty, value); }
		}
		
		public string TextFirst
		{
			get { return (string)GetValue(TextFirstProperty); } 
			set { SetValue(TextFirstProperty, value); }
		}
		
		public string TextSecond
		{
			get { return (string)GetValue(TextSecondProperty); } 
			set { SetValue(TextSecondProperty, value); }
		}
		
		public string ImageFirst
		{
			get { return (string)GetValue(ImageFirstProperty); } 
			set { SetValue(ImageFirstProperty, value); }
		}
		
		public string ImageSecond
		{
			get { return (string)GetValue(ImageSecondProperty); } 
			set { SetValue(ImageSecondProperty, value); }
		}

		public bool FirstEnabled
		{
			get { return (bool)GetValue(FirstEnabledProperty); } 
			set { SetValue(FirstEnabledProperty, value); }
		}
		
		/// <summary>
		/// Applies OnColor to the selected button and OffColor to the other. For example, newValue
		/// false gives the second button OnColor (default Gray40) and the first OffColor (default
		/// Gray20). The colors are read only at this moment, so a later change to OnColor or
		/// OffColor shows on the next toggle.
		/// </summary>
		public static void OnFirstEnabled(BindableObject bindable, object oldValue, object newValue)
		{
			var entry = (DefaultSwitch)bindable;
			var newColor = (bool)newValue;
			if (newColor) {
				entry._cmdFirst.BackgroundColor = entry.OnColor;
				entry._cmdSecond.BackgroundColor = entry.OffColor;
			} else {
				entry._cmdSecond.BackgroundColor = entry.OnColor;
				entry._cmdFirst.BackgroundColor = entry.OffColor;
			}
		}
		
		public DefaultSwitch()
		{
			Padding = new Thickness(16, 0, 16, 0);
			VerticalOptions = LayoutOptions.Center;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			IsSwitchingEnabled = true;
			
			// BindingContext is the switch itself, so the bindings below resolve against its
			// TextFirst and ImageFirst properties.
			_cmdFirst = new DefaultButton(App.Common.ImageOrientation.Vertical)
				{
					VerticalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Button)),
					BindingContext = this,
					BackgroundColor = BelsavoColor.Gray20,
					TextColor = Color.White,
                    Orientation  = App.Common.ImageOrientation.Horizontal
				};
			_cmdFirst.SetBinding (DefaultButton.TextProperty, new Binding ("TextFirst"));
			_cmdFirst.SetBinding (DefaultButton.SourceProperty, new Binding ("ImageFirst"));
			// The can-execute delegate reads IsSwitchingEnabled each time it is queried rather
			// than capturing its current value.
			_cmdFirst.ClickCommand = new Command (SwitchFirst, () => IsSwitchingEnabled);

			_cmdSecond = new DefaultButton(App.Common.ImageOrientation.Vertical)
				{
					VerticalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Button)),
					BindingContext = this,
					BackgroundColor = BelsavoColor.Gray40,	
					TextColor = Color.White,				
                    Orientation  = App.Common.ImageOrientation.Horizontal
				};
			_cmdSecond.SetBinding (DefaultButton.TextProperty, new Binding ("TextSecond"));
			_cmdSecond.SetBinding (DefaultButton.SourceProperty, new Binding ("ImageSecond"));
			_cmdSecond.ClickCommand = new Command (SwitchSecond, () => IsSwitchingEnabled);

			// The two 5-star columns split the width evenly between the buttons.
			var horizontalStack = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{ Width = new GridLength (5.0, GridUnitType.Star)},
					new ColumnDefinition{ Width = new GridLength (5.0, GridUnitType.Star)}
				},
				VerticalOptions = LayoutOptions.Start,
				Children = {
					{_cmdFirst, 0, 0},
					{_cmdSecond, 1, 0}
				}};

			this.Children.Add (horizontalStack);

			// This must come after both buttons exist. Changing from the default true runs
			// OnFirstEnabled, which sets their background colors.
			FirstEnabled = false;
		}
		


		/// <summary>
		/// If the first button is already selected, no property change or recoloring happens, but
		/// SwitchCommand still runs.
		/// </summary>
		public void SwitchFirst()
		{
			FirstEnabled = true;
			OnSwitchCommand ();
		}

		public void SwitchSecond()
		{
			FirstEnabled = false;
			OnSwitchCommand ();
		}

		/// <summary>
		/// Executes SwitchCommand with a null parameter, but only when one is set and it reports
		/// that it can execute with null.
		/// </summary>
		private void OnSwitchCommand()
		{
			if (SwitchCommand != null)
			{
				if (SwitchCommand.CanExecute(null))
				{ SwitchCommand.Execute(null); }
			}
		}
	}
}
