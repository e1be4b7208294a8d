// Stand-in for Xamarin.Forms.Platform.Android's FormsApplicationActivity: the activity hosting the Forms app.
// Headless: it starts the app and shows its pages through HeadlessPlatform, and hands the app the
// activity's lifecycle (stop: sleep; start again: resume) and the back button.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        Application application;
        bool stopped;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            HeadlessPlatform.Load(application);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (stopped)
            {
                stopped = false;
                application?.SendResume();
            }
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            stopped = true;
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }
    }
}
