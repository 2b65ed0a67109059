/*
 * Drives a page for checking one kanji. It loads the kanji's verification flags from the server
 * and its stroke data from the local database, then shows one detail panel at a time (QA results,
 * strokes, drawing, unlocked words) or opens other pages. On construction a background task
 * fetches the server record and the first single-kanji database entry, and starts a separate,
 * unawaited load of the word lists for each JLPT level. Each panel command first calls
 * ClearDetailView, then fills the properties for its panel and makes it visible. The four
 * verification checkboxes write back to the server whenever they change, except while the
 * constructor is applying server values under the loadingDontUpdateServer guard.
 */
using Shared.Extensions;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.AppSpecific;
using Shared.Pages.AppSpecific.Kanji;
using Shared.Pages.AppSpecific.Kanji.KanjiData;
using Shared.Server;
using WebModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Shared.Pages.ForMe.KanjiData;

/// <summary>
/// View model for the kanji check page; every public property setter goes through the base Set
/// helper.
/// </summary>
public class KanjiQAViewViewModel : ViewModel
{
    /// <summary>
    /// Rows for the words panel. WordsButtonHit fills it and ClearDetailView empties it, both on
    /// the main thread.
    /// </summary>
    public RangeObservableCollection<KanjiUnlockedWordRowData>  UnlockedWordRowDatas { get;} =  new RangeObservableCollection<KanjiUnlockedWordRowData>();
    private int jlptLevel;
    /// <summary>
    /// True only while the constructor copies server flags into the checkbox properties, so those
    /// setters skip their server write and don't send the loaded values straight back.
    /// </summary>
    private bool loadingDontUpdateServer;
    


