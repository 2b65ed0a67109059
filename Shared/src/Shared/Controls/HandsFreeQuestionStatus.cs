// Moved unchanged from HandsFreeQuestion.cs: a second copy of Shared.Controls.HandsFreeQuestionStatus (SharedProgram/Controls/HandsFreeQuestionStatus.cs); left out of the build (Shared.csproj).
namespace Shared.Controls
{
    /// <summary>
    /// HandsFreeQuiz reads this when a card scrolls off. DidntHear and NA leave progress unchanged.
    /// </summary>
    public enum HandsFreeQuestionStatus
    {
        DidntHear,
        GotWrong,
        ThirtyMin,
        TwelveHour,
        Infinity,
        NA
    }
}
