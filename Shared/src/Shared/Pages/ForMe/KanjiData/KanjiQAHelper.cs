/*
 * Runs quality checks on kanji and their words and sorts the problems into red, orange and green
 * text, from which a QA level from 0 to 3 follows. RunQAForKj combines the kanji's server record,
 * a reading check over the words returned by DB.GetWordsWithKj, and per-word checks from
 * RunQAForWord, then writes the level back to the server. The reading check strips each known on
 * and kun reading of the kanji from a word's marked-up J text. If the kanji is still left,
 * CheckIfUnknownWordHasMatchingReadings tries splits of the word's kana into on readings and
 * prints DB update lines for the splits it finds.
 */
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebModels;

namespace Shared.Pages.ForMe.KanjiData;

/// <summary>
/// One candidate split of a word while matching its kana to its kanji: what is still left to match,
/// plus the marked-up J and the dotted kana built so far.
/// </summary>
public class ReadingParseData
{
    public ReadingParseData(string initialKj, string initialK)
    {
        this.RemainingKj = initialKj;
        this.RemainingK = initialK;
    }

    /// <summary>
    /// This copy is used for branching. Valid and Done are not copied, so every copy starts with
    /// Done set to false.
    /// </summary>
    public ReadingParseData(ReadingParseData readingParseData)
    {
        this.OutJ = readingParseData.OutJ;
        this.OutKana = readingParseData.OutKana;
        this.RemainingKj = readingParseData.RemainingKj;
        this.RemainingK = readingParseData.RemainingK;
    }

    /// <summary>
    /// Consumes the first character of RemainingKj, whatever kj is, and as many kana as the reading
    /// has. Example: from "学生" and "がくせい", AddReading("学", "がく") leaves "生" and "せい", with OutJ
    /// "学[がく]" and OutKana "がく"; a second step with "生" and "せい" gives "学[がく]生[せい]" and "がく.せい".
    /// </summary>
    public void AddReading(string kj, string reading)
    {
        this.RemainingKj = this.RemainingKj.Length > 1 ? this.RemainingKj.Substring(1) : "";
        // When the reading is as long as or longer than the kana left, RemainingK becomes empty
        // instead of Substring being called past its end.
        this.RemainingK = this.RemainingK.Length > reading.Length ? this.RemainingK.Substring(reading.Length) : "";
        this.OutJ += kj + "[" + reading + "]";
        this.OutKana += this.OutKana.Length == 0 ? reading : "." + reading;
    }

    public string RemainingKj;
    public string RemainingK;
    public string OutJ = "";
    public string OutKana = "";
    public bool Valid;
    public bool Done;
}

public class KanjiQAResults
{
    public string GreenErrors;
    public string OrangeErrors;
    public string RedErrors;

    public int QALevel = 0;

    /// <summary>
    /// The QALevel is 0 when any red error exists, 1 when there are orange errors but no red, 2
    /// when there are only green errors, and 3 when all three are empty.
    /// </summary>
    public KanjiQAResults(string greenErrors, string orangeErrors, string redErrors)
    {
        GreenErrors = greenErrors;
        OrangeErrors = orangeErrors;
        RedErrors = redErrors;

        if (String.IsNullOrEmpty(RedErrors) && !String.IsNullOrEmpty(OrangeErrors))
        {
            this.QALevel = 1;
        }
        if (String.IsNullOrEmpty(RedErrors) && String.IsNullOrEmpty(OrangeErrors) && !String.IsNullOrEmpty(GreenErrors))
        {
            this.QALevel = 2;
        }
        if (String.IsNullOrEmpty(RedErrors) && String.IsNullOrEmpty(OrangeErrors) && String.IsNullOrEmpty(GreenErrors))
        {
            this.QALevel = 3;
        }
    }
}



public static class KanjiQAHelper
{
    public const string MaleAudioQAType = "MaleAudio";
    public const string FemaleAudioQAType = "FemaleAudio";
    public const string DefinitionVerifiedQAType = "DefinitionVerified";
    public const string SpecialTypeVerifiedQAType = "SpecialTypeVerified";

