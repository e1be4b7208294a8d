// Stand-in for Mono.Android's Android.Content.PM.Permission: a permission request's answer.
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
