/*
 * Carries either a lesson row or a hint row to scroll to. Each constructor sets one of them and
 * leaves the other null.
 */
using Shared.Pages.Rows;

namespace Shared.EventArguments;
public class ScrollToRowEventArgs
{
    public ScrollToRowEventArgs(LessonRowData readyToLearnLesson)
    {
        ReadyToLearnLesson = readyToLearnLesson;
    }

    public ScrollToRowEventArgs(HintsListRow scrollToHint)
    {
        ScrollToHint = scrollToHint;
    }

    public LessonRowData ReadyToLearnLesson { get; }

    public HintsListRow ScrollToHint { get; }
}