    /// <summary>
    /// Checks one word against its server QA records, which are fetched by J; for each QA type only
    /// the first matching record counts.
    /// </summary>
    public static async Task<KanjiQAResults> RunQAForWord(W w)
    {
        string greenErrors = "";
        string orangeErrors = "";
        string redErrors = "";

        var existingData = await ServerHelper.GetQAForWord(w.J).ConfigureAwait(false);

        {
            var serverData = existingData.Where(o => o.QAType == MaleAudioQAType).FirstOrDefault();
            // A missing record is an orange error, and a record with null Data1 or Data1 "need" is
            // a red error; any other Data1 value, such as "good", passes.
            if (serverData == null)
            {
                orangeErrors = orangeErrors + w.KJ + " - male audio not verified\n";
            }
            else if (serverData.Data1 == null)
            {
                redErrors = redErrors + w.KJ + " - male audio status not selected\n";
            }
            else if (serverData.Data1 == "need")
            {
                redErrors = redErrors + w.KJ + " - male audio needed\n";
            }
        }

        {
            var serverData = existingData.Where(o => o.QAType == FemaleAudioQAType).FirstOrDefault();
            if (serverData == null)
            {
                orangeErrors = orangeErrors + w.KJ + " - female audio not verified\n";
            }
            else if (serverData.Data1 == null)
            {
                redErrors = redErrors + w.KJ + " - female audio status not selected\n";
            }
            else if (serverData.Data1 == "need")
            {
                redErrors = redErrors + w.KJ + " - female audio needed\n";
            }
        }

        {
            var serverData = existingData.Where(o => o.QAType == DefinitionVerifiedQAType).FirstOrDefault();
            
            //skip verification if submitted data is "need" and with same def
            if (serverData != null && serverData.Data1 == "need" && w.ENG == serverData.Data2)
            {
            }
            else
            {
                // Apart from the skip above, only Data1 "good" passes; a "need" record whose Data2
                // differs from the current English text still gives an orange error.
                if (serverData == null || serverData.Data1 != "good")
                {
                    orangeErrors = orangeErrors + $"{w.KJ}:{w.K} ({w.ENG})" + " - definition not verified\n";
                }
            }
        }

        {
            var serverData = existingData.Where(o => o.QAType == SpecialTypeVerifiedQAType).FirstOrDefault();
            //skip verification if submitted data is "need" and with same def
            if (serverData != null && serverData.Data1 == "need" && w.SUBTYPE == serverData.Data2)
            {
            }
            else
            {
                if (serverData == null || serverData.Data1 != "good")
                {
                    orangeErrors = orangeErrors + w.KJ + " - special types not verified\n";
                }
            }
        }

        // This green line is added for every word, so a word's own result never reaches QALevel 3,
        // and a kanji with any unlocked words stays at level 2 or lower.
        greenErrors = greenErrors + w.KJ + " - no similar definitions not verified\n";

        return new KanjiQAResults(greenErrors, orangeErrors, redErrors);
    }

    /// <summary>
    /// Checks one kanji and stores the resulting QALevel on its server record.
    /// </summary>
    public static async Task<KanjiQAResults> RunQAForKj(string kj)
    {
        Console.WriteLine(kj);
        if (string.IsNullOrEmpty(kj))
        {
            // Empty input gives three empty strings, which means QALevel 3, and nothing is written
            // to the server.
            return new KanjiQAResults("", "", "");
        }

        string greenErrors = "";
        string orangeErrors = "";
        string redErrors = "";

        try
        {

            W firstWordForKj = await DB.GetFirstSingleKjWithKj(kj).ConfigureAwait(false);
            KanjiFixer_Kanji serverData = await ServerHelper.GetKanjiFixer_Kanji(kj).ConfigureAwait(false);
            // When the server record can't be read, the result holds only this red message
            // (QALevel 0) and the server is not updated.
            if (serverData == null)
            {
                redErrors = "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!\nSERVER DATA NULL (not internet or server down?)\n!!!!!!!!!!!!!!!!!!!!!!!!!!!!!";
                return new KanjiQAResults("", "", redErrors);
            }

            List<string> readingErrors = new List<string>();

            {
                if (string.IsNullOrEmpty(serverData.Rels))
                {
                    redErrors = redErrors + "No rels data\n";
                }

                // Cords count as present if either the local first word or the server record has
                // them.
                if (string.IsNullOrEmpty(firstWordForKj.CORDS) && string.IsNullOrEmpty(serverData.Cords))
                {
                    redErrors = redErrors + "No cords data\n";
                }

                // Each verification flag at 0 adds a red error, so any step that has not been
                // verified forces QALevel 0.
                if (serverData.StrokeOrderVerified == 0)
                {
                    redErrors = redErrors + "stroke order not verified\n";
                }

                if (serverData.RelsVerified == 0)
                {
                    redErrors = redErrors + "rels not verified\n";
                }

                if (serverData.LevelsVerified == 0)
                {
                    redErrors = redErrors + "levels not verified\n";
                }

                if (serverData.WritingVerified == 0)
                {
                    redErrors = redErrors + "writing not verified\n";
                }

                // Reading problems are only green errors; an exception here is written into
                // greenErrors instead of ending the whole check.
                try
                {
                    readingErrors = await KanjiQAHelper.VerifyAllWordReadingsAreValid(serverData).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    greenErrors = greenErrors + $"Reading parse ex: {ex}";
                }

                if (readingErrors.Count > 0)
                {
                    readingErrors.ForEach(o =>
                    {
                        greenErrors = greenErrors + o + "\n";
                    });
                }


                {
                    var unlockedWords = Global.KanjiWordHelper.UnlockedWordsForKj(kj);
                    unlockedWords.ForEach(w =>
                    {
                        // The QA for each unlocked word is blocked on in turn, and its three error
                        // texts are appended to the kanji's.
                        var results = RunQAForWord(w).GetAwaiter().GetResult();
                        greenErrors += results.GreenErrors;
                        orangeErrors += results.OrangeErrors;
                        redErrors += results.RedErrors;
                    });
                }

                var returnResults = new KanjiQAResults(greenErrors, orangeErrors, redErrors);

                // The record is fetched again, and only QALevel is set on that fresh copy before
                // it is saved; a null from this second read throws, and the outer catch handles
                // it.
                KanjiFixer_Kanji updatedData = await ServerHelper.GetKanjiFixer_Kanji(kj).ConfigureAwait(false);
                updatedData.QALevel = returnResults.QALevel;
                await ServerHelper.UpdateKanjiFixer_Kanji(updatedData).ConfigureAwait(false);

                return returnResults;
            }
        }
        catch (Exception ex)
        {
            // Any exception returns three empty strings, which reads as QALevel 3, and leaves the
            // server record unchanged.
            return new KanjiQAResults("", "", "");
        }
    }
    
