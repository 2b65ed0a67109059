/*
 * Creates a quiz view that binds to a KanaFourButtonViewModel built from all of its constructor
 * arguments, passed unchanged.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Shared.Controls;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews;

public partial class KanaFourButtonView
{
    public KanaFourButtonView(Model.IQuestionViewDelegate questionViewDelegate, K k, bool isEToK,
        bool isCramming, List<K> allKanas, List<K> learnedKanas, QuizMode quizMode, bool showKeyboardHint)
    {
        InitializeComponent();
        // Assigned after InitializeComponent, so the XAML's bindings resolve against this view
        // model.
        BindingContext = new KanaFourButtonViewModel(questionViewDelegate, k, isEToK, isCramming, allKanas, learnedKanas, quizMode, showKeyboardHint);
    }
}
