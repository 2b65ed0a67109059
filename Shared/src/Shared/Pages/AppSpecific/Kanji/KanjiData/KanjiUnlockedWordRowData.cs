/*
 * Builds one word's QA row. The constructor fetches the word's existing QA records from the server
 * off the UI thread, then fills the four Good/Need pairs and the two correction texts on the main
 * thread. Each pair acts like two radio buttons: setting one side true clears the other and posts
 * that grade through Send. The loading flag is raised during that initial fill, so the
 * programmatic property changes do not post the server's own values back to it. The two
 * text-completed methods make a typed correction go out with a "need" grade.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages.ForMe.KanjiData;
using Shared.Server;
using WebModels;

namespace Shared.Pages.AppSpecific.Kanji.KanjiData;

// One word unlocked by a kanji in the Kanji QA view: its definition, special type and audio, each graded Good / Need on the server.
public class KanjiUnlockedWordRowData : ViewModelBase
{
    /// <summary>
    /// The owning view model; it is used here only to show the word's dictionary entry in the
    /// far-right pane.
    /// </summary>
    private readonly KanjiQAViewViewModel parent;
    private readonly W w;
    /// <summary>
    /// True only while the constructor's main-thread block copies server values into the
    /// properties; Send returns at once while it is set.
    /// </summary>
    private bool loading;

    private bool definitionGoodChecked;
    private bool definitionNeedChecked;
    private bool specialTypeGoodChecked;
    private bool specialTypeNeedChecked;
    private bool maleGoodChecked;
    private bool maleNeedChecked;
    private bool femaleGoodChecked;
    private bool femaleNeedChecked;
    private string engCorrectionText;
    private string specialTypeCorrectionText;

    public KanjiUnlockedWordRowData(KanjiQAViewViewModel parent, W w)
    {
        this.parent = parent;
        this.w = w;

        // The server call runs on a pool thread. The setters raise change notifications, so the
        // results are applied on the main thread.
        Task.Run(async () =>
        {
            // With no records, each lookup below yields null, so every box ends up unchecked and
            // both correction texts end up null.
            var qas = await ServerHelper.GetQAForWord(w.J).ConfigureAwait(false) ?? new List<KanjiFixer_WordQA>();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                loading = true;
                // Only the first record of each QA type counts. Data1 holds the grade and Data3
                // the typed correction.
                var definition = qas.FirstOrDefault(o => o.QAType == KanjiQAHelper.DefinitionVerifiedQAType);
                var specialType = qas.FirstOrDefault(o => o.QAType == KanjiQAHelper.SpecialTypeVerifiedQAType);
                var male = qas.FirstOrDefault(o => o.QAType == KanjiQAHelper.MaleAudioQAType);
                var female = qas.FirstOrDefault(o => o.QAType == KanjiQAHelper.FemaleAudioQAType);
                // A grade other than "good" or "need" leaves both boxes of the pair false.
                DefinitionGoodChecked = definition?.Data1 == "good";
                DefinitionNeedChecked = definition?.Data1 == "need";
                EngCorrectionText = definition?.Data3;
                SpecialTypeGoodChecked = specialType?.Data1 == "good";
                SpecialTypeNeedChecked = specialType?.Data1 == "need";
                SpecialTypeCorrectionText = specialType?.Data3;
                MaleGoodChecked = male?.Data1 == "good";
                MaleNeedChecked = male?.Data1 == "need";
                FemaleGoodChecked = female?.Data1 == "good";
                FemaleNeedChecked = female?.Data1 == "need";
                // Cleared only after every property is set, so user clicks from now on do post.
                loading = false;
            });
        });
    }

    public string WordJ => w.J;
    public string WordEng => w.ENG;
    public string SpecialType => w.SUBTYPE;

    public string EngCorrectionText
    {
        get => engCorrectionText;
        set => Set(ref engCorrectionText, value);
    }

    public string SpecialTypeCorrectionText
    {
        get => specialTypeCorrectionText;
        set => Set(ref specialTypeCorrectionText, value);
    }

    public bool DefinitionGoodChecked
    {
        get => definitionGoodChecked;
        set
        {
            // Set returns true only when the value changed, and only a change to true posts, so
            // unchecking a box by itself sends nothing. Setting the partner false re-enters its
            // setter, but that change is to false, so it posts nothing and does not recurse back
            // here.
            if (Set(ref definitionGoodChecked, value) && value)
            {
                DefinitionNeedChecked = false;
                // Data2 carries the current English definition and Data3 the correction typed so
                // far.
                Send(KanjiQAHelper.DefinitionVerifiedQAType, "good", w.ENG, EngCorrectionText);
            }
        }
    }

    public bool DefinitionNeedChecked
    {
        get => definitionNeedChecked;
        set
        {
            if (Set(ref definitionNeedChecked, value) && value)
            {
                DefinitionGoodChecked = false;
                Send(KanjiQAHelper.DefinitionVerifiedQAType, "need", w.ENG, EngCorrectionText);
            }
        }
    }

    public bool SpecialTypeGoodChecked
    {
        get => specialTypeGoodChecked;
        set
        {
            if (Set(ref specialTypeGoodChecked, value) && value)
            {
                SpecialTypeNeedChecked = false;
                // For the special type, Data2 carries w.SUBTYPE.
                Send(KanjiQAHelper.SpecialTypeVerifiedQAType, "good", w.SUBTYPE, SpecialTypeCorrectionText);
            }
        }
    }

    public bool SpecialTypeNeedChecked
    {
        get => specialTypeNeedChecked;
        set
        {
            if (Set(ref specialTypeNeedChecked, value) && value)
            {
                SpecialTypeGoodChecked = false;
                Send(KanjiQAHelper.SpecialTypeVerifiedQAType, "need", w.SUBTYPE, SpecialTypeCorrectionText);
            }
        }
    }

    public bool MaleGoodChecked
    {
        get => maleGoodChecked;
        set
        {
            if (Set(ref maleGoodChecked, value) && value)
            {
                MaleNeedChecked = false;
                // A good audio grade carries no extra data.
                Send(KanjiQAHelper.MaleAudioQAType, "good", "", "");
            }
        }
    }

    public bool MaleNeedChecked
    {
        get => maleNeedChecked;
        set
        {
            if (Set(ref maleNeedChecked, value) && value)
            {
                MaleGoodChecked = false;
                // A need audio grade carries the kana w.K with every '.' removed; a null w.K sends
                // null.
                Send(KanjiQAHelper.MaleAudioQAType, "need", w.K?.Replace(".", ""), "");
            }
        }
    }

    public bool FemaleGoodChecked
    {
        get => femaleGoodChecked;
        set
        {
            if (Set(ref femaleGoodChecked, value) && value)
            {
                FemaleNeedChecked = false;
                Send(KanjiQAHelper.FemaleAudioQAType, "good", "", "");
            }
        }
    }

    public bool FemaleNeedChecked
    {
        get => femaleNeedChecked;
        set
        {
            if (Set(ref femaleNeedChecked, value) && value)
            {
                FemaleGoodChecked = false;
                Send(KanjiQAHelper.FemaleAudioQAType, "need", w.K?.Replace(".", ""), "");
            }
        }
    }

    public ICommand JishoButtonHit => new Command(() =>
    {
        // Shows the entry for the kanji spelling w.KJ, not for w.J.
        parent.ShowJishoForWordInFarRight(w.KJ);
    });

    public ICommand PlayMaleButtonHit => new Command(() =>
    {
        // The Gender enum is cast to the int the player takes: Male is 0, Female is 1.
        Global.PlayWithGenderOverride(w.AUDIOFILE, (int)Gender.Male);
    });

    public ICommand PlayFemaleButtonHit => new Command(() =>
    {
        Global.PlayWithGenderOverride(w.AUDIOFILE, (int)Gender.Female);
    });

    // A typed correction means the definition needs work: store it with the "need" grade.
    public void DefinitionTextCompleted()
    {
        // If Need is already checked, its setter would not fire again, so the grade is resent
        // directly to carry the new text. Otherwise, checking Need posts the grade together with
        // the text.
        if (DefinitionNeedChecked)
        {
            Send(KanjiQAHelper.DefinitionVerifiedQAType, "need", w.ENG, EngCorrectionText);
        }
        else
        {
            DefinitionNeedChecked = true;
        }
    }

    public void SpecialTypeTextCompleted()
    {
        // Same rule as DefinitionTextCompleted, for the special-type correction.
        if (SpecialTypeNeedChecked)
        {
            Send(KanjiQAHelper.SpecialTypeVerifiedQAType, "need", w.SUBTYPE, SpecialTypeCorrectionText);
        }
        else
        {
            SpecialTypeNeedChecked = true;
        }
    }

    private void Send(string qaType, string grade, string data2, string data3)
    {
        // Skipped during the initial fill, so values read from the server are not written back.
        if (loading)
        {
            return;
        }

        // Fire-and-forget: the task is discarded, and ServerHelper logs rather than throws on
        // failure, so the UI never waits on the result or sees it. The record names the word by
        // w.J.
        _ = ServerHelper.AddOrUpdateWordQA(new KanjiFixer_WordQA { Word = w.J, QAType = qaType, Data1 = grade, Data2 = data2, Data3 = data3 });
    }
}
