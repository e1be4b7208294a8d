// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: hosts the Forms app as
// FormsApplicationActivity does (headless).
namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : FormsApplicationActivity
    {
    }
}
