using System;
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages.Quizzes.QuizViews;

namespace Shared.Model
{
    public static class NexterKanjiCram
    {
        /// <summary>
        /// Order matters: prog 0 always shows the word, and single-kanji words get one extra quiz
        /// at prog 1. After that, even prog gives KjToKToE and odd gives EToKToKj; a negative odd
        /// prog also lands on EToKToKj.
        /// </summary>
        public static QuizMode GetNext(Random random, W w, int prog)
        {
            bool isSingleKanjiWord = KanaHelper.IsSingleKjWord(w.J);
            
            // Word + QuizMode.KjShow
            if (prog == 0)
            {
                return QuizMode.KjShow;
            }

            //  Word + KToE Level 0           if not single
            //  Word + KToE Level 1           if single
            if (isSingleKanjiWord && prog == 1)
            {
                // Only WRITING equal to 1 selects drawing; any other value falls back to multiple
                // choice.
                return DB.GetSettings().WRITING != 1
                    ? QuizMode.EAndKToMulti
                    : QuizMode.EAndKToDraw;
            }

            //  Word + KanjiQuiz Level 1      if not single
            //  Word + KanjiQuiz Level 2      if single
            if (prog % 2 == 0)
            {
                return QuizMode.KjToKToE;
            }

            //  Word + KanjiQuiz Level 2      if not single
            //  Word + KanjiQuiz Level 3      if single
            return QuizMode.EToKToKj;
        }

        public static int MaxProgForKanji(W w)
        {
            // One for showing the word with its roumajis and meaning before the actual quizzes.
            return DB.GetSettings().WORDQUESTIONCOUNT+1;
        }

        private static QuizMode GetDrawingQuizMode(W w, int prog)
        {
            bool isWritingAvailable = WritingAvailableForWord(w);
            
            if (prog == 0)
            {
                return isWritingAvailable ? QuizMode.KjDraw100 : QuizMode.KjShow;
            }
            if (prog == 1 || prog == 2)
            {
                return isWritingAvailable ? QuizMode.KjDraw70 : QuizMode.KjAndKToE;
            }
            if (prog == 3)
            {
                return isWritingAvailable ? QuizMode.KjDraw20 : QuizMode.KjToKToE;
            }
            // Any prog above 3 stays at the last level.
            return isWritingAvailable ? QuizMode.KjDraw0 : QuizMode.KjToKToE;
        }

        private static bool WritingAvailableForWord(W w)
        {
            // Drawing needs both CORDS and RELS; if either is null or empty, a non-drawing mode is
            // used.
            return !(string.IsNullOrEmpty(w.CORDS) || string.IsNullOrEmpty(w.RELS));
        }
    }
}
