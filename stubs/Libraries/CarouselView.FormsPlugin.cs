// Stand-in for the CarouselView.FormsPlugin package (not served): the carousel control, its
// items and current position as bindable properties of a Xamarin.Forms view.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation { Horizontal, Vertical }

    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(CarouselViewControl), null);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create("Position", typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// ItemTemplate and Orientation are plain properties in this stub, so they cannot be bound,
        /// unlike the package's control, where they are bindable properties.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        public CarouselViewOrientation Orientation { get; set; }
    }

    public static class CarouselViewExtensions
    {
        public static int GetCount(this IEnumerable source) => source.Cast<object>().Count();

        public static IList GetList(this IEnumerable source) => source as IList ?? source.Cast<object>().ToList();
    }
}
