/*
 * Immutable carrier for one stroke error message, set by the constructor.
 */
namespace Shared.EventArguments;
public class WriteViewIncorrectStrokeEventArgs
{
    public WriteViewIncorrectStrokeEventArgs(string errorMessage)
    {
        ErrorMessage = errorMessage;
    }

    public string ErrorMessage { get; }
}
