namespace Shared.Controls
{
    /// <summary>
    /// NA is zero, so a default or freshly created status means not activated.
    /// </summary>
    public enum HandsFreeQuestionStatus
    {
        NA,             // not activated 
        DidntHear,      // heard it, but didn't hear the command distinctly enough to activate
        GotWrong,       // activates retest and resets to the start
        ThirtyMin,      // Moves on to 30 min test
        TwelveHour,     // moves on to 12 hour test
        Infinity        // moves on to infinity test
    }
}