    /// <summary>
    /// Returns one message for each word from DB.GetWordsWithKj that has no markup or has a reading
    /// that is not explained; when Ons or Kuns is null, nothing is checked.
    /// </summary>
    public static async Task<List<string>> VerifyAllWordReadingsAreValid(KanjiFixer_Kanji serverData)
    {
        List<string> returnErrors = new();
        if (serverData.Ons == null || serverData.Kuns == null)
        {
            return returnErrors;
        }
        var allWords = await DB.GetWordsWithKj(serverData.Kj).ConfigureAwait(false);
        allWords.ForEach(o =>
        {
            // A J string with none of the three markup forms can't be checked, so it gets its own
            // message and is skipped.
            if (!o.J.Contains("[") && !o.J.Contains("<") && !o.J.Contains("「"))
            {
                returnErrors.Add($"J data for word: {o.J} doesn't have [], <> or 「」");
                return;
            }
            string errorString = KanjiQAHelper.DoesWordHaveValidReadingForKj(o, serverData);
            if (!String.IsNullOrEmpty(errorString))
            {
                returnErrors.Add(errorString);
            }
        });
        return returnErrors;
    }

    /// <summary>
    /// Removes from the word's J every marked occurrence of the kanji that a known reading
    /// explains, and reports the word if the kanji still appears. Jukujikun strings are stripped
    /// first, then each on reading in the form kj[reading], then each kun reading through
    /// RemoveValidKunRequirement.
    /// </summary>
    public static string DoesWordHaveValidReadingForKj(W w, KanjiFixer_Kanji serverData)
    {
        string returnError = "";
        string kj = serverData.Kj;
        string j = w.J;
        if (serverData.Jukujikun != null)
        {
            serverData.Jukujikun.Split("、").ToList().ForEach(o =>
            {
                j = j.Replace(o, "");
            });
        }
        serverData.Ons.Split("、").ToList().ForEach(o =>
        {
            if (!string.IsNullOrEmpty(o))
            {
                string newReq = KanjiQAHelper.NormalizeOnRequirement(o);
                // The small-tsu form of an on reading is also accepted: ガク becomes がく, and both
                // 学[がく] and 学[がっ] are removed.
                string positionTenseOldReq = newReq.Substring(0, newReq.Length - 1) + "っ";

                j = j.Replace(kj + "[" + newReq + "]", "").Replace(kj + "[" + positionTenseOldReq + "]", "");
            }
        });
        serverData.Kuns.Split("、").ToList().ForEach(o =>
        {
            j = KanjiQAHelper.RemoveValidKunRequirement(kj, j, o);
        });
        // Any kanji character still in j means that at least one occurrence had no matching
        // reading.
        if (j.Contains(kj))
        {
            // Next the kana is split into on readings; each split found becomes a suggested
            // DB.UpdateWordJAndK line, which is appended to the error and printed.
            var outReadingParseData = KanjiQAHelper.CheckIfUnknownWordHasMatchingReadings(w.J, w.KJ, w.K);
            if (outReadingParseData.Count == 0)
            {
                returnError = $"Readings not found for {w.J} - {w.KJ} - {w.K}";
            }
            else
            {
                returnError = $"Readings not found for {w.J} - {w.KJ} - {w.K}  =====";
                outReadingParseData.ForEach(mr =>
                {
                    string translatedString = $"\t\t\t            await DB.UpdateWordJAndK(\"{w.J}\", \"{mr.OutJ}\", \"{mr.OutKana}\").ConfigureAwait(false);";
                    returnError = returnError + "\n" + translatedString;
                    Console.WriteLine(translatedString);
                });
            }
        }

        return returnError;
    }

