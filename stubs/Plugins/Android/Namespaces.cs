// Stand-in for Android namespaces/types that Platforms/Android/Pages/HandsFreeReview.xaml.cs only names in `using` lines (Android device API, absent here).
namespace Android.Views
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.OS
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Hardware
{
    // Named only by `using Camera = Android.Hardware.Camera;`.
    public class Camera
    {
    }
}
