/*
 * Immutable carrier for the Cord a touch has moved to.
 */
using Shared.Helpers;

namespace Shared.EventArguments;
public class TouchMovedEventArgs
{
    public TouchMovedEventArgs(Cord cord)
    {
        Cord = cord;
    }

    public Cord Cord { get; }
}