    /// <summary>
    /// Breadth search over splits of k across the characters of kj, starting from one state with
    /// nothing matched. Each round replaces every state with the states that match its next
    /// character. A state with no match is dropped, and a finished state is carried over with Done
    /// set. The loop stops when every state is done or none is left, so the result holds only
    /// complete splits and is empty when none exists.
    /// </summary>
    public static List<ReadingParseData> CheckIfUnknownWordHasMatchingReadings(string j, string kj, string k)
    {
        List<ReadingParseData> outWords = new List<ReadingParseData>
        {
            new ReadingParseData(kj, k)
        };

        while (outWords.Any(o => !o.Done))
        {
            var newData = new List<ReadingParseData>();
            outWords.ForEach(o =>
            {
                List<ReadingParseData> thisWord = KanjiQAHelper.CheckIfKanjiReadingsMatchNextChars(o).GetAwaiter().GetResult();
                // null means the state had no characters left and is now Done, so it is kept
                // unchanged.
                if (thisWord == null)
                {
                    newData.Add(o);
                }
                else
                {
                    newData.AddRange(thisWord);
                }
            });
            outWords = newData;
        }
        return outWords;
    }

    /// <summary>
    /// Tries each on reading of the first remaining character, in hiragana, as a prefix of the
    /// remaining kana, and returns one copied state for each match; only on readings are tried,
    /// never kun readings.
    /// </summary>
    public static async Task<List<ReadingParseData>> CheckIfKanjiReadingsMatchNextChars(ReadingParseData inData)
    {
        // Returning null instead of an empty list marks this state as finished rather than failed.
        if (inData.RemainingKj.Length == 0)
        {
            inData.Done = true;
            return null;
        }
        List<ReadingParseData> readingParseDatas = new List<ReadingParseData>();
        string thisKanji = inData.RemainingKj.Substring(0, 1);
        var serverData = await ServerHelper.GetKanjiFixer_Kanji(thisKanji).ConfigureAwait(false);
        serverData.Ons.Split("、").ToList().ForEach(o =>
        {
            string converted = KanaHelper.ConvertKataToHira(o);
            if (inData.RemainingK.StartsWith(converted))
            {
                ReadingParseData thisReadingParseData = new ReadingParseData(inData);
                thisReadingParseData.AddReading(thisKanji, converted);
                readingParseDatas.Add(thisReadingParseData);
            }
        });

        return readingParseDatas;
    }

    /// <summary>
    /// Trims spaces and turns a katakana on reading into hiragana, the form it is compared against
    /// inside the J markup.
    /// </summary>
    private static string NormalizeOnRequirement(string inOn)
    {
        return KanaHelper.ConvertKataToHira(inOn.Trim());
    }

    /// <summary>
    /// Removes from j every occurrence of the kanji that the kun reading req explains, using the
    /// angle-bracket markup, and returns what is left.
    /// </summary>
    private static string RemoveValidKunRequirement(string kjChar, string j, string req)
    {
        req = req.Trim();

        //hack around words like さら-に (sarani)
        string reqWithKj;
        if (req.Contains(".")) //for suru duru like する
        {
            // A dotted kun splits into a bracketed stem and trailing okurigana, so for kanji 食 the
            // reading "た.べる" removes "食<た>べる".
            string firstPart = req.Substring(0, req.IndexOf("."));
            string lastPart = req.Substring(req.IndexOf(".") + 1);
            string replacementJRequirement = $"{kjChar}<{firstPart}>{lastPart}";
            j = j.Replace(replacementJRequirement, string.Empty);
        }
        if (req.EndsWith("-"))
        {
            // A trailing "-" lets the reading match only at the start of j; with 更 and "さら-", the
            // J string "更<さら>に" becomes "に".
            string jRequirement = kjChar + "<" + req.Replace("-", "") + ">";
            if (j.StartsWith(jRequirement))
            {
                j = j.Substring(jRequirement.Length);
            }
        }
        if (req.StartsWith("-"))
        {
            // A leading "-" lets the reading match only at the end of j.
            string jRequirement = kjChar + "<" + req.Replace("-", "") + ">";
            if (j.EndsWith(jRequirement))
            {
                j = j.Substring(0, j.Length - jRequirement.Length);
            }
        }
        reqWithKj = kjChar + "<" + req + ">";

        //normal position with kanji
        j = j.Replace(reqWithKj, string.Empty);

        //te form trimming
        reqWithKj = kjChar + "<" + req + "っ>";
        j = j.Replace(reqWithKj, string.Empty);

        return j;
    }
}
