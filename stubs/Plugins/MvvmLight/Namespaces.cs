// Stand-in for the GalaSoft.MvvmLight.Command and .Messaging namespaces (MvvmLightLibs): only named by `using`, nothing in them is called.
namespace GalaSoft.MvvmLight.Command
{
    internal static class NamespaceMarker
    {
    }
}

namespace GalaSoft.MvvmLight.Messaging
{
    internal static class NamespaceMarker
    {
    }
}
