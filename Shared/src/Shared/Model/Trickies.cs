using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages.AppSpecific.Kanji;

namespace Shared.Model
{
    /**
     * Wrong-answer choices ("trickies") for the multiple choice quizzes, drawn from the words in the database:
     * the words of the same lesson when cramming, otherwise the learned words, and then any word.
     * A choice is never the right answer.
     * */
    public static class Trickies
    {
        /**
         * Four English choices, one of them w.ENG (at CorrectNum).  similar: prefer choices as long as the answer.
         * */
        public static async Task<TrickyData> Engs(W w, bool cramming, bool similar)
        {
            // Lesson or learned words come first, so wrong choices are drawn from those before any
            // other word.
            var candidates = await CandidateWords(w, cramming).ConfigureAwait(false);
            return MakeTrickyData(w.ENG, candidates.Select(o => o.ENG), similar);
        }

        /**
         * Four kana choices, one of them w.K (at CorrectNum).  similar: prefer choices as long as the answer.
         * */
        public static async Task<TrickyData> KanaWords(W w, bool cramming, bool similar)
        {
            var candidates = await CandidateWords(w, cramming).ConfigureAwait(false);
            return MakeTrickyData(w.K, candidates.Select(o => o.K), similar);
        }

        /**
         * Nine kanji for the picker, in random order: the kanji of w.KJ and other kanji
         * taken from the candidate words (then from the N5 kanji list if they run short).
         * */
        public static async Task<string> KjChars(W w, bool cramming)
        {
            // The answer's kanji are capped at nine, so 9 - correct.Count is never negative. A
            // word with nine or more kanji gets no wrong kanji at all.
            var correct = KanaHelper.StringWithoutKanas(w.KJ).Take(9).ToList();
            var candidates = await CandidateWords(w, cramming).ConfigureAwait(false);
            var others = candidates.SelectMany(o => KanaHelper.StringWithoutKanas(o.KJ))
                .Concat(KanjiListMaker.N5KanjiList)
                .Where(o => !correct.Contains(o))
                .Distinct()
                .ToList();

            // Only the first 40 are shuffled, so the wrong kanji still come from the preferred
            // words while varying between calls. E.g. with 2 correct kanji, 7 are taken from these
            // 40.
            var wrong = Shuffle(others.Take(40)).Take(9 - correct.Count);
            return new string(Shuffle(correct.Concat(wrong)).ToArray());
        }

        // The words to draw from, best first: the lesson's (cramming) or the learned words, then all words; never w itself.
        private static async Task<List<W>> CandidateWords(W w, bool cramming)
        {
            var first = cramming
                ? await DB.GetWords(w.G).ConfigureAwait(false)
                : await DB.GetLearnedWords().ConfigureAwait(false);
            var all = await DB.GetAllWordsOnce().ConfigureAwait(false);

            // Each list is shuffled on its own before they are joined, so the preferred words stay
            // ahead of all words. Comparing J as well drops other entries that share w's Japanese.
            return Shuffle(first).Concat(Shuffle(all))
                .Where(o => o.PK != w.PK && o.J != w.J)
                .ToList();
        }

        private static TrickyData MakeTrickyData(string answer, IEnumerable<string> candidates, bool similar)
        {
            // Any candidate equal to the answer is removed, so a different word with the same text
            // cannot show up as a second right choice.
            var wrong = candidates
                .Where(o => !string.IsNullOrWhiteSpace(o) && o != answer)
                .Distinct()
                .ToList();

            if (similar)
            {
                int length = (answer ?? "").Length;
                // Same-length choices move to the front. The rest follow in their previous order,
                // so the shuffle is kept within each group.
                wrong = wrong.Where(o => o.Length == length).Concat(wrong.Where(o => o.Length != length)).ToList();
            }

            var options = wrong.Take(3).ToList();
            // Next(Count + 1) ranges from 0 to Count, so the answer can also land after every
            // wrong choice. With no wrong choices it is at 0.
            int correctNum = Random.Shared.Next(options.Count + 1);
            options.Insert(correctNum, answer);

            // fewer than four words in the database: leave the missing buttons blank
            while (options.Count < 4)
            {
                options.Add("");
            }

            return new TrickyData(correctNum, options);
        }

        private static List<T> Shuffle<T>(IEnumerable<T> items)
        {
            // The sort keys are random; Random.Shared can be used from background tasks.
            return items.OrderBy(o => Random.Shared.Next()).ToList();
        }
    }
}
