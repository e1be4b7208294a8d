// Stand-in for Mono.Android's Android.App.Service, the base of the app's background services.
namespace Android.App
{
    public abstract class Service : Content.Context
    {
        public virtual void OnCreate()
        {
        }
    }
}
