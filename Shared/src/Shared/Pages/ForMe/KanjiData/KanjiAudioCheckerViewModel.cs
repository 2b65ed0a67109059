/*
 * Lists JLPT words whose audio does not yet have a "good" QA mark for both voices, and lets the
 * user play each word and mark it good or needing new audio. The view model reads words from the
 * local DB and the word audio QA records from the server in the background. It keeps each word
 * whose male or female record is not "good" and hands the rows to the UI thread. Each row sends
 * its own QA updates to the server and adjusts the parent's ProgCount, which starts at the number
 * of rows listed.
 */
using Microsoft.Maui.ApplicationModel;
using Shared.Extensions;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Server;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using WebModels;
using Controls = Microsoft.Maui.Controls;

namespace Shared.Pages.ForMe.KanjiData
{

    public class KanjiAudioCheckerViewModel : ViewModel
    {
        public RangeObservableCollection<AudioCheckRowData> KanjiAudioRows { get; } = new();

        public KanjiAudioCheckerViewModel(INavigation navigation) : base(navigation)
        {
            // LoadData runs on a thread-pool task that nobody awaits, so the constructor returns
            // at once and the rows appear later; any exception in it stays inside the discarded
            // task.
            _ = Task.Run(async () => await LoadData());
        }

        private async Task LoadData()
        {
            KanjiAudioRows.Clear();
            List<W> allWords = new();
            await DB.GetAllWordsForJLPTLevel(5).ConfigureAwait(false);
            await DB.GetAllWordsForJLPTLevel(4).ConfigureAwait(false);
            await DB.GetAllWordsForJLPTLevel(3).ConfigureAwait(false);
            await DB.GetAllWordsForJLPTLevel(2).ConfigureAwait(false);
            allWords.AddRange(await DB.GetAllWordsForJLPTLevel(1).ConfigureAwait(false));
            List<KanjiFixer_WordQA> serverWords = await ServerHelper.GetAllWordAudioQAs();
            // outCount caps the check at the first 300 entries of allWords; later words are never
            // compared or listed.
            int outCount = 0;
            List<AudioCheckRowData> rowsToAdd = new List<AudioCheckRowData>();
            allWords.ForEach(o =>
            {
                if (outCount < 300)
                {
                    Console.WriteLine(o.J);
                    // Both sides have 「」 rewritten to [] before the comparison, so a server record
                    // written with either bracket style matches the local J string.
                    var matchingKanjiFixerWord = serverWords.Where(sd => sd.Word.Replace("「", "[").Replace("」", "]") == o.J.Replace("「", "[").Replace("」", "]")).ToList();
                    // A gender counts as cleared only when a record has Data1 exactly "good"; a
                    // missing record or any other Data1 value leaves it false.
                    bool male = matchingKanjiFixerWord.Any(fsd => fsd.QAType == "MaleAudio" && fsd.Data1 == "good");
                    bool female = matchingKanjiFixerWord.Any(fsd => fsd.QAType == "FemaleAudio" && fsd.Data1 == "good");
                    bool maleNeeded = matchingKanjiFixerWord.Any(fsd => fsd.QAType == "MaleAudio" && fsd.Data1 == "need");
                    bool femaleNeeded = matchingKanjiFixerWord.Any(fsd => fsd.QAType == "FemaleAudio" && fsd.Data1 == "need");
                    // A word is listed unless both genders are "good". needed is true when either
                    // gender has a "need" record, and it makes the row show its Need state from
                    // the start.
                    if (!male || !female)
                    {
                        bool needed = maleNeeded || femaleNeeded;
                        rowsToAdd.Add(new AudioCheckRowData(this, o, needed));
                        Console.WriteLine($"AudioGetter.GetAudio(\"{o.K.Replace(".", "")}\", \"/Users/devuser/Desktop/{o.AUDIOFILE}_M.mp3\", \"/Users/devuser/Desktop/{o.AUDIOFILE}_F.mp3\");");
                    }
                    outCount++;
                }
            });
            // The rows are built off the UI thread and added in a single AddRange on the main
            // thread, because a bound collection must be changed there.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                ProgCount = rowsToAdd.Count;
                KanjiAudioRows.AddRange(rowsToAdd);
            });
        }

        private int progCount = 0;

        public int ProgCount
        {
            get => progCount;
            set => Set(ref progCount, value);
        }

        /// <summary>
        /// Rows call this method. Good lowers the count by one and Need raises it by one on every
        /// press, without checking the row's earlier state.
        /// </summary>
        public void AddToCount(int countDiff)
        {
            ProgCount += countDiff;
        }
    }

    /// <summary>
    /// One bound row per listed word; it keeps the parent view model only to adjust its ProgCount.
    /// </summary>
    public class AudioCheckRowData : INotifyPropertyChanged
    {
        private KanjiAudioCheckerViewModel parent;

        public W W { get; }
        public string Kj { get; }
        public string Kana { get; }
        /// <summary>
        /// These setters raise no change event; StatusChanged is what makes bindings read them
        /// again.
        /// </summary>
        public bool IsGoodVisible { get; set; }
        public bool IsNeedVisible { get; set; }

        public AudioCheckRowData(KanjiAudioCheckerViewModel parent, W w, bool isNeed)
        {
            this.parent = parent;
            W = w;
            Kj = W.J;
            Kana = W.K;
            IsNeedVisible = isNeed;
        }

        /// <summary>
        /// Plays the word's audio file in the voice gender chosen in the local settings; each read
        /// of this property creates a new Command.
        /// </summary>
        public ICommand PlayButtonHit =>
            new Command(() =>
            {
                Console.WriteLine($"Playing audio for word: {W.J} : {W.K} : {W.AUDIOFILE}");
                Global.PlayWithGenderOverride(W.AUDIOFILE, DB.GetSettings().VOICEGENDER);
            });

        public ICommand GoodButtonHit =>
            new Command(() =>
            {
                parent.AddToCount(-1);
                // Marks both genders good with empty Data2 and Data3; the server calls are not
                // awaited.
                UpdateGoodNeedQAValue(true, KanjiQAHelper.MaleAudioQAType, "", "");
                UpdateGoodNeedQAValue(true, KanjiQAHelper.FemaleAudioQAType, "", "");
                IsGoodVisible = true;
                IsNeedVisible = false;
                StatusChanged();
            });

        public ICommand NeedButtonHit =>
            new Command(() =>
            {
                parent.AddToCount(1);
                // A "need" record carries the kana with its dots removed and the word's PK as a
                // five-character ID, so PK 42 gives "00042".
                UpdateGoodNeedQAValue(false, KanjiQAHelper.MaleAudioQAType, W.K.Replace(".", ""), Get5CharID());
                UpdateGoodNeedQAValue(false, KanjiQAHelper.FemaleAudioQAType, W.K.Replace(".", ""), Get5CharID());
                IsGoodVisible = false;
                IsNeedVisible = true;
                StatusChanged();
            });

        private void UpdateGoodNeedQAValue(bool good, string qaType, string data2, string data3)
        {
            string outData = good ? "good" : "need";
            _ = ServerHelper
                .AddOrUpdateWordQA(new KanjiFixer_WordQA() { Word = W.J, QAType = qaType, Data1 = outData, Data2 = data2, Data3 = data3 });
        }

        /// <summary>
        /// Pads the PK with leading zeros to five characters. A PK of six or more digits makes the
        /// Substring length negative, which throws ArgumentOutOfRangeException.
        /// </summary>
        private string Get5CharID()
        {
            string paddedString = "00000";
            string pkString = W.PK.ToString();
            string outValue = paddedString.Substring(0, 5 - pkString.Length) + pkString;
            return outValue;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void StatusChanged()
        {
            // A null property name tells bindings that every property may have changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

    }
}
