/*
 * Monetization choices an app can use: None, Paywall, Ads or All.
 */
namespace Shared
{
    public enum MonetizationStrat
    {
        None,
        Paywall,
        Ads,
        All,
    }
}
