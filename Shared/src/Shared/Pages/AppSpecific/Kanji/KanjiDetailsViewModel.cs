/*
 * Backs the kanji details page. The constructor loads, off the UI thread, the kanji's stroke data
 * and every word that uses the kanji, orders the words by level and then by lesson, and hands both
 * to the main thread. When stroke coordinates and relations both exist, the drawing view replaces
 * the plain kanji label. Each word becomes a KanjiReadingRowData whose reading and colour come
 * from the static ReadingForKanji parser of the word's J text. The reset command flips
 * ResetDrawingFlipFlop, so each press raises a change notification whichever value the flag holds.
 */
using System.Windows.Input;
using Shared.Extensions;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.ForMe.KanjiData;

namespace Shared.Pages.AppSpecific.Kanji
{
    public class KanjiDetailsViewModel : ViewModel
    {
        /// <summary>
        /// Colour for a reading in square brackets (an on reading), used only when the reading
        /// belongs to this kanji alone.
        /// </summary>
        private static readonly Color OnReadingColor = Color.FromArgb("#89faab");
        /// <summary>
        /// Colour for a reading in angle brackets (a kun reading), with the same own-reading
        /// condition.
        /// </summary>
        private static readonly Color KunReadingColor = Color.FromArgb("#fa8989");

        /// <summary>
        /// Kept only to open the QA view.
        /// </summary>
        private readonly int jlptLevel;
        private string kanjiChar;
        private string cords;
        private string rels;
        private bool isDrawingViewVisible;
        private bool isKjLabelVisible;
        private bool resetDrawingFlipFlop;

        public RangeObservableCollection<KanjiReadingRowData> RowDatas { get; } = new RangeObservableCollection<KanjiReadingRowData>();

