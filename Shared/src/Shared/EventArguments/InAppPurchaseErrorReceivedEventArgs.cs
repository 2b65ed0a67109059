/*
 * Immutable carrier for one purchase error message, set by the constructor.
 */
namespace Shared.EventArguments;

public class InAppPurchaseErrorReceivedEventArgs
{
    public string Error { get; }

    public InAppPurchaseErrorReceivedEventArgs(string error)
    {
        Error = error;
    }
}
