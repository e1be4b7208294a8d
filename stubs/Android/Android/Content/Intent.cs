// Stand-in for Mono.Android's Android.Content.Intent: the result data of an activity.
namespace Android.Content
{
    public class Intent
    {
    }
}
