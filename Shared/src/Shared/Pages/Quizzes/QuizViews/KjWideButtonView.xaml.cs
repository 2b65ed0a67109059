/*
 * A MAUI view that loads its XAML layout and binds it to a view model built from the constructor's
 * arguments.
 */
using Microsoft.Maui.Controls;
using Shared.Model;
using Shared.Model.SqlEntities;
using SharedClasses;

namespace Shared.Pages.Quizzes.QuizViews;

public partial class KjWideButtonView : ContentView
{

    public KjWideButtonView(IQuestionViewDelegate questionViewDelegate, W w, QuizMode mode, bool cramming)
    {
	    InitializeComponent();

        // Bindings without their own source resolve against this view model.
        BindingContext = new KjWideButtonViewModel(questionViewDelegate, w, mode, cramming);
    }

}