    /// <summary>
    /// Returns at once because all loading runs on a thread-pool task, so the properties are filled
    /// in later as their setters run.
    /// </summary>
    public KanjiQAViewViewModel(INavigation navigation, int jlptLevel, string kj) : base(navigation)
    {
        this.jlptLevel = jlptLevel;
        this.Kj = kj;
        // The outer task awaits the server record before the database lookup, so both are ready
        // before the flags and stroke data are applied.
        Task.Run(async () =>
        {
            var kanjiServerData = await ServerHelper.GetKanjiFixer_Kanji(kj);
            var firstWordWithKj = await DB.GetFirstSingleKjWithKj(Kj).ConfigureAwait(false);

            // Not awaited, so the five level lists load alongside the rest of this task. Code that
            // needs them must wait, as LevelsButtonHit does by polling N1Words.
            Task.Run(async () =>
            {
                // The lists are loaded strictly from N5 to N1, so once N1Words is assigned every
                // other list is assigned too.
                N5Words = await DB.GetAllWordsForJLPTLevel(5);
                N4Words = await DB.GetAllWordsForJLPTLevel(4);
                N3Words = await DB.GetAllWordsForJLPTLevel(3);
                N2Words = await DB.GetAllWordsForJLPTLevel(2);
                N1Words = await DB.GetAllWordsForJLPTLevel(1);
            });

            // With no server record for this kanji, the checkboxes stay false and the stroke data
            // is not loaded, even when the database has the word.
            if (kanjiServerData != null)
            {
                // With the guard on, the four setters below only update the checkbox values. A
                // stored 1 shows as checked and any other value shows as unchecked.
                loadingDontUpdateServer = true;
                StrokeCheckboxChecked = kanjiServerData.StrokeOrderVerified == 1;
                RelsCheckboxChecked = kanjiServerData.RelsVerified == 1;
                DrawCheckboxChecked = kanjiServerData.WritingVerified == 1;
                LevelsCheckboxChecked = kanjiServerData.LevelsVerified == 1;
                loadingDontUpdateServer = false;

                if (firstWordWithKj != null)
                {
                    // The stroke properties are set on the main thread. The web source is a Jisho
                    // search for this kanji, with an encoded space and a kanji tag appended.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        StrokeRels = firstWordWithKj.RELS;
                        StrokeCords = firstWordWithKj.CORDS;
                        StrokeWebViewSource = "https://jisho.org/search/" + kj + "%20%23kanji";
                    });
                }
            }

            await ServerHelper.GetKanjiFixer_Jisho("がいこく").ConfigureAwait(false);
            await ServerHelper.GetKanjiFixer_Jisho("右").ConfigureAwait(false);
        });
    } 
    List<W> N5Words;
    List<W> N4Words;
    List<W> N3Words;
    List<W> N2Words; 
    List<W> N1Words; 
    
    /// <summary>
    /// Finds a word's JLPT level by looking for an entry with the same J and ENG, checking N5
    /// first. A word listed at several levels gets the highest number: one in both N5 and N3
    /// returns 5, and a word in no list returns -1. All five lists must already be loaded.
    /// </summary>
    private int GetLevelForWord(W w)
    {
        if (N5Words.Any(o => o.J == w.J && o.ENG == w.ENG))
        {
            return 5;
        }
        
        if (N4Words.Any(o => o.J == w.J && o.ENG == w.ENG))
        {
            return 4;
        }
        if (N3Words.Any(o => o.J == w.J && o.ENG == w.ENG))
        {
            return 3;
        }
        if (N2Words.Any(o => o.J == w.J && o.ENG == w.ENG))
        {
            return 2;
        }
        if (N1Words.Any(o => o.J == w.J && o.ENG == w.ENG))
        {
            return 1;
        }
        
        return -1;
    }

    /// <summary>
    /// The kanji this page checks. It is set in the constructor and read by every command and
    /// server call.
    /// </summary>
    private string kj;

    public string Kj
    {
        get => kj;
        set  => Set(ref kj, value);
    }

    /// <summary>
    /// Resets the detail area before a panel is shown: on the main thread it empties the word rows
    /// and hides the QA, stroke, rels, draw and levels panels.
    /// </summary>
    void ClearDetailView()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UnlockedWordRowDatas.Clear();
            IsQAViewVisible = false;
            IsStrokeViewVisible = false;
            IsRelsViewVisible = false;
            IsDrawViewVisible = false;
            IsLevelsViewVisible = false;
        });
    }
    
    // QA
    private bool isQAViewVisible;
    
    public bool IsQAViewVisible
    {
        get => isQAViewVisible;
        set => Set(ref isQAViewVisible, value);
    }
    
    /// <summary>
    /// Error text from the QA run, split into orange, red and green groups; QAButtonHit sets all
    /// three together.
    /// </summary>
    private string qaOrangeResultText;
    private string qaRedResultText;
    private string qaGreenResultText;
    
    public string QAOrangeResultText
    {
        get => qaOrangeResultText;
        set => Set(ref qaOrangeResultText, value);
    }
    
    public string QARedResultText
    {
        get => qaRedResultText;
        set => Set(ref qaRedResultText, value);
    }
    
    public string QAGreenResultText
    {
        get => qaGreenResultText;
        set => Set(ref qaGreenResultText, value);
    }
    
 
    
    
    /// <summary>
    /// Shows the QA panel, runs the QA checks for the kanji and splits the result into orange, red
    /// and green texts. A null group becomes an empty string.
    /// </summary>
    public ICommand QAButtonHit =>  new Command(async () =>
    {
        ClearDetailView();

        IsQAViewVisible = true;
        var results = await KanjiQAHelper.RunQAForKj(Kj);
        QAOrangeResultText = results.OrangeErrors ?? "";
        QARedResultText = results.RedErrors ?? "";
        QAGreenResultText = results.GreenErrors ?? "";

        // When all three groups are null or empty, the green text reports success instead of
        // staying blank.
        if (string.IsNullOrEmpty(results.OrangeErrors) && string.IsNullOrEmpty(results.RedErrors) && string.IsNullOrEmpty(results.GreenErrors))
        {
            QAGreenResultText = "NO ERRORS!!";
        }

    });
    
    /// <summary>
    /// Pushes KanjiDetailsPage for this kanji with -1 as its first argument, without animation and
    /// on the main thread.
    /// </summary>
    public ICommand AppViewButtonHit =>  new Command(async () =>
    {
 
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PushAsync(new KanjiDetailsPage(-1, Kj), false).ConfigureAwait(false);
        });
    });
    
        
    // LEVELS
    private bool isLevelsViewVisible;
    
    public bool IsLevelsViewVisible
    {
        get => isLevelsViewVisible;
        set => Set(ref isLevelsViewVisible, value);
    }
    
    private string tangoLevelsText;
    private string tangoBookLevelsText;
    private string unlockedWordLevelText;
    private Color unlockUedWordsTextColor;
    
    public string TangoLevelsText
    {
        get => tangoLevelsText;
        set => Set(ref tangoLevelsText, value);
    }
    
    public string TangoBookLevelsText
    {
        get => tangoBookLevelsText;
        set => Set(ref tangoBookLevelsText, value);
    }
    
    public string UnlockedWordLevelText
    {
        get => unlockedWordLevelText;
        set => Set(ref unlockedWordLevelText, value);
    }
    
    public Color UnlockedWordsTextColor
    {
        get => unlockUedWordsTextColor;
        set => Set(ref unlockUedWordsTextColor, value);
    }
    
    private bool levelsCheckboxChecked;
    /// <summary>
    /// After storing the value, re-reads this kanji's server record and writes back only
    /// LevelsVerified as 1 or 0, leaving the other fields as fetched. If the server has no record,
    /// nothing is written. The other checkboxes follow the same pattern.
    /// </summary>
    public bool LevelsCheckboxChecked
    {
        get => levelsCheckboxChecked;
        set
        {
            Set(ref levelsCheckboxChecked, value);
            if (!this.loadingDontUpdateServer)
            {
                Task.Run(async () =>
                {
                    var dataForThisKanji = await ServerHelper.GetKanjiFixer_Kanji(kj);
                
                    if (dataForThisKanji!=null)
                    {
                        dataForThisKanji.LevelsVerified = value ? 1 : 0;
                        await ServerHelper.UpdateKanjiFixer_Kanji(dataForThisKanji);
                    }
                });
            }
            
        }
    }
    
    /// <summary>
    /// Polls once a second until the background load has filled N1Words, the last level list
    /// loaded, so all the level lists are ready after the loop.
    /// </summary>
    public ICommand LevelsButtonHit =>  new Command(async () =>
    {

        while (this.N1Words == null || this.N1Words.Count == 0) // wait for this to be not null
        {
            await Task.Delay(1000);
        }
        
       
    }); 
    
    // DRAW
    private bool isDrawViewVisible;
    
    public bool IsDrawViewVisible
    {
        get => isDrawViewVisible;
        set
        {
            Set(ref isDrawViewVisible, value);
        }
    }
    
    private string drawCords;
    private string drawRels;
    
    
    public string DrawCords
    {
        get => drawCords;
        set => Set(ref drawCords, value);
    }
    
    public string DrawRels
    {
        get => drawRels;
        set => Set(ref drawRels, value);
    }
    
    private string drawWebViewSource;
    
    public string DrawWebViewSource
    {
        get => drawWebViewSource;
        set
        {
            Set(ref drawWebViewSource, value);
        }
    }
    
    private bool isDrawWebViewVisible;
    
    public bool IsDrawWebViewVisible
    {
        get => isDrawWebViewVisible;
        set => Set(ref isDrawWebViewVisible, value);
    }

    /// <summary>
    /// Loads the server record and the first database word with the kanji. The drawing panel is
    /// filled and shown only when that word has both CORDS and RELS; otherwise it stays hidden
    /// after the clear.
    /// </summary>
    public ICommand DrawButtonHit => new Command(async () =>
    {
        ClearDetailView();
        var kanjiServerData = await ServerHelper.GetKanjiFixer_Kanji(kj);

        var firstWordWithKj = await DB.GetFirstSingleKjWithKj(Kj).ConfigureAwait(false);
        if (firstWordWithKj != null)
        {
            if (!string.IsNullOrEmpty(firstWordWithKj.CORDS) && !string.IsNullOrEmpty(firstWordWithKj.RELS))
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    DrawWebViewSource ="https://jisho.org/search/" + this.kj + "%20%23kanji";
                    
                    DrawCords = firstWordWithKj.CORDS;

                    // Server rels take precedence: non-empty server Rels are used, and a null
                    // record or empty Rels falls back to the database word's RELS.
                    DrawRels = string.IsNullOrEmpty(kanjiServerData?.Rels)
                        ? firstWordWithKj.RELS
                        : kanjiServerData.Rels;

                    IsDrawViewVisible = true;
                });
            }
        }
    });
    
    
    
    private bool drawCheckboxChecked;
    /// <summary>
    /// Same write-back pattern as LevelsCheckboxChecked, storing WritingVerified.
    /// </summary>
    public bool DrawCheckboxChecked
    {
        get => drawCheckboxChecked;
        set
        {
            Set(ref drawCheckboxChecked, value);
            if (!this.loadingDontUpdateServer)
            {
                Task.Run(async () =>
                {
                    var dataForThisKanji = await ServerHelper.GetKanjiFixer_Kanji(kj);
                
                    if (dataForThisKanji!=null)
                    {
                        dataForThisKanji.WritingVerified = value ? 1 : 0;
                        await ServerHelper.UpdateKanjiFixer_Kanji(dataForThisKanji);
                    }
                });
            }
            
        }
    }
    
    
    
   
    
    // WORDS
    private bool isWordsViewVisible;
    
    public bool IsWordsViewVisible
    {
        get => isWordsViewVisible;
        set => Set(ref isWordsViewVisible, value);
    }

    /// <summary>
    /// Points the drawing web view at a Jisho search for the given word and shows it. Each
    /// unlocked-word row is built with this view model.
    /// </summary>
    public void ShowJishoForWordInFarRight(string word)
    {
        DrawWebViewSource = "https://jisho.org/search/" + word;
        IsDrawWebViewVisible = true;
    } 
    /// <summary>
    /// Builds the rows in a temporary collection, then adds them to the bound collection in one
    /// AddRange on the main thread. This way the bound list changes only there.
    /// </summary>
    public ICommand WordsButtonHit =>  new Command(async() =>
    {
        ClearDetailView();
        var words = Global.KanjiWordHelper.UnlockedWordsForKj(kj);
        RangeObservableCollection<KanjiUnlockedWordRowData> tempRowDatas = new RangeObservableCollection<KanjiUnlockedWordRowData>();
        words.ForEach(o => tempRowDatas.Add(new KanjiUnlockedWordRowData(this, o)));

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            UnlockedWordRowDatas.AddRange(tempRowDatas);
            IsWordsViewVisible = true;
        });
    });

    /// <summary>
    /// Pushes TangoToJishoLinkerPage on the main thread without animation.
    /// </summary>
    public ICommand LinkerButtonHit => new Command(() =>
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PushAsync(new TangoToJishoLinkerPage(), false).ConfigureAwait(false);
        });
    });
    
    
    // RELS
    private bool isRelsViewVisible;
    
    public bool IsRelsViewVisible
    {
        get => isRelsViewVisible;
        set => Set(ref isRelsViewVisible, value);
    }
    
    /// <summary>
    /// Opens the rels fixer page for this kanji only when the database has a word with it; if none
    /// is found, the command only clears the panels.
    /// </summary>
    public ICommand RelsButtonHit =>  new Command(async () =>
    {
        ClearDetailView();
        var firstWordWithKj = await DB.GetFirstSingleKjWithKj(Kj).ConfigureAwait(false);
        if (firstWordWithKj != null)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new KanjiRelFixer(Navigation,Kj), false).ConfigureAwait(false);
            });
        }
    });
    
    
    
    private bool relsCheckboxChecked;
    /// <summary>
    /// Same write-back pattern as LevelsCheckboxChecked, storing RelsVerified.
    /// </summary>
    public bool RelsCheckboxChecked
    {
        get => relsCheckboxChecked;
        set
        {
            Set(ref relsCheckboxChecked, value);
            if (!this.loadingDontUpdateServer)
            {
                Task.Run(async () =>
                {
                    var dataForThisKanji = await ServerHelper.GetKanjiFixer_Kanji(kj);
                
                    if (dataForThisKanji!=null)
                    {
                        dataForThisKanji.RelsVerified = value ? 1 : 0;
                        await ServerHelper.UpdateKanjiFixer_Kanji(dataForThisKanji);
                    }
                });
            }
            
        }
    }
    
    // STROKES
    private bool isStrokeViewVisible;
    
    public bool IsStrokeViewVisible
    {
        get => isStrokeViewVisible;
        set => Set(ref isStrokeViewVisible, value);
    }
    
    private string strokeCords;
    private string strokeRels;
    
    public string StrokeCords
    {
        get => strokeCords;
        set => Set(ref strokeCords, value);
    }
    
    public string StrokeRels
    {
        get => strokeRels;
        set => Set(ref strokeRels, value);
    }
    
    private string strokeWebViewSource;
    
    public string StrokeWebViewSource
    {
        get => strokeWebViewSource;
        set
        {
            Set(ref strokeWebViewSource, value);
        }
    }
    
    private bool strokeResetDrawingFlipFlop;
    public bool StrokeResetDrawingFlipFlop
    {
        get => strokeResetDrawingFlipFlop;
        set => Set(ref strokeResetDrawingFlipFlop, value);
    }

    /// <summary>
    /// Clears the panels and shows the stroke view. Its cords, rels and web source come from the
    /// constructor's load.
    /// </summary>
    public ICommand StrokesButtonHit =>  new Command(async () =>
    {
        ClearDetailView();
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IsStrokeViewVisible = true;
        });
    });
    
    
    private bool strokeCheckboxChecked;
    /// <summary>
    /// Same write-back pattern as LevelsCheckboxChecked, storing StrokeOrderVerified.
    /// </summary>
    public bool StrokeCheckboxChecked
    {
        get => strokeCheckboxChecked;
        set
        {
            Set(ref strokeCheckboxChecked, value);
            if (!this.loadingDontUpdateServer)
            {
                Task.Run(async () =>
                {
                    var dataForThisKanji = await ServerHelper.GetKanjiFixer_Kanji(kj);
                
                    if (dataForThisKanji!=null)
                    {
                        dataForThisKanji.StrokeOrderVerified = value ? 1 : 0;
                        await ServerHelper.UpdateKanjiFixer_Kanji(dataForThisKanji);
                    }
                });
            }
            
        }
    }
}
