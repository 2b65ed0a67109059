// Stand-in for CommunityToolkit.Maui namespaces (not served here) that the code only names by `using`: Core, Core.Primitives, Views, Converters, Extensions.
namespace CommunityToolkit.Maui.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.Maui.Views
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.Maui.Converters
{
    internal static class NamespaceMarker
    {
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
