/*
 * Position tag with Start=0, End=1 and Mid=2, an order unlike PointType's.
 */
namespace Shared.Controls
{
    public enum CordType
    {
        Start,
        End,
        Mid
    }
}
