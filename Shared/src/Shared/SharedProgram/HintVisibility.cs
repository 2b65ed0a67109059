/*
 * Hint display levels, from fully shown (0) to hidden (3).
 */
namespace Shared
{
    public enum HintVisibility
    {
        Show,
        Partial,
        AlmostHidden,
        Hidden,
    }
}
