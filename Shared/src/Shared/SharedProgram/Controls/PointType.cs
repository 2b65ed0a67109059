/*
 * Position tag with Start=0, Mid=1 and End=2, an order unlike either CordType.
 */
namespace Shared.Controls
{
    public enum PointType
    {
        Start,
        Mid,
        End
    }
}
