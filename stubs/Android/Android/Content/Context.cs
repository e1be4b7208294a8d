// Stand-in for Mono.Android's Android.Content.Context, the base of activities.
namespace Android.Content
{
    public abstract class Context
    {
    }
}
