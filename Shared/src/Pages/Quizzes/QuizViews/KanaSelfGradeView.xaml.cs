/*
 * Code-behind for a XAML content view whose constructor only loads its markup.
 */
using Shared.Pages.Quizzes.QuizViews;

namespace Shared.Pages.Quizzes.QuizViews;

public partial class KanaSelfGradeView : ContentView
{
    public KanaSelfGradeView()
    {
        // Builds the XAML-declared elements; named elements stay null until this runs.
        InitializeComponent();
    }
}
