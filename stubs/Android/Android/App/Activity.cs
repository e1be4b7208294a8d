// Stand-in for Mono.Android's Android.App.Activity: the lifecycle callbacks the app's activities override,
// which the host calls in the order Android would, and what an activity offers the app (its action
// bar, its window's display, finishing, the results it is handed).
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Plugin.CurrentActivity;

namespace Android.App
{
    public class Activity : Context
    {
        readonly ActionBar actionBar = new ActionBar();

        // Forms.SetTitleBarVisibility(Never) takes the title bar away.
        internal bool TitleBarHidden;

        public Activity()
        {
        }

        protected Activity(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ActionBar ActionBar => TitleBarHidden ? null : actionBar;

        public IWindowManager WindowManager { get; } = new WindowManager();

        public bool IsFinishing { get; private set; }

        // The activity is current from its creation on, as the lifecycle callbacks tell Plugin.CurrentActivity.
        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = this;
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
            CrossCurrentActivity.Current.Activity = this;
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        // Back on an activity that does not handle it closes the activity.
        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        // Closes the activity; the host ends the app when it was the one it runs.
        public void Finish()
        {
            IsFinishing = true;
            if (Program.Activity == this)
            {
                Program.Stop();
            }
        }
    }
}
