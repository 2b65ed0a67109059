/*
 * Makes the Android resource designer's identifiers available as Shared.Resource by subclassing
 * it.
 */
using _Microsoft.Android.Resource.Designer;

namespace Shared
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
        public Resource()
        {
        }
    }
}
