/*
 * Adds bindable selection properties, a selection command and a background image to a carousel
 * control. The constructor binds SelectedIndex two-way to the control's own Position, so the index
 * and the shown page follow each other. Setting SelectedItem to a new value runs the
 * SelectedItemChanged command.
 */
using System.Windows.Input;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;

namespace Galsarel.App.Common
{
    public class CustomCarouselView : CarouselViewControl
    {
        public CustomCarouselView()
        {
            // The source is the view itself, so this binding ties two properties of one control.
            // Static fields are set before any instance constructor runs, so SelectedIndexProperty
            // already exists here.
            SetBinding(SelectedIndexProperty, new Binding("Position", BindingMode.TwoWay, null, null, null, this));
        }

        public static readonly BindableProperty SelectedItemChangedProperty =
             BindableProperty.Create("SelectedItemChanged", typeof(ICommand), typeof(CustomCarouselView), null, BindingMode.TwoWay);

        public ICommand SelectedItemChanged
        {
            get { return (ICommand)GetValue(SelectedItemChangedProperty); }
            set { SetValue(SelectedItemChangedProperty, value); }
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create("SelectedItem", typeof(object), typeof(CustomCarouselView), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The values are typed object, so != compares references. The command gets null for both
        /// CanExecute and Execute, so its handler must read the new item some other way, such as
        /// its own binding to SelectedItem.
        /// </summary>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            CustomCarouselView c = bindable as CustomCarouselView;
            if (c != null && newValue != oldValue)
            {
                if (c.SelectedItemChanged != null && c.SelectedItemChanged.CanExecute(null))
                {
                    c.SelectedItemChanged.Execute(null);
                }
            }
        }

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create("SelectedIndex", typeof(int), typeof(CustomCarouselView), 0, BindingMode.TwoWay);

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public static readonly BindableProperty BackgroundImageProperty =
            BindableProperty.Create("BackgroundImage", typeof(ImageSource), typeof(CustomCarouselView), null, BindingMode.OneWay);

        public ImageSource BackgroundImage
        {
            get { return (ImageSource)GetValue(BackgroundImageProperty); }
            set { SetValue(BackgroundImageProperty, value); }
        }
    }
}
