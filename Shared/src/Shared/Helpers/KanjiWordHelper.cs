using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.AppSpecific.Kanji;

namespace Shared.Helpers;

public class KanjiWordHelper
{
    private readonly string kanjiOrder = KanjiListMaker.N5KanjiList + KanjiListMaker.N4KanjiList + KanjiListMaker.N3KanjiList + KanjiListMaker.N2KanjiList + KanjiListMaker.N1KanjiList;

    /**
     * The words that learning kj unlocks: the words written with kj whose other kanji
     * all come before kj in the kanji order (N5 to N1), so kj is the last one needed.
     * */
    public List<W> UnlockedWordsForKj(string kj)
    {
        // A kj missing from the N5–N1 list gives no words. Using index <= kjIndex below lets kj
        // itself pass.
        int kjIndex = kanjiOrder.IndexOf(kj);
        if (string.IsNullOrEmpty(kj) || kjIndex < 0)
        {
            return new List<W>();
        }

        // Blocks on the cached word list. A word with any kanji outside the list is left out.
        return DB.GetAllWordsOnce().GetAwaiter().GetResult()
            .Where(w => w.KJ != null && w.KJ.Contains(kj))
            .Where(w => KanaHelper.StringWithoutKanas(w.KJ).All(c =>
            {
                int index = kanjiOrder.IndexOf(c);
                return index > -1 && index <= kjIndex;
            }))
            .ToList();
    }
}
