/*
 * Same members and values as Shared.Controls.CordType, in a separate namespace.
 */
namespace Shared.Helpers
{
    public enum CordType
    {
        Start,
        End,
        Mid
    }
}
