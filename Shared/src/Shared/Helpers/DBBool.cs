namespace Shared.Helpers;

// A bool stored in an INTEGER column
public enum DBBool
{
    /// <summary>
    /// Settings columns are compared against (int)DBBool values.
    /// </summary>
    FALSE = 0,
    TRUE = 1
}
