/*
 * Rebuilds the local lesson tables from server data. Load clears the G, L, PROG and W tables,
 * seeds one L row and one G row, and resets the sync version. It then fetches auto-parser words
 * and sentences, merges them into ForMeData entries and sorts them by StepID. AddWord writes each
 * entry as a W row linked to a PROG row keyed by kanji and kana. Finally Load copies PK into G.ID
 * and starts a server progress sync.
 */
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Server;
using WebModels;

namespace Shared.Model.ForMeLoader;

/// <summary>
/// Each entry carries either a Word or a Sent, never both, so words and sentences can be sorted
/// together by StepID.
/// </summary>
public class ForMeData
{
   public int StepID;
   public AutoParser_Word? Word;
   public AutoParser_ParsedSent? Sent;
}
public static class Loader
{
   /// <summary>
   /// Id for the next PROG insert; it is bumped on every AddWord call, even when the PROG row
   /// already existed, and Load does not reset it.
   /// </summary>
   private static int progId = 1;

   /// <summary>
   /// Because this method is async void, callers cannot await it; any exception is printed by the
   /// catch below and stops the remaining steps.
   /// </summary>
   public static async void Load()
   {
      try
      {
      await DB.ExecuteAsync("DELETE FROM G WHERE 1 = 1").ConfigureAwait(false);
      await DB.ExecuteAsync("DELETE FROM L WHERE 1 = 1").ConfigureAwait(false);
      await DB.ExecuteAsync("DELETE FROM PROG WHERE 1 = 1").ConfigureAwait(false);
      await DB.ExecuteAsync("DELETE FROM W WHERE 1 = 1").ConfigureAwait(false);

      await DB.ExecuteAsync("INSERT INTO L(ID, SORTORDER, TIER, DESC, DETAILTITLE, ICONCHAR, TITLE) " +
                            "VALUES(1, 1, 1, 'DESC', 'DETAIL', 'X', 'TITLE')");
      await DB.ExecuteAsync("INSERT INTO G(L, SORTORDER, PURCHID, DETAILTITLE, ICONCHAR, TITLE, GType) " +
                            "VALUES(1, 1, 0, 'NEW LESSON', 'X', '', 'word')");
      await DB.ExecuteAsync("Update SETTINGS set ServerSyncVersion = 0 WHERE 1 == 1");

      // The settings row is read after the SQL update and set to 0 again before saving, so the
      // saved row holds 0 whatever GetSettings returns.
      var s = DB.GetSettings();
      s.ServerSyncVersion = 0;
      await DB.UpdateAsync(s).ConfigureAwait(false);

      await GetAndAddFromServer().ConfigureAwait(false);

      await DB.ExecuteAsync("UPDATE G SET ID = PK");

      // resync
      ServerProgressHelper.SyncFireAndForget();
      }
      catch (Exception e)
      {
         Console.WriteLine(e);
      }
   }

   /// <summary>
   /// Null becomes empty, and single quotes are doubled so the value fits a SQL literal, e.g.
   /// O'Neil becomes O''Neil.
   /// </summary>
   private static string Quote(string? value)
   {
      return (value ?? string.Empty).Replace("'", "''");
   }

   private static async Task AddWord(string? J, string kj, string k, string eng, string audioFile)
   {
      //create prog if none of this type existing
      string progUnid = kj + "|" + k;
      // Words with the same kanji|kana key share one PROG row.
      if ((await DB.GetProgsWithUnid(progUnid).ConfigureAwait(false)).Count == 0)
      {
         await DB.ExecuteAsync($"INSERT INTO PROG(id, CLOUDUNID) VALUES({progId}, '{Quote(progUnid)}')"); // make prog for word
      }

      List<Prog> progs = await DB.GetProgsWithUnid(progUnid).ConfigureAwait(false);
      // A second matching row makes this throw, which aborts the whole load through Load's catch.
      if (progs.Count != 1)
      {
         throw new Exception("incorrect prog number for " + progUnid);
      }

      Prog prog = progs[0];

      progId++;

      string j = (J == null) ? string.Empty : J;

      // Collapsing doubled quotes first keeps text that was already escaped by the sentence path
      // from being escaped twice, e.g. it''s becomes it's and then it''s again.
      string eng2 = eng.Replace("''", "'").Replace("'", "''");
      try
      {
         await DB.ExecuteAsync($"INSERT INTO W(FIRSTSINGLEKJ, G, J, KJ, K, ENG, PROG, AUDIOFILE) " +
                               $"VALUES(0, 1, '{Quote(j)}', '{Quote(kj)}', '{Quote(k)}', '{eng2}', {prog.id}, '{Quote(audioFile)}')");
      }
      catch (Exception e)
      {
         Console.WriteLine(e);
         throw;
      }
   }

   private static async Task GetAndAddFromServer()
   {
      var allWords = await ServerHelper.GetAllAutoParserWords().ConfigureAwait(false);
      var sents = await ServerHelper.GetAllAutoParsedSents().ConfigureAwait(false);

      List<ForMeData> allData = new();

      allWords?.ForEach(o =>
      {
         allData.Add(new ForMeData { StepID = o.StepID, Word = o });
      });
      sents?.ForEach(o =>
      {
         allData.Add(new ForMeData { StepID = o.StepID, Sent = o });
      });

      // OrderBy is stable, so at equal StepID words stay ahead of sentences.
      allData = allData.OrderBy(o => o.StepID).ToList();

      allData.ForEach(o =>
      {
         if (o.Word != null)
         {
            string kj = FuriganaHelper.KanjiFromFuriganaString(o.Word.J);
            string k = FuriganaHelper.KanaFromFuriganaString(o.Word.J);

            // Entries with kanji but no kana use the kanji as the kana.
            if (string.IsNullOrEmpty(k) && !string.IsNullOrEmpty(kj))
            {
               k = kj;
            }
            Console.WriteLine($"adding word: {kj} - {k} - {o.Word.Eng}");
            // Blocking here keeps the inserts sequential and in StepID order.
            AddWord(o.Word.J, kj, k, o.Word.Eng, o.Word.AudioFile).GetAwaiter().GetResult();
         }
         else if (o.Sent != null)
         {
            string J2 = o.Sent.Js.Replace("_", "");

            string kj2 = FuriganaHelper.KanjiFromFuriganaString(J2);
            string k2 = FuriganaHelper.KanaFromFuriganaString(J2);
            // DeepEng is preferred; Engs is used only when DeepEng is empty, with its underscores
            // removed.
            string eng2 = string.IsNullOrEmpty(o.Sent.DeepEng) ? o.Sent.Engs.Replace("_", "") : o.Sent.DeepEng;

            eng2 = eng2.Replace("'", "''");
            Console.WriteLine($"     adding sent: {kj2} - {k2} - {eng2}");
            AddWord(J2, kj2, k2, eng2, o.Sent.AudioFile).GetAwaiter().GetResult();
         }
      });
   }
}
