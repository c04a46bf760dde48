// Stands in for namespaces the app imports but takes nothing from: Xamarin.Android's Android.Runtime and
// Android.Webkit, and Tanks2WP8.Droid, where Xamarin's build generates the app's Resource class. The
// empty classes only make the namespaces exist.
namespace Android.Runtime
{
    internal static class JNIEnv
    {
    }
}

namespace Android.Webkit
{
    internal class WebView
    {
    }
}

namespace Tanks2WP8.Droid
{
    internal static class Resource
    {
    }
}
