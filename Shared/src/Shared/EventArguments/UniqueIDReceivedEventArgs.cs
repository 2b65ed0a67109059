/*
 * Immutable carrier for one unique ID string, set by the constructor.
 */
namespace Shared.EventArguments;
public class UniqueIDReceivedEventArgs
{
    public UniqueIDReceivedEventArgs(string uniqueID)
    {
        UniqueID = uniqueID;
    }

    public string UniqueID { get; }
}
