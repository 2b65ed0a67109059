namespace Shared
{
    /// <summary>
    /// Members take implicit values by position, from Show as 0 to SelfGradeKanaKToE as 35.
    /// Inserting or reordering a member changes the number of every member after it, so any code
    /// that works with these values as integers would read a different mode.
    /// </summary>
    public enum QuizMode
    {
        Show,                                   // just show the kanji
        EToKToKj,
        KjShow,
        EToKj,
        KjToE,
        KjToKToE,
        EToKToKj_SingleKjSingleChar,            // English presented, Kana Guess, Kanji reveal
        EToKToKj_SingleKjMultiChar,             // English presented, Kana Guess, Kanji reveal
        EToKToKj_MultiKj,                       // English presented, Kana Guess, Kanji reveal
        KOnlyShow,                              // Kanji only presented, show the Kanji
        EToKOnly,                               // English presented, Kana Guess, Kanji reveal
        KOnlyToE,                               // Kana presented, English guess, show whole word
        EToKOnlySelfGrade,                      // English presented, Kana Guess, Self grade right or wrong
        KOnlyToESelfGrade,                      // Kana presented, English guess, Self grade right or wrong
        KjAndKToE,                              // For Kana practice
        EAndKToMulti,                           // For Kana practice
        EToKToMulti,                            // For kana practice
        EAndKToDraw,                            // For Kana practice
        EToKToDraw,                             // For kana practice
        SentHonor,                              // For Kanji Sent Lesson or Practice, Honor Sys to fill in missing Kj, don't access file sys
        SentPicker,                            // For Kanji Sent Lesson or Practice, Clicker to fill in missing Kj, don't access file sys
        KanaShow,                            // For Kana
        KanaEToK,                              // For Kana Show English, reveal Kanji
        KanaKToE,                              // For Kana Show Kanji, reveal English
        /// <summary>
        /// The four KanaDraw modes differ only in their percentage suffix: 100, 70, 20 and 0.
        /// </summary>
        KanaDraw100,                        // For Kana, practice drawing kana with no hints present, 100% probability
        KanaDraw70,                                 // For Kana, practice drawing kana with no hints present, 70% probability
        KanaDraw20,                                 // For Kana, practice drawing kana with no hints present, 20% probability
        KanaDraw0,                                  // For Kana, practice drawing kana with no hints present, 0% probability
        KanaKeyboard,                               // For Kana, practice typing hiragana
        /// <summary>
        /// Mirrors the four KanaDraw modes for kanji in the same suffix order.
        /// </summary>
        KjDraw100,                          // For Kj, practice drawing kanji with no hints present, 100% probability
        KjDraw70,                                   // For Kj, practice drawing kanji with no hints present, 70% probability
        KjDraw20,                                   // For Kj, practice drawing kanji with no hints present, 20% probability
        KjDraw0,                                    // For Kj, practice drawing kanji with no hints present, 0% probability
        Conj,
        ConjHonor,                                 // For Conjugations, Honor Sys to fill in missing Kj
        /// <summary>
        /// Sits apart from the other Kana modes, so its value is 35 rather than directly following
        /// KanaKeyboard.
        /// </summary>
        SelfGradeKanaKToE,                          // For Kana, Show Kanji and self grade English
    };

}
