/*
 * Works out, level by level, which kanji first appear in each level's words. The levels are
 * handled in list order, and the string of kanji seen so far is passed from one level to the next,
 * so each kanji is credited only to the earliest level that uses it. Word data is read from the
 * local DB synchronously.
 */
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.ForMe.KanjiData;

public static class KanjiDataCheckHelper
{
	public static List<NewKanjiPerLevel> GetNewKanjiPerLevels(List<L> levels)
    {
		List<NewKanjiPerLevel> returnList = new List<NewKanjiPerLevel>();
		string existingKanji = "";
		levels.ForEach(o =>
		{
			Console.WriteLine("Finished new kanji for: " + o.detailTitle);
			// Each level starts from the previous level's ExistingKanji. For example, if level
			// one's words contain 日 and 本 and level two's contain 日 and 曜, level two lists only 曜.
			NewKanjiPerLevel newKanjiPerLevel = new NewKanjiPerLevel(o, existingKanji);
			existingKanji = newKanjiPerLevel.ExistingKanji;
			returnList.Add(newKanjiPerLevel);
        });
		return returnList;
    }
}

public class NewKanjiPerLevel
{
	public L L;
	public string ExistingKanji;
	public List<string> Kanji = new List<string>();

    public NewKanjiPerLevel(L l, string existingKanji)
    {
        L = l;
        ExistingKanji = existingKanji;

		// The DB calls are blocked on with GetResult, so building an instance holds the calling
		// thread until the words of every group have been read.
		List<G> gs = DB.GetGroupsForLevelPk(l.pk).GetAwaiter().GetResult();
		gs.ForEach(g =>
        {
			List<W> ws = DB.GetWords(g.pk).GetAwaiter().GetResult();
			ws.ForEach(w =>
			{
				var outKanaList = KanaHelper.StringWithoutKanas(w.KJ).ToCharArray();
				outKanaList.ToList().ForEach(kj =>
				{
					if (!ExistingKanji.Contains(kj))
					{
					    Kanji.Add(kj + "");
					    ExistingKanji += kj;
					}
                });
            });
        });	
    }
}
