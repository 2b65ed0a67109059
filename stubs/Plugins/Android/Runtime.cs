// Stand-in for the Xamarin.Android runtime pieces that the generated resource designers call (Android device API, absent here): no resource ids to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    // Base of Shared.Resource (Shared/src/Shared/Resource.cs); the Android build generates its members.
    public class Resource
    {
    }
}
