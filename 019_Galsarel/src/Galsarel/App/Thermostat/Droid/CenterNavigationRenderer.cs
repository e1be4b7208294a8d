/*
 * Android navigation renderer that turns off page transition animations and replaces the action
 * bar title with a custom centred view. When the renderer first attaches, and whenever the
 * navigation page's CurrentPage changes, SetCustomView rebuilds a layout holding a white bold
 * label with the current page's title.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.App;
using static Galsarel.App.Common.Thermostat.Constants;

namespace Galsarel.App.Thermostat.Droid
{
    public class CenterNavigationRenderer : NavigationRenderer
    {        
        public CenterNavigationRenderer(Android.Content.Context context) : base(context)
        {
   
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            // Looks up a non-public instance field named _useAnimations by reflection on this
            // type. When the field is found it is set to false; when it is not found, the
            // null-conditional skips the write.
            System.Reflection.TypeInfo typeInfo = typeof(CenterNavigationRenderer).GetTypeInfo();
            var animate = typeInfo.GetField("_useAnimations", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            animate?.SetValue(this, false);
                        
            base.OnElementChanged(e);
            SetCustomView(e.NewElement);
        }

        private void SetCustomView(NavigationPage page)
        {
            Activity activity = (Activity)Context;
            ActionBar actionBar = activity.ActionBar;

            // Nothing is drawn when the context's activity has no action bar.
            if (actionBar != null && activity != null)
            {
                actionBar.SetHomeButtonEnabled(true);
                actionBar.SetIcon(17170445);

                /* Enable displaying of a custom ActionBar view */
                actionBar.SetDisplayShowCustomEnabled(true);

                /* Create container layout for custom view */
                var layout = new Android.Widget.LinearLayout(activity);
                layout.SetGravity(Android.Views.GravityFlags.Center);

                /* Create text view and center it */
                Android.Widget.TextView text = new Android.Widget.TextView(activity)
                {
                    Text = page.CurrentPage.Title,
                    Gravity = Android.Views.GravityFlags.CenterVertical,
                    TextSize = 17
                };
                Android.Graphics.Typeface typeface = Android.Graphics.Typeface.CreateFromAsset(global::Xamarin.Forms.Forms.Context.Assets, "roboto/Roboto-Bold.ttf");
                text.SetTypeface(typeface, Android.Graphics.TypefaceStyle.Bold);
                text.SetTextColor(Android.Graphics.Color.White);
                layout.AddView(text);

                // -1 for both sizes is Android's match-parent value, so the layout fills the
                // custom area of the action bar and its centre gravity places the title in the
                // middle.
                Android.App.ActionBar.LayoutParams layoutParam = new Android.App.ActionBar.LayoutParams(-1, -1);
                activity.ActionBar.SetCustomView(layout, layoutParam);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Rebuilds the title view whenever the page on top changes, so the bar shows the new
            // page's title.
            if (e.PropertyName.Equals("CurrentPage"))
            {
                SetCustomView((NavigationPage)sender);
            }
        }
    }
}