        public KanjiDetailsViewModel(INavigation navigation, int jlptLevel, string kanjiChar) : base(navigation)
        {
            this.jlptLevel = jlptLevel;
            KanjiChar = kanjiChar;
            // The label shows until stroke data is found; without stroke data it stays.
            IsKjLabelVisible = true;

            Task.Run(async () =>
            {
                // Stroke data lives on the kanji's first single-kanji word (W.CORDS / W.RELS).
                var kjWord = await DB.GetWordWithKjData(kanjiChar).ConfigureAwait(false);
                var words = await DB.GetWordsWithKj(kanjiChar).ConfigureAwait(false);
                var groups = await DB.GetAllGroups().ConfigureAwait(false);
                var levels = await DB.GetLevels().ConfigureAwait(false);

                var rows = words
                    .Select(w =>
                    {
                        // A word whose group or level is missing gets null here. It sorts last
                        // through int.MaxValue and shows an empty lesson.
                        var g = groups.FirstOrDefault(o => o.pk == w.G);
                        var l = g == null ? null : levels.FirstOrDefault(o => o.pk == g.l);
                        return new { w, g, l };
                    })
                    .OrderBy(o => o.l?.sortOrder ?? int.MaxValue)
                    .ThenBy(o => o.g?.sortOrder ?? int.MaxValue)
                    .Select(o => new KanjiReadingRowData(o.w, kanjiChar, o.l == null || o.g == null ? "" : $"{o.l.sortOrder}-{o.g.sortOrder}"))
                    .ToList();

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Both strings are needed. With either one empty, the page keeps the plain
                    // label and never shows the drawing.
                    if (kjWord != null && !string.IsNullOrEmpty(kjWord.CORDS) && !string.IsNullOrEmpty(kjWord.RELS))
                    {
                        Cords = kjWord.CORDS;
                        Rels = kjWord.RELS;
                        IsDrawingViewVisible = true;
                        IsKjLabelVisible = false;
                    }

                    RowDatas.AddRange(rows);
                });
            });
        }

        public string KanjiChar
        {
            get => kanjiChar;
            set => Set(ref kanjiChar, value);
        }

        public string Cords
        {
            get => cords;
            set => Set(ref cords, value);
        }

        public string Rels
        {
            get => rels;
            set => Set(ref rels, value);
        }

        public bool IsDrawingViewVisible
        {
            get => isDrawingViewVisible;
            set => Set(ref isDrawingViewVisible, value);
        }

        public bool IsKjLabelVisible
        {
            get => isKjLabelVisible;
            set => Set(ref isKjLabelVisible, value);
        }

        public bool ResetDrawingFlipFlop
        {
            get => resetDrawingFlipFlop;
            set => Set(ref resetDrawingFlipFlop, value);
        }

        // The developer tools (Rels fixer, Kanji QA) show in the ForMe app, in debug builds and in admin mode.
        public bool IsRelsButtonVisible => Global.IsForMe || Global.IsDebug || Global.AdminMode;

        public bool ShowBackButton => true;

        public Color DrwViewBackgroundColor => Theme.ButtonBackgroundColor;

        public ICommand ResetDrawingButtonHit => new Command(() =>
        {
            // Only the change matters: every press flips the value and so notifies the view.
            ResetDrawingFlipFlop = !ResetDrawingFlipFlop;
        });

        public ICommand QAButtonHit => new Command(async () =>
        {
            await Navigation.PushAsync(new KanjiQAView(jlptLevel, KanjiChar), false).ConfigureAwait(false);
        });

        public ICommand RelsButtonHit => new Command(async () =>
        {
            await Navigation.PushAsync(new KanjiRelFixer(Navigation, KanjiChar), false).ConfigureAwait(false);
        });

        // W.J marks readings after the kanji: 今[こん] is an on reading, 食<た>べる a kun reading; a reading after a run
        // of several kanji (今日[きょう], 今日「きょう」) belongs to the whole run and is shown uncoloured.
        public static (string reading, Color color) ReadingForKanji(string j, string kj)
        {
            // A missing j or kj, or a kj that does not occur in j, gives an empty grey reading.
            int index = string.IsNullOrEmpty(j) || string.IsNullOrEmpty(kj) ? -1 : j.IndexOf(kj);
            if (index < 0)
            {
                return ("", Colors.LightGray);
            }

            int pos = index + kj.Length;
            // Skips any kanji that follow kj, so the bracket found belongs to the whole run: for 今
            // in 今日[きょう], pos moves past 日 to the '['.
            while (pos < j.Length && KanaHelper.IsKanji(j[pos]))
            {
                pos++;
            }

            char open = pos < j.Length ? j[pos] : ' ';
            // Four bracket pairs are recognised. Any other character after the run, or the end of
            // the text, means there is no reading.
            char close = open == '[' ? ']' : open == '<' ? '>' : open == '＜' ? '＞' : open == '「' ? '」' : ' ';
            // The closing bracket is searched from just after the opening one; without one, there
            // is no reading.
            int end = close == ' ' ? -1 : j.IndexOf(close, pos + 1);
            if (end < 0)
            {
                return ("", Colors.LightGray);
            }

            // The reading is this kanji's own only if no kanji were skipped after it and no kanji
            // stands directly before it. For example, 日 in 今日[きょう] has 今 before it, so its reading
            // is grey.
            bool ownReading = pos == index + kj.Length && (index == 0 || !KanaHelper.IsKanji(j[index - 1]));
            // Readings in 「」 are always grey. Otherwise '[' gives the on colour, and '<' or '＜'
            // gives the kun colour.
            Color color = !ownReading || open == '「' ? Colors.LightGray : open == '[' ? OnReadingColor : KunReadingColor;
            // Returns the text between the brackets. For 食<た>べる and 食: pos is 1, end is 3, so the
            // substring from 2 of length 1 is た.
            return (j.Substring(pos + 1, end - pos - 1), color);
        }
    }

    // One word that uses the kanji, as KanjiReadingRow shows it.
    public class KanjiReadingRowData
    {
        /// <summary>
        /// Everything the row shows is copied here at construction, and none of it is updated
        /// later.
        /// </summary>
        public KanjiReadingRowData(W w, string kanjiChar, string lesson)
        {
            Kj = w.KJ;
            K = w.KShow;
            Eng = w.ENG;
            Lesson = lesson;
            (Reading, ReadingFontColor) = KanjiDetailsViewModel.ReadingForKanji(w.J, kanjiChar);
        }

        public string Kj { get; }
        public string K { get; }
        public string Eng { get; }
        public string Reading { get; }
        public string Lesson { get; }
        public Color ReadingFontColor { get; }
        public string KanjiFont => Global.KanjiFont;
        public Thickness KanjiMargin => new Thickness(5, 0, 0, 0);
    }
}
