/*
 * Builds the state for a settings page. The constructor reads the stored settings row once, joins
 * each option list into a comma-separated string, and turns each stored numeric index into that
 * option's text. It then uses the Global app-variant, platform and purchase flags to choose which
 * rows are visible, and adds up a fixed height per visible row into ScrollViewHeight. Each row's
 * commands write an index string back to a settings column through
 * UpdateSettingToNumericValueIfInited, which does nothing until the constructor sets inited at its
 * very end. A few commands also update Global state, and the handler commands push other pages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Settings {
    /// <summary>
    /// View model for the settings page; it gets its INavigation from the base ViewModel, and every
    /// bindable property below is assigned through the base class's Set helper.
    /// </summary>
    public class SettingsViewModel : ViewModel {
        /// <summary>
        /// Stays false for the whole constructor and is set true as its last step before
        /// subscribing to events; UpdateSettingToNumericValueIfInited returns without writing while
        /// it is false.
        /// </summary>
        private bool inited = false;
        /// <summary>
        /// Backing value for ScrollViewHeight; the constructor builds it as a sum of per-row
        /// heights.
        /// </summary>
        private int scrollViewHeight;

        /// <summary>
        /// Every option group below follows the same pattern: the list holds option texts in index
        /// order, so a text's position equals the numeric value stored for it; Options is that list
        /// joined by commas; Selection is the text at the stored index; Visible decides whether the
        /// row is shown. For example, a stored AUDIOSPEED of 1 gives the selection "On".
        /// </summary>
        private List<string> AdminModeOptionList = new List<string>() { "Off", "On" };
        private string adminModeOptions;
        private string adminModeSelection;
        private bool adminModeVisible = false;

        private List<string> AudioSpeedPlayOptionList = new List<string>() { "Off", "On"};
        private string audioSpeedPlayOptions;
        private string audioSpeedPlaySelection;
        private bool audioSpeedVisible = false;

        private List<string> VoiceGenderOptionList = new List<string>() { "Male", "Female"};
        private string voiceGenderOptions;
        private string voiceGenderSelection;
        private bool voiceGenderVisible = false;

        private List<string> WritingLessonsOptionList = new List<string>() { "Off", "On" };
        private string writingLessonsOptions;
        private string writingLessonsSelection;
        private bool writingLessonsVisible = false;

        private List<string> ColorSchemeList = new List<string>() { "Dark", "Light" };
        private string colorSchemeOptions;
        private string colorSchemeSelection;
        private bool colorSchemeVisible = false;

        private List<string> ApplePencilModeList = new List<string>() { "Off", "On" };
        private string applePencilModeOptions;
        private string applePencilModeSelection;
        private bool applePencilModeVisible = false;

        private List<string> FontOptionList = new List<string>() { "Simple", "Stylized" };
        private string fontOptions;
        private string fontSelection;
        private bool fontVisible = false;

        private List<string> VibrateOnWrongList = new List<string>() { "Off", "On" };
        private string vibrateOnWrongOptions;
        private string vibrateOnWrongSelection;
        private bool vibrateOnWrongVisible = false;

       
        /// <summary>
        /// Chosen once by Global.IsKorean when the field is initialized. With IsKorean, stored
        /// values 0 to 3 map to the four entries in order. Otherwise the list has two entries, so a
        /// stored 2 or 3 maps to an empty selection through IntIndexToValue.
        /// </summary>
        private List<string> EToKAnswerList = !Global.IsKorean ? new List<string>() { "Multiple Choice", "Self Grade" }
                                        : new List<string>() { "Writing", "Keyboard", "Multiple Choice", "Random" };
        private string eToKAnswerOptions;
        private string eToKAnswerSelection;
        /// <summary>
        /// The Korean and Kanji flags show the same option data in different rows; only the Korean
        /// row adds the larger upSizeOption height in the constructor.
        /// </summary>
        private bool koreanEToKAnswerVisible = false;
        private bool kanjiEToKAnswerVisible = false;

        private List<string> KToEAnswerList = new List<string>() { "Multiple Choice", "Self Grade" };
        private string kToEAnswerOptions;
        private string kToEAnswerSelection;
        private bool koreanKToEAnswerVisible = false;
        private bool kanjiKToEAnswerVisible = false;

        /// <summary>
        /// Premium and cloud have no option list; they only control whether a row is shown, and
        /// that row leads to GoPremiumHit or CloudBackupHit.
        /// </summary>
        private bool isPremiumVisible = false;
        private bool isCloudVisible = false;

        /// <summary>
        /// The texts "1" to "7" sit at indexes 0 to 6, so the stored KANAQUESTIONCOUNT is one less
        /// than the count shown: a stored 0 shows "1", and a stored 2 shows "3".
        /// </summary>
        private List<string> KanaQuestionPerCharacterList = new List<string>() { "1", "2", "3", "4", "5", "6", "7" };
        private string kanaQuestionPerCharacterOptions;
        private string kanaQuestionPerCharacterSelection;
        private bool kanaQuestionPerCharacterVisible = false;

        /// <summary>
        /// Same offset as the kana list, over eight entries: a stored WORDQUESTIONCOUNT of 4 shows
        /// "5".
        /// </summary>
        private List<string> KanjiQuestionPerCharacterList = new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8" };
        private string kanjiQuestionPerCharacterOptions;
        private string kanjiQuestionPerCharacterSelection;
        private bool kanjiQuestionPerCharacterVisible = false;

        /// <summary>
        /// Runs all setup synchronously; the commands only start writing after inited is set at the
        /// end.
        /// </summary>
        public SettingsViewModel(INavigation navigation)
            : base(navigation) {

            // The row is read once here; later command writes go to the database only and do not
            // update the Selection properties of this instance.
            SETTINGS settings = DB.GetSettings();

            AdminModeOptions = ListToCSVString(AdminModeOptionList);
            // Admin mode is taken from Global.AdminMode, not from the settings row: true becomes 1
            // through BoolToInt and then "On".
            AdminModeSelection = IntIndexToValue(BoolToInt(Global.AdminMode), AdminModeOptionList);

            AudioSpeedPlayOptions = ListToCSVString(AudioSpeedPlayOptionList);
            AudioSpeedPlaySelection = IntIndexToValue(settings.AUDIOSPEED, AudioSpeedPlayOptionList);

            VoiceGenderOptions = ListToCSVString(VoiceGenderOptionList);
            VoiceGenderSelection = IntIndexToValue(settings.VOICEGENDER, VoiceGenderOptionList);

            WritingLessonsOptions = ListToCSVString(WritingLessonsOptionList);
            WritingLessonsSelection = IntIndexToValue(settings.WRITING, WritingLessonsOptionList);

            FontOptions = ListToCSVString(FontOptionList);
            FontSelection = IntIndexToValue(settings.MAINFONT, FontOptionList);

            VibrateOnWrongOptions = ListToCSVString(VibrateOnWrongList);
            VibrateOnWrongSelection = IntIndexToValue(settings.VIBRATEONWRONG, VibrateOnWrongList);

            EToKAnswerOptions = ListToCSVString(EToKAnswerList);
            EToKAnswerSelection = IntIndexToValue(settings.HANGULETOKANSWERFORMAT, EToKAnswerList);

            KToEAnswerOptions = ListToCSVString(KToEAnswerList);
            KToEAnswerSelection = IntIndexToValue(settings.HANGULKTOEANSWERFORMAT, KToEAnswerList);

            KanaQuestionPerCharacterOptions = ListToCSVString(KanaQuestionPerCharacterList);
            KanaQuestionPerCharacterSelection = IntIndexToValue(settings.KANAQUESTIONCOUNT, KanaQuestionPerCharacterList);

            KanjiQuestionPerCharacterOptions = ListToCSVString(KanjiQuestionPerCharacterList);
            KanjiQuestionPerCharacterSelection = IntIndexToValue(settings.WORDQUESTIONCOUNT, KanjiQuestionPerCharacterList);

            ApplePencilModeOptions = ListToCSVString(ApplePencilModeList);
            ApplePencilModeSelection = IntIndexToValue(settings.APPLEPENCILMODE, ApplePencilModeList);

            ColorSchemeOptions = ListToCSVString(ColorSchemeList);
            ColorSchemeSelection = IntIndexToValue(settings.COLORSCHEME, ColorSchemeList);

            // Set false without any condition, so the admin row is hidden and adds no height
            // below.
            AdminModeVisible = false;

            // Each variant block only turns flags on and none turns them off, so if several
            // variant flags are true the rows of all of them are shown.
            if (Global.IsGram) {
                AudioSpeedVisible = true;
                VoiceGenderVisible = true;
                WritingLessonsVisible = true;
                FontVisible = true;
            }

            if(Global.IsKanji) {
                AudioSpeedVisible = true;
                VoiceGenderVisible = true;
                WritingLessonsVisible = true;
                KanjiEToKAnswerVisible = true;
                KanjiKToEAnswerVisible = true;
                KanjiQuestionPerCharacterVisible = true;
                FontVisible = true;
            }

            // Korean builds show the Korean answer-format rows and the kana question count, but
            // not the writing-lessons row.
            if (Global.IsKorean) {
                AudioSpeedVisible = true;
                VoiceGenderVisible = true;
                KoreanEToKAnswerVisible = true;
                KoreanKToEAnswerVisible = true;
                KanaQuestionPerCharacterVisible = true;
                FontVisible = true;
            }

            if (Global.IsForMe) {
                AudioSpeedVisible = true;
            }

            // The pencil row needs both iOS and a tablet.
            if (Global.IsIOS && Global.IsTablet) {
                ApplePencilModeVisible = true;
            }

            // Cloud backup is offered when the monetization strategy is All or when Global reports
            // any purchase.
            if (Global.MonetizationStrat == MonetizationStrat.All || Global.AnyPurchasesMade()) {
                IsCloudVisible = true;
            }

            // Premium needs all five conditions: the Ads strategy, no purchase, and each of the
            // three settings flags equal to 1.
            if (Global.MonetizationStrat == MonetizationStrat.Ads && !Global.AnyPurchasesMade() && settings.FIRSTLESSONCOMPLETED == 1 && settings.RATEMESHOWN ==1 && settings.ADSPURCHASESCREENSHOWN == 1) {
                IsPremiumVisible = true;
            }

            // The color-scheme row is hidden here even though its options and selection were
            // filled above, so it adds no height.
            ColorSchemeVisible = false;

            // Per-row heights: coh for a standard option row, upSizeOption for the Korean
            // English-to-Korean row, and selection for the tappable cloud, premium and feedback
            // rows.
            int coh = 60;
            int upSizeOption = 83;
            int selection = 57;

            // Starts from zero and sums the visible rows; because only addition is used, the order
            // of the checks does not change the result. Example for a Korean build with neither
            // cloud nor premium shown: five coh rows (audio, voice, font, Korean KToE, kana count)
            // give 300, the Korean EToK row adds 83, feedback adds 57 and padding adds 17, for
            // 457.
            ScrollViewHeight = 0;

            if (AdminModeVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (AudioSpeedVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (VoiceGenderVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (WritingLessonsVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (FontVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            // VibrateOnWrongVisible is not set anywhere in this constructor, so it keeps its
            // initial false and adds nothing.
            if (VibrateOnWrongVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            // Uses upSizeOption rather than coh; the Korean list for this row has four choices.
            if (KoreanEToKAnswerVisible) {
                ScrollViewHeight = ScrollViewHeight + upSizeOption;
            }

            if (KoreanKToEAnswerVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (KanjiEToKAnswerVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (KanjiKToEAnswerVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (KanaQuestionPerCharacterVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (KanjiQuestionPerCharacterVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (ApplePencilModeVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            if (ColorSchemeVisible) {
                ScrollViewHeight = ScrollViewHeight + coh;
            }

            // The cloud and premium rows use the selection height, the same as the feedback row.
            if (IsCloudVisible) {
                ScrollViewHeight = ScrollViewHeight + selection;
            }

            if (IsPremiumVisible) {
                ScrollViewHeight = ScrollViewHeight + selection;
            }

            // The feedback row is added unconditionally, so the result is at least 57 + 17 = 74.
            ScrollViewHeight = ScrollViewHeight + selection; //send feedback
            ScrollViewHeight = ScrollViewHeight + 17; //page padding

            // Set only after every Selection property has been assigned, so a command that fires
            // during setup cannot write to the database.
            inited = true;
            // Subscribes this instance to a Global event; the handler below runs on every
            // color-scheme change raised after construction.
            Global.ColorSchemeChanged += App_ColorSchemeChanged;
        }

        /// <summary>
        /// BeginInvokeOnMainThread queues SetColorScheme onto the UI thread, whatever thread raised
        /// the event.
        /// </summary>
        private void App_ColorSchemeChanged(object sender, EventArgs e) {
            MainThread.BeginInvokeOnMainThread(() => {
                SetColorScheme();
            });
        }

        private void SetColorScheme() {
           
        }


        /************************************DEFINITION*****************************************************/
        public int ScrollViewHeight {
            // Bound height for the page's scroll area, as computed in the constructor.
            get => scrollViewHeight;
            set => Set(ref scrollViewHeight, value);
        }

        /************************************ADMINMODE******************************************************/
        public ICommand AdminModeSelectedZeroth => new Command(async delegate {
            // Writes 0 to ADMINMODE once inited is set; it does not change Global.AdminMode, which
            // the selection was read from.
            await UpdateSettingToNumericValueIfInited("ADMINMODE", "0");
        });

        /// <summary>
        /// Unlike the other commands, the ten PURCH writes call DB directly and are not gated by
        /// inited; only the final ADMINMODE write goes through the gate.
        /// </summary>
        public ICommand AdminModeSelectedFirst => new Command(async delegate {
            // Each write is awaited before the next one, so an exception from any write skips the
            // writes after it, including ADMINMODE. Because of ConfigureAwait(false), the
            // continuations may run off the UI thread.
            await DB.UpdateSettingToNumericValue("PURCH1", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH2", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH3", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH4", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH5", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH6", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH7", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH8", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH9", "1").ConfigureAwait(false);
            await DB.UpdateSettingToNumericValue("PURCH10", "1").ConfigureAwait(false);

            await UpdateSettingToNumericValueIfInited("ADMINMODE", "1");
        });

        public string AdminModeOptions {
            get => adminModeOptions;
            set => Set(ref adminModeOptions, value);
        }

        /// <summary>
        /// Holds option text, for example "On", not the numeric index.
        /// </summary>
        public string AdminModeSelection {
            get => adminModeSelection;
            set => Set(ref adminModeSelection, value);
        }

        public bool AdminModeVisible {
            get => adminModeVisible;
            set => Set(ref adminModeVisible, value);
        }

        /************************************AUDIO SPEED******************************************************/
        public ICommand AudioSpeedPlaySelectedZeroth => new Command(async delegate {
            // Writes the index into AudioSpeedPlayOptionList: 0 is "Off" and 1 is "On".
            await UpdateSettingToNumericValueIfInited("AUDIOSPEED", "0");
        });

        public ICommand AudioSpeedPlaySelectedFirst => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("AUDIOSPEED", "1");
        });

        public string AudioSpeedPlayOptions {
            get => audioSpeedPlayOptions;
            set => Set(ref audioSpeedPlayOptions, value);
        }

        public string AudioSpeedPlaySelection {
            get => audioSpeedPlaySelection;
            set => Set(ref audioSpeedPlaySelection, value);
        }

        public bool AudioSpeedVisible {
            get => audioSpeedVisible;
            set => Set(ref audioSpeedVisible, value);
        }

        /************************************VOICE GENDER******************************************************/
        public ICommand VoiceGenderSelectedZeroth => new Command(async delegate {
            // Writes the index into VoiceGenderOptionList: 0 is "Male" and 1 is "Female".
            await UpdateSettingToNumericValueIfInited("VOICEGENDER", "0");
        });

        public ICommand VoiceGenderSelectedFirst => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("VOICEGENDER", "1");
        });

        public string VoiceGenderOptions {
            get => voiceGenderOptions;
            set => Set(ref voiceGenderOptions, value);
        }

        public string VoiceGenderSelection {
            get => voiceGenderSelection;
            set => Set(ref voiceGenderSelection, value);
        }

        public bool VoiceGenderVisible {
            get => voiceGenderVisible;
            set => Set(ref voiceGenderVisible, value);
        }

        /************************************WRITING LESSONS******************************************************/
        public ICommand WritingLessonsSelectedZeroth => new Command(async delegate {
            // Writes the index into WritingLessonsOptionList: 0 is "Off" and 1 is "On".
            await UpdateSettingToNumericValueIfInited("WRITING", "0");
        });

        public ICommand WritingLessonsSelectedFirst => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WRITING", "1");
        });

        public string WritingLessonsOptions {
            get => writingLessonsOptions;
            set => Set(ref writingLessonsOptions, value);
        }

        public string WritingLessonsSelection {
            get => writingLessonsSelection;
            set => Set(ref writingLessonsSelection, value);
        }

        public bool WritingLessonsVisible {
            get => writingLessonsVisible;
            set => Set(ref writingLessonsVisible, value);
        }

        /************************************COLOR SCHEME******************************************************/
        public ICommand ColorSchemeSelectedZeroth => new Command(async delegate {
            // Only the database write depends on inited; the Global.ColorScheme assignment and the
            // ColorSchemeSelectionChanged call below run either way, after that write has
            // finished.
            await UpdateSettingToNumericValueIfInited("ColorScheme", "0");
            Global.ColorScheme = 0;
            Global.Singleton.ColorSchemeSelectionChanged();
        });

        public ICommand ColorSchemeSelectedFirst => new Command(async delegate {
            // Same sequence as the zeroth command, with 1 matching "Light" in ColorSchemeList.
            await UpdateSettingToNumericValueIfInited("ColorScheme", "1");
            Global.ColorScheme = 1;
            Global.Singleton.ColorSchemeSelectionChanged();
        });

        public string ColorSchemeOptions {
            get => colorSchemeOptions;
            set => Set(ref colorSchemeOptions, value);
        }

        public string ColorSchemeSelection {
            get => colorSchemeSelection;
            set => Set(ref colorSchemeSelection, value);
        }

        public bool ColorSchemeVisible {
            get => colorSchemeVisible;
            set => Set(ref colorSchemeVisible, value);
        }

        /************************************APPLE PENCIL******************************************************/
        public ICommand ApplePencilModeSelectedZeroth => new Command(async delegate {
            // Writes the index into ApplePencilModeList: 0 is "Off" and 1 is "On".
            await UpdateSettingToNumericValueIfInited("APPLEPENCILMODE", "0");
        });

        public ICommand ApplePencilModeSelectedFirst => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("APPLEPENCILMODE", "1");
        });

        public string ApplePencilModeOptions {
            get => applePencilModeOptions;
            set => Set(ref applePencilModeOptions, value);
        }

        public string ApplePencilModeSelection {
            get => applePencilModeSelection;
            set => Set(ref applePencilModeSelection, value);
        }

        public bool ApplePencilModeVisible {
            get => applePencilModeVisible;
            set => Set(ref applePencilModeVisible, value);
        }

        /************************************FONT******************************************************/
        public ICommand FontSelectedZeroth => new Command(async delegate {
            // Stores the index, then sets Global.JapaneseFontIndex to the same value and notifies
            // Global. Index 0 matches "Simple" in FontOptionList.
            await UpdateSettingToNumericValueIfInited("MAINFONT", "0");
            Global.JapaneseFontIndex = 0;
            Global.Singleton.FontSelectionChanged();
        });

        public ICommand FontSelectedFirst => new Command(async delegate {
            // Same sequence as the zeroth command, with 1 matching "Stylized".
            await UpdateSettingToNumericValueIfInited("MAINFONT", "1");
            Global.JapaneseFontIndex = 1;
            Global.Singleton.FontSelectionChanged();
        });

        public string FontOptions {
            get => fontOptions;
            set => Set(ref fontOptions, value);
        }

        public string FontSelection {
            get => fontSelection;
            set => Set(ref fontSelection, value);
        }

        public bool FontVisible {
            get => fontVisible;
            set => Set(ref fontVisible, value);
        }

        /************************************VIBRATE ON WRONG******************************************************/
        public ICommand VibrateOnWrongZeroth => new Command(async delegate {
            // Writes the index into VibrateOnWrongList: 0 is "Off" and 1 is "On".
            await UpdateSettingToNumericValueIfInited("VIBRATEONWRONG", "0");
        });

        public ICommand VibrateOnWrongFirst => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("VIBRATEONWRONG", "1");
        });

        public string VibrateOnWrongOptions {
            get => vibrateOnWrongOptions;
            set => Set(ref vibrateOnWrongOptions, value);
        }

        public string VibrateOnWrongSelection {
            get => vibrateOnWrongSelection;
            set => Set(ref vibrateOnWrongSelection, value);
        }

        public bool VibrateOnWrongVisible {
            get => vibrateOnWrongVisible;
            set => Set(ref vibrateOnWrongVisible, value);
        }

        /************************************ETOK ANSWER******************************************************/
        public ICommand EToKAnswerZeroth => new Command(async delegate {
            // The four EToK commands write 0 to 3, which index EToKAnswerList; with the Korean
            // list, 0 is "Writing" and 3 is "Random".
            await UpdateSettingToNumericValueIfInited("HANGULETOKANSWERFORMAT", "0");
        });

        public ICommand EToKAnswerFirst => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("HANGULETOKANSWERFORMAT", "1");
        });

        public ICommand EToKAnswerSecond => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("HANGULETOKANSWERFORMAT", "2");
        });

        public ICommand EToKAnswerThird => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("HANGULETOKANSWERFORMAT", "3");
        });

        public string EToKAnswerOptions {
            get => eToKAnswerOptions;
            set => Set(ref eToKAnswerOptions, value);
        }

        public string EToKAnswerSelection {
            get => eToKAnswerSelection;
            set => Set(ref eToKAnswerSelection, value);
        }

        public bool KoreanEToKAnswerVisible {
            get => koreanEToKAnswerVisible;
            set => Set(ref koreanEToKAnswerVisible, value);
        }

        public bool KanjiEToKAnswerVisible {
            get => kanjiEToKAnswerVisible;
            set => Set(ref kanjiEToKAnswerVisible, value);
        }

        /************************************KTOE ANSWER******************************************************/
        public ICommand KToEAnswerZeroth => new Command(async delegate {
            // Writes the index into KToEAnswerList: 0 is "Multiple Choice" and 1 is "Self Grade".
            await UpdateSettingToNumericValueIfInited("HANGULKTOEANSWERFORMAT", "0");
        });

        public ICommand KToEAnswerFirst => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("HANGULKTOEANSWERFORMAT", "1");
        });

        public string KToEAnswerOptions {
            get => kToEAnswerOptions;
            set => Set(ref kToEAnswerOptions, value);
        }

        public string KToEAnswerSelection {
            get => kToEAnswerSelection;
            set => Set(ref kToEAnswerSelection, value);
        }

        public bool KoreanKToEAnswerVisible {
            get => koreanKToEAnswerVisible;
            set => Set(ref koreanKToEAnswerVisible, value);
        }

        public bool KanjiKToEAnswerVisible {
            get => kanjiKToEAnswerVisible;
            set => Set(ref kanjiKToEAnswerVisible, value);
        }

        /************************************PREMIUM******************************************************/
        public bool IsPremiumVisible {
            get => isPremiumVisible;
            set => Set(ref isPremiumVisible, value);
        }

        /************************************CLOUD******************************************************/
        public bool IsCloudVisible {
            get => isCloudVisible;
            set => Set(ref isCloudVisible, value);
        }

        /************************************KANA PER CHARACTER==============================================================================================*/
        public ICommand KanaQuestionPerCharacter0 => new Command(async delegate {
            // The stored value is the list index, so writing "0" corresponds to the displayed text
            // "1"; the other kana commands follow the same offset.
            await UpdateSettingToNumericValueIfInited("KANAQUESTIONCOUNT", "0");
        });

        public ICommand KanaQuestionPerCharacter1 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("KANAQUESTIONCOUNT", "1");
        });

        public ICommand KanaQuestionPerCharacter2 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("KANAQUESTIONCOUNT", "2");
        });

        public ICommand KanaQuestionPerCharacter3 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("KANAQUESTIONCOUNT", "3");
        });

        public ICommand KanaQuestionPerCharacter4 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("KANAQUESTIONCOUNT", "4");
        });

        public ICommand KanaQuestionPerCharacter5 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("KANAQUESTIONCOUNT", "5");
        });

        public ICommand KanaQuestionPerCharacter6 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("KANAQUESTIONCOUNT", "6");
        });

        public ICommand KanaQuestionPerCharacter7 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("KANAQUESTIONCOUNT", "7");
        });

        public string KanaQuestionPerCharacterOptions {
            get => kanaQuestionPerCharacterOptions;
            set => Set(ref kanaQuestionPerCharacterOptions, value);
        }

        public string KanaQuestionPerCharacterSelection {
            get => kanaQuestionPerCharacterSelection;
            set => Set(ref kanaQuestionPerCharacterSelection, value);
        }

        public bool KanaQuestionPerCharacterVisible {
            get => kanaQuestionPerCharacterVisible;
            set => Set(ref kanaQuestionPerCharacterVisible, value);
        }

        /************************************KANJI PER CHARACTER==============================================================================================*/
        public ICommand KanjiQuestionPerCharacter0 => new Command(async delegate {
            // Same index-to-text offset as the kana commands: writing "0" corresponds to "1" in
            // KanjiQuestionPerCharacterList.
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "0");
        });

        public ICommand KanjiQuestionPerCharacter1 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "1");
        });

        public ICommand KanjiQuestionPerCharacter2 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "2");
        });

        public ICommand KanjiQuestionPerCharacter3 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "3");
        });

        public ICommand KanjiQuestionPerCharacter4 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "4");
        });

        public ICommand KanjiQuestionPerCharacter5 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "5");
        });

        public ICommand KanjiQuestionPerCharacter6 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "6");
        });

        public ICommand KanjiQuestionPerCharacter7 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "7");
        });

        public ICommand KanjiQuestionPerCharacter8 => new Command(async delegate {
            await UpdateSettingToNumericValueIfInited("WORDQUESTIONCOUNT", "8");
        });

        public string KanjiQuestionPerCharacterOptions {
            get => kanjiQuestionPerCharacterOptions;
            set => Set(ref kanjiQuestionPerCharacterOptions, value);
        }

        public string KanjiQuestionPerCharacterSelection {
            get => kanjiQuestionPerCharacterSelection;
            set => Set(ref kanjiQuestionPerCharacterSelection, value);
        }

        public bool KanjiQuestionPerCharacterVisible {
            get => kanjiQuestionPerCharacterVisible;
            set => Set(ref kanjiQuestionPerCharacterVisible, value);
        }

        /************************************HANDLERS********************************************************/
        public ICommand SendFeedbackHit => new Command(async delegate {
            // Passes a fixed summary text to the feedback page.
            string summary = "lesson summary not set";
            // The second argument turns off the push animation; nothing follows the await, so
            // ConfigureAwait(false) affects no later code.
            await Navigation.PushAsync(new SettingsSendFeedbackPage(summary), false).ConfigureAwait(false);
        });

        public ICommand GoPremiumHit => new Command(async delegate {
            // Pushes the purchase page without animation, passing the fixed argument values shown.
            await Navigation.PushAsync(new PurchWithAdsPage(null, null, -1, false), false).ConfigureAwait(false);
        });

        public ICommand CloudBackupHit => new Command(async delegate {
            // Pushes the cloud backup page without animation.
            await Navigation.PushAsync(new CloudBackupPage(), false).ConfigureAwait(false);
        });
        /************************************PRIVATE METHODS*************************************************/
        private int StringValueToIntIndex(string value, List<string> inList) {
            return inList.IndexOf(value);
        }

        /// <summary>
        /// The single gate for most settings writes in this class. The database call is awaited, so
        /// its exceptions pass up to the calling command.
        /// </summary>
        private async Task UpdateSettingToNumericValueIfInited(string column, string newVal) {
            // Returns before the database call while the constructor is still running.
            if (!inited) {
                return;
            }

            await DB.UpdateSettingToNumericValue(column, newVal).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns a stored index into its option text, returning "" for any index outside the list.
        /// For example, index 2 on a two-entry list gives "", and so does -1.
        /// </summary>
        private string IntIndexToValue(int index, List<string> inList) {
            // Because the upper bound is Count - 1, an empty list rejects every index, including
            // 0.
            if (index < 0 || index > inList.Count - 1) { //don' go out of bounds
                return "";
            }
            return inList[index];
        }

        /// <summary>
        /// Joins the texts with a comma between each pair: {"Off","On"} gives "Off,On" and an empty
        /// list gives "". A text that itself contains a comma is not escaped.
        /// </summary>
        private string ListToCSVString(List<string> inList) {
            string outString = "";
            string comma = "";
            // The comma is empty for the first item and set after it, so no separator comes before
            // the first item or after the last one.
            inList.ForEach(o => {
                outString = outString + comma + o;
                comma = ",";
            });
            return outString;
        }

        /// <summary>
        /// Both branches build the same thickness, so every platform gets a left margin of 10 and a
        /// top margin of 8.
        /// </summary>
        public Thickness LabelMargin {
            get {
                if (!Global.IsIOS) {
                    return new Thickness(10, 8, 0, 0);
                }
                return new Thickness(10, 8, 0, 0);
            }
        }

        /// <summary>
        /// The top margin is 20 on iOS and 14 on other platforms.
        /// </summary>
        public Thickness SendFeedbackTopMargin {
            get {
                if (!Global.IsIOS) {
                    return new Thickness(0, 14, 0, 0);
                }
                return new Thickness(0, 20, 0, 0);
            }
        }

        /// <summary>
        /// Maps true to 1 and false to 0 so a bool can be used as an index into a two-entry Off/On
        /// list.
        /// </summary>
        public int BoolToInt(bool inVal) {
            if (inVal) {
                return 1;
            }
            return 0;
        }
    }
}
