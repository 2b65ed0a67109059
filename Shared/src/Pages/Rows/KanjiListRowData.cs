/*
 * Backs one row of the kanji grid, for either the phone or the tablet grid page. The row holds
 * fixed arrays of twenty slots, filled once in the constructor; a null slot hides its button. In
 * custom review mode, a tap toggles the slot's selection, passes the kanji to the owning grid view
 * model and refreshes that button's colors and the add/remove text. Otherwise a tap asks the grid
 * view model to open the kanji's details.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Shared.Model.SqlEntities;
using Shared.Pages.AppSpecific.Kanji;

namespace Shared.Pages.Rows;

// One row of the kanji grid: a JLPT title row, or up to 8 (phone) / 20 (tablet) kanji buttons.
public class KanjiListRowData : ViewModelBase
{
    /// <summary>
    /// Size of every slot array; the constructors copy at most this many kanji and drop the rest.
    /// </summary>
    private const int MaxButtons = 20;

    /// <summary>
    /// For a kanji row, exactly one of these two is set, by whichever public constructor was used.
    /// Both stay null for a title row.
    /// </summary>
    private readonly KanjiGridPageViewModel gridViewModel;
    private readonly KanjiTabletGridPageViewModel tabletGridViewModel;
    private readonly int jlptLevel;
    private readonly bool isCustomReviewMode;
    /// <summary>
    /// Parallel arrays indexed by slot: the kanji (null for an empty slot), whether it is in the
    /// course, whether it is learned, and whether it is selected for custom review.
    /// </summary>
    private readonly string[] kanjis = new string[MaxButtons];
    private readonly bool[] inCourse = new bool[MaxButtons];
    private readonly bool[] learned = new bool[MaxButtons];
    private readonly bool[] selected = new bool[MaxButtons];

    /// <summary>
    /// A title row: every kanji slot stays null, so all buttons are hidden and only the title
    /// shows.
    /// </summary>
    public KanjiListRowData(string title)
    {
        Title = title;
    }

    public KanjiListRowData(KanjiGridPageViewModel vm, int jlptLevel, List<string> kanjis, List<W> firstSingleKjWords, List<Prog> learnedProgs, bool isCustomReviewMode)
        : this(jlptLevel, kanjis, firstSingleKjWords, learnedProgs, isCustomReviewMode)
    {
        gridViewModel = vm;
    }

    public KanjiListRowData(KanjiTabletGridPageViewModel vm, int jlptLevel, List<string> kanjis, List<W> firstSingleKjWords, List<Prog> learnedProgs, bool isCustomReviewMode)
        : this(jlptLevel, kanjis, firstSingleKjWords, learnedProgs, isCustomReviewMode)
    {
        tabletGridViewModel = vm;
    }

    /// <summary>
    /// kanjis must not be null. firstSingleKjWords and learnedProgs may be null, in which case
    /// every slot is marked not in course and not learned.
    /// </summary>
    private KanjiListRowData(int jlptLevel, List<string> kanjis, List<W> firstSingleKjWords, List<Prog> learnedProgs, bool isCustomReviewMode)
    {
        this.jlptLevel = jlptLevel;
        this.isCustomReviewMode = isCustomReviewMode;

        for (int i = 0; i < Math.Min(kanjis.Count, MaxButtons); i++)
        {
            string kj = kanjis[i];
            this.kanjis[i] = kj;
            // These are substring tests: kanji "b" counts as in the course if any word's KJ is,
            // say, "abc". Each test scans the whole list, once for every slot.
            inCourse[i] = firstSingleKjWords != null && firstSingleKjWords.Any(o => o.KJ != null && o.KJ.Contains(kj));
            learned[i] = learnedProgs != null && learnedProgs.Any(o => o.CLOUDUNID != null && o.CLOUDUNID.Contains(kj));
        }
    }

    public string Title { get; }
    public bool IsTitleVisible => Title != null;

    public string KanjiFont => Global.KanjiFont;
    public string EnglishFont => Global.EnglishFont;

    /// <summary>
    /// Shown only in custom review mode and only when slot 0 holds a kanji; slots fill from 0
    /// upward, so an empty slot 0 means an empty row.
    /// </summary>
    public bool AllButtonVisible => isCustomReviewMode && KanjiAt(0) != null;
    /// <summary>
    /// Shows "-" when every kanji in the row is selected and "+" otherwise, including for a row
    /// with no kanji.
    /// </summary>
    public string AddSubText => AllSelected() ? "-" : "+";

    public ICommand AllButtonHit => new Command(() =>
    {
        // Aims for the opposite of the current all-selected state and flips only the slots that
        // differ, through ButtonHit so the grid view model hears each change. For example, with
        // three kanji and one selected, select is true and the two unselected slots toggle; with
        // all three selected, all three toggle off.
        bool select = !AllSelected();
        for (int i = 0; i < MaxButtons; i++)
        {
            if (kanjis[i] != null && selected[i] != select)
            {
                ButtonHit(i);
            }
        }
    });

    /// <summary>
    /// ButtonN reads slot N-1. ButtonHit builds these property names from the slot index to raise
    /// change notices, so renaming them would stop the buttons from refreshing.
    /// </summary>
    public string Button1Title => KanjiAt(0);
    public Color Button1Color => TextColorAt(0);
    public Color Button1BackgroundColor => BackgroundColorAt(0);
    public Color Button1BorderColor => BorderColorAt(0);
    public bool Button1Visible => KanjiAt(0) != null;
    /// <summary>
    /// Each read builds a new Command; a hit on an empty slot returns early in ButtonHit.
    /// </summary>
    public ICommand Button1Hit => new Command(() => ButtonHit(0));

    public string Button2Title => KanjiAt(1);
    public Color Button2Color => TextColorAt(1);
    public Color Button2BackgroundColor => BackgroundColorAt(1);
    public Color Button2BorderColor => BorderColorAt(1);
    public bool Button2Visible => KanjiAt(1) != null;
    public ICommand Button2Hit => new Command(() => ButtonHit(1));

    public string Button3Title => KanjiAt(2);
    public Color Button3Color => TextColorAt(2);
    public Color Button3BackgroundColor => BackgroundColorAt(2);
    public Color Button3BorderColor => BorderColorAt(2);
    public bool Button3Visible => KanjiAt(2) != null;
    public ICommand Button3Hit => new Command(() => ButtonHit(2));

    public string Button4Title => KanjiAt(3);
    public Color Button4Color => TextColorAt(3);
    public Color Button4BackgroundColor => BackgroundColorAt(3);
    public Color Button4BorderColor => BorderColorAt(3);
    public bool Button4Visible => KanjiAt(3) != null;
    public ICommand Button4Hit => new Command(() => ButtonHit(3));

    public string Button5Title => KanjiAt(4);
    public Color Button5Color => TextColorAt(4);
    public Color Button5BackgroundColor => BackgroundColorAt(4);
    public Color Button5BorderColor => BorderColorAt(4);
    public bool Button5Visible => KanjiAt(4) != null;
    public ICommand Button5Hit => new Command(() => ButtonHit(4));

    public string Button6Title => KanjiAt(5);
    public Color Button6Color => TextColorAt(5);
    public Color Button6BackgroundColor => BackgroundColorAt(5);
    public Color Button6BorderColor => BorderColorAt(5);
    public bool Button6Visible => KanjiAt(5) != null;
    public ICommand Button6Hit => new Command(() => ButtonHit(5));

    public string Button7Title => KanjiAt(6);
    public Color Button7Color => TextColorAt(6);
    public Color Button7BackgroundColor => BackgroundColorAt(6);
    public Color Button7BorderColor => BorderColorAt(6);
    public bool Button7Visible => KanjiAt(6) != null;
    public ICommand Button7Hit => new Command(() => ButtonHit(6));

    public string Button8Title => KanjiAt(7);
    public Color Button8Color => TextColorAt(7);
    public Color Button8BackgroundColor => BackgroundColorAt(7);
    public Color Button8BorderColor => BorderColorAt(7);
    public bool Button8Visible => KanjiAt(7) != null;
    public ICommand Button8Hit => new Command(() => ButtonHit(7));

    public string Button9Title => KanjiAt(8);
    public Color Button9Color => TextColorAt(8);
    public Color Button9BackgroundColor => BackgroundColorAt(8);
    public Color Button9BorderColor => BorderColorAt(8);
    public bool Button9Visible => KanjiAt(8) != null;
    public ICommand Button9Hit => new Command(() => ButtonHit(8));

    public string Button10Title => KanjiAt(9);
    public Color Button10Color => TextColorAt(9);
    public Color Button10BackgroundColor => BackgroundColorAt(9);
    public Color Button10BorderColor => BorderColorAt(9);
    public bool Button10Visible => KanjiAt(9) != null;
    public ICommand Button10Hit => new Command(() => ButtonHit(9));

    public string Button11Title => KanjiAt(10);
    public Color Button11Color => TextColorAt(10);
    public Color Button11BackgroundColor => BackgroundColorAt(10);
    public Color Button11BorderColor => BorderColorAt(10);
    public bool Button11Visible => KanjiAt(10) != null;
    public ICommand Button11Hit => new Command(() => ButtonHit(10));

    public string Button12Title => KanjiAt(11);
    public Color Button12Color => TextColorAt(11);
    public Color Button12BackgroundColor => BackgroundColorAt(11);
    public Color Button12BorderColor => BorderColorAt(11);
    public bool Button12Visible => KanjiAt(11) != null;
    public ICommand Button12Hit => new Command(() => ButtonHit(11));

    public string Button13Title => KanjiAt(12);
    public Color Button13Color => TextColorAt(12);
    public Color Button13BackgroundColor => BackgroundColorAt(12);
    public Color Button13BorderColor => BorderColorAt(12);
    public bool Button13Visible => KanjiAt(12) != null;
    public ICommand Button13Hit => new Command(() => ButtonHit(12));

    public string Button14Title => KanjiAt(13);
    public Color Button14Color => TextColorAt(13);
    public Color Button14BackgroundColor => BackgroundColorAt(13);
    public Color Button14BorderColor => BorderColorAt(13);
    public bool Button14Visible => KanjiAt(13) != null;
    public ICommand Button14Hit => new Command(() => ButtonHit(13));

    public string Button15Title => KanjiAt(14);
    public Color Button15Color => TextColorAt(14);
    public Color Button15BackgroundColor => BackgroundColorAt(14);
    public Color Button15BorderColor => BorderColorAt(14);
    public bool Button15Visible => KanjiAt(14) != null;
    public ICommand Button15Hit => new Command(() => ButtonHit(14));

    public string Button16Title => KanjiAt(15);
    public Color Button16Color => TextColorAt(15);
    public Color Button16BackgroundColor => BackgroundColorAt(15);
    public Color Button16BorderColor => BorderColorAt(15);
    public bool Button16Visible => KanjiAt(15) != null;
    public ICommand Button16Hit => new Command(() => ButtonHit(15));

    public string Button17Title => KanjiAt(16);
    public Color Button17Color => TextColorAt(16);
    public Color Button17BackgroundColor => BackgroundColorAt(16);
    public Color Button17BorderColor => BorderColorAt(16);
    public bool Button17Visible => KanjiAt(16) != null;
    public ICommand Button17Hit => new Command(() => ButtonHit(16));

    public string Button18Title => KanjiAt(17);
    public Color Button18Color => TextColorAt(17);
    public Color Button18BackgroundColor => BackgroundColorAt(17);
    public Color Button18BorderColor => BorderColorAt(17);
    public bool Button18Visible => KanjiAt(17) != null;
    public ICommand Button18Hit => new Command(() => ButtonHit(17));

    public string Button19Title => KanjiAt(18);
    public Color Button19Color => TextColorAt(18);
    public Color Button19BackgroundColor => BackgroundColorAt(18);
    public Color Button19BorderColor => BorderColorAt(18);
    public bool Button19Visible => KanjiAt(18) != null;
    public ICommand Button19Hit => new Command(() => ButtonHit(18));

    public string Button20Title => KanjiAt(19);
    public Color Button20Color => TextColorAt(19);
    public Color Button20BackgroundColor => BackgroundColorAt(19);
    public Color Button20BorderColor => BorderColorAt(19);
    public bool Button20Visible => KanjiAt(19) != null;
    public ICommand Button20Hit => new Command(() => ButtonHit(19));

    private string KanjiAt(int i)
    {
        return kanjis[i];
    }

    /// <summary>
    /// True only if the row has at least one kanji and every non-null slot is selected. Empty slots
    /// are ignored, and a row with no kanji gives false.
    /// </summary>
    private bool AllSelected()
    {
        bool anyKanji = false;
        for (int i = 0; i < MaxButtons; i++)
        {
            if (kanjis[i] != null)
            {
                anyKanji = true;
                if (!selected[i])
                {
                    return false;
                }
            }
        }

        return anyKanji;
    }

    /// <summary>
    /// White for a kanji that is in the course or learned, light slate gray otherwise. Selection
    /// does not affect it, so ButtonHit raises no notice for the text color.
    /// </summary>
    private Color TextColorAt(int i)
    {
        return inCourse[i] || learned[i] ? Colors.White : Colors.LightSlateGray;
    }

    /// <summary>
    /// Selection takes precedence: a selected slot is orange, a learned one gets the theme's button
    /// background, and any other slot is transparent.
    /// </summary>
    private Color BackgroundColorAt(int i)
    {
        if (selected[i])
        {
            return Theme.FlatOrange;
        }

        return learned[i] ? Theme.ButtonBackgroundColor : Colors.Transparent;
    }

    /// <summary>
    /// The order is selected, then learned, then in course. For example, an unselected kanji that
    /// is both learned and in the course gets the green border, not the button background color.
    /// </summary>
    private Color BorderColorAt(int i)
    {
        if (selected[i])
        {
            return Theme.FlatOrange;
        }

        if (learned[i])
        {
            return Theme.FlatGreen;
        }

        return inCourse[i] ? Theme.ButtonBackgroundColor : Colors.Transparent;
    }

    // Custom review: toggle the kanji in the review selection; otherwise open its details.
    private void ButtonHit(int i)
    {
        string kj = kanjis[i];
        if (kj == null)
        {
            return;
        }

        // The row keeps its own selected flags and also passes the kanji to KanjiButtonHit each
        // time a flag flips.
        if (isCustomReviewMode)
        {
            selected[i] = !selected[i];
            gridViewModel?.KanjiButtonHit(kj);
            tabletGridViewModel?.KanjiButtonHit(kj);

            // Turns the slot index into a button number: slot 4 refreshes Button5BackgroundColor
            // and Button5BorderColor. AddSubText is refreshed because the all-selected state may
            // have changed.
            int n = i + 1;
            RaisePropertyChanged($"Button{n}BackgroundColor");
            RaisePropertyChanged($"Button{n}BorderColor");
            RaisePropertyChanged(nameof(AddSubText));
            return;
        }

        // Outside custom review, a tap opens the kanji's details; only the tablet call also takes
        // the row's JLPT level.
        gridViewModel?.PushKanjiDetailsFireAndForget(kj);
        tabletGridViewModel?.PushKanjiDetailsFireAndForget(jlptLevel, kj);
    }
}
