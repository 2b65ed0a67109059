/*
 * Platform hook that shows a rating prompt and can be awaited as a Task.
 */
using System.Threading.Tasks;

namespace Shared.PlatformSpecificInterfaces
{
    public interface IRateMeWrapper
    {
        Task Show();
    }
}
