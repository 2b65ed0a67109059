/*
 * Immutable carrier for a loaded product's price text and whether it covers all levels.
 */
namespace Shared.EventArguments;

public class InAppPurchaseProductLoadedEventArgs
{
    public InAppPurchaseProductLoadedEventArgs(bool allLevels, string price)
    {
        AllLevels = allLevels;
        Price = price;
    }

    public bool AllLevels { get; }
    public string Price { get; }
}
