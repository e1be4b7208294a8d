/*
 * Carousel renderer for CustomCarouselView. It keeps the selected item, selected index and
 * position in step, draws the background image onto the inner pager, and wraps swiping from the
 * first item to the last and back. Property changes drive the syncing, size changes reapply the
 * background, and touch interception handles the wrap before the pager sees the gesture.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.ViewPager.Widget;
using CarouselView.FormsPlugin.Abstractions;
using CarouselView.FormsPlugin.Android;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Galsarel.App.Thermostat.Droid
{
    public class CustomCarouselViewRenderer : CarouselViewRenderer
    {
        /// <summary>
        /// Y of the last Down event. It is compared with _y2, the Y of the latest Move, to measure
        /// the vertical drag.
        /// </summary>
        float _y1;
        float _y2;

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var element = Element as Galsarel.App.Common.CustomCarouselView;

            switch (e.PropertyName)
            {
                // A new item or list moves Position to that item's index.
                case "SelectedItem":
                case "ItemsSource":
                    SetPositionFromSelectedItem();
                    break;
                case "SelectedIndex":
                    SetSelectedItem();
                    break;
                case "BackgroundColor":
                case "BackgroundImage":
                        SetBackgroundImage();
                    break;
            }
        }

        /// <summary>
        /// Copies the item at SelectedIndex into SelectedItem when the list is non-empty. An index
        /// of -1 means no selection and leaves SelectedItem as it is.
        /// </summary>
        void SetSelectedItem()
        {
            if (Element != null && Element is Galsarel.App.Common.CustomCarouselView)
            {
                var control = Element as Galsarel.App.Common.CustomCarouselView;
                if (control.ItemsSource != null && control.ItemsSource.GetCount() > 0)
                {
                    if (control.SelectedIndex > -1)
                    {
                        control.SelectedItem = control.ItemsSource.GetList()[control.SelectedIndex];
                    }
                }
            }
        }
        /// <summary>
        /// Moves the carousel to the selected item's index. An item that is not in the list gives
        /// -1 and leaves Position unchanged.
        /// </summary>
        void SetPositionFromSelectedItem()
        {
            if (Element != null && Element is Galsarel.App.Common.CustomCarouselView)
            {
                var control = Element as Galsarel.App.Common.CustomCarouselView;
                if (control.ItemsSource != null && control.SelectedItem != null)
                {
                    var index = control.ItemsSource.GetList().IndexOf(control.SelectedItem);
                    if (index > -1)
                    {
                        control.Position = index;
                    }
                }
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CarouselViewControl> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null && Element != null)
            {
                Element.SizeChanged -= Element_SizeChanged;
            }

            // SizeChanged is hooked for the new element, so every resize reapplies the background
            // image.
            if (e.NewElement != null)
            {
                Element.SizeChanged += Element_SizeChanged;
            }
        }

        void Element_SizeChanged(object sender, System.EventArgs e)
        {
            if (Element != null)
            {
                SetBackgroundImage();
            }
        }

        private void SetBackgroundImage()
        {

            // Looks the pager up among the child views. If no view matches, pager is null and the
            // background is left unchanged.
            var pager = FindPager(this);
            var customCarouselView = Element as Galsarel.App.Common.CustomCarouselView;
            var bgImg = customCarouselView.BackgroundImage as FileImageSource;
            // Only file-based images are applied. With another source type, or no file, nothing
            // changes.
            if (pager != null && bgImg?.File != null)
            {
                pager.SetBackgroundColor(customCarouselView.BackgroundColor.ToAndroid());
                pager.SetBackground(GetDrawableImage(customCarouselView.BackgroundImage.GetValue(FileImageSource.FileProperty).ToString()));
            }
        }

        /// <summary>
        /// Depth-first search of the child views that returns the first ViewPager found in child
        /// order.
        /// </summary>
        private static ViewPager FindPager(ViewGroup group)
        {
            for (int i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (child is ViewPager pager)
                    return pager;
                if (child is ViewGroup childGroup)
                {
                    var found = FindPager(childGroup);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Turns an image file name into a drawable resource id by dropping the extension and
        /// reading the matching field of Resource.Drawable by reflection; for example,
        /// "bg_home.png" becomes the field bg_home. A name without a dot, or without a matching
        /// field, throws.
        /// </summary>
        private Drawable GetDrawableImage(string file)
        {
            int trimExtension = file.LastIndexOf('.');
            var filename = file.Substring(0, trimExtension);
            var imageDrawable = (int)typeof(Resource.Drawable).GetField(filename).GetValue(null);

            return ContextCompat.GetDrawable(Context, imageDrawable);
        }

        //Intercepts all Move events
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Stops parent views from taking over the gesture, so every touch on the carousel
            // reaches this check first.
            Parent.RequestDisallowInterceptTouchEvent(true);

            switch (ev.Action)
            {
                case MotionEventActions.Down:
                    _y1 = ev.GetY();
                    break;
                case MotionEventActions.Move:
                    _y2 = ev.GetY();

                    // Trace: Down at Y 100 then Move at Y 115 gives a difference of 15, above the
                    // 10-pixel threshold. With five items at Position 0, the first branch sets
                    // Position to 4 and returns true to consume the event.
                    float yDifference = _y2 - _y1;

                    // add a sensitivity tolerance - only interested in obvious swipes
                    if (Math.Abs(yDifference) > 10)
                    {
                        // swipe up
                        if (_y2 > _y1)
                        {
                            // Android Y grows downward, so this branch runs when the finger moves
                            // down the screen; at the first item it wraps to the last.
                            if (Element.Position == 0)
                            {
                                Element.Position = Element.ItemsSource.GetCount() - 1;
                                return true;
                            }
                        }
                        // swipe down
                        else
                        {
                            // At the last item, a drag in the other direction wraps back to the
                            // first.
                            if (Element.Position == Element.ItemsSource.GetCount() - 1)
                            {
                                Element.Position = 0;
                                return true;
                            }
                        }
                    }
                    break;
            }
            // pass event to next item in the hierarchy
            return false;
        }
    }
}
