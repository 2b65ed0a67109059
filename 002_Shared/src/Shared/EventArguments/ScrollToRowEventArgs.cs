using Shared.Pages.Rows;

namespace Shared.EventArguments;
public class ScrollToRowEventArgs
{
    public ScrollToRowEventArgs(LessonRowData readyToLearnLesson)
    {
        ReadyToLearnLesson = readyToLearnLesson;
    }

    public LessonRowData ReadyToLearnLesson { get; }
}
