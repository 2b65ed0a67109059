/*
 * Builds a MAUI content view from its XAML and binds it to a view model made from the supplied
 * delegate and K value.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Shared.Controls;
using Shared.Model;
using Shared.Model.SqlEntities;


namespace Shared.Pages.Quizzes.QuizViews
{
    public partial class SelfGradeKoreanKToEView : ContentView
    {
        public SelfGradeKoreanKToEView(IQuestionViewDelegate questionViewDelegate, K k)
        {
            InitializeComponent();

            // Set after InitializeComponent, so the XAML-created controls resolve their bindings
            // against this view model.
            this.BindingContext = new SelfGradeKoreanKToEViewModel(questionViewDelegate, k);


        }
    }
}
