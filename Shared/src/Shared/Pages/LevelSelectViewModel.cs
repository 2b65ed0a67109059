/*
 * Builds the level list for the level select screen and sends the user onward when a row is
 * tapped. The constructor starts Initialize on a background task, which waits for the database,
 * reads the tier 1 levels and adds the rows to RowDatas on the main thread. RowSelected picks the
 * next page from the app flavour flags in Global. For some flavours it uses the per-level
 * description counters kept in SETTINGS, which GetLevelDescriptionShownCountAndIncrementIfNeeded
 * reads, increments and saves. The remaining commands push other pages or change settings rows,
 * and some are shown only when Global.IsForMe is set.
 */
using Microsoft.Maui.ApplicationModel;
using Shared.Controls;
using Shared.Extensions;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Pages.Settings;
using Shared.Pages.UtilityPages;
using System.Collections.Generic;
using System.Windows.Input;

namespace Shared.Pages
{
	public class LevelSelectViewModel : ViewModel
	{
		#region Public Fields

		/// <summary>
		/// Get-only, so the list keeps the same collection for the view model's life; Initialize
		/// fills it in place rather than replacing it.
		/// </summary>
		public RangeObservableCollection<LevelRowData> RowDatas { get; } = new RangeObservableCollection<LevelRowData>();

		#endregion

		#region Constructor
		public LevelSelectViewModel(INavigation navigation) : base(navigation)
		{
			loggerViewDescription = "Level Select Page";
			Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Constructing");

			ListMargins = new Microsoft.Maui.Thickness(0, Global.TopiOSSafeAreaMargin, 0, Global.BotiOSSafeAreaMargin);
			IsForMeButtonsVisible = IsUtilityBarVisible = Global.IsForMe;
			// Runs without being awaited, so the constructor returns before any rows exist and
			// RowDatas fills in later.
			Task.Run(async () => { await Initialize(); });
		}
		#endregion Constructor


		private async Task Initialize()
		{
            // Levels are only queried after the database reports it has loaded.
            await DB.WaitTillLoadedAsync();

            Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Initializing 10");

            // ConfigureAwait(false) lets the rest of this method run on a pool thread, which is
            // why the rows are added through the main thread below.
            List<Model.SqlEntities.L> tempLevels = (await DB.GetLevelsForTier(1).ConfigureAwait(false)).ToList();
			// The row layout is: one row for the first level with both flags true, then one plain
			// row per level, then another row for the first level with flags true and false.
			List<LevelRowData> utilityContainingRowDatas = new List<LevelRowData>();
			utilityContainingRowDatas.Add(new LevelRowData(this, tempLevels[0], true, true));

			tempLevels.ForEach(o => utilityContainingRowDatas.Add(new LevelRowData(this, o, false, false)));

			if (tempLevels.Count > 0)
				utilityContainingRowDatas.Add(new LevelRowData(this, tempLevels[0], true, false));

			Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Initializing 20");

			// RowDatas feeds the bound list, so it is changed on the main thread, and all rows go
			// in with a single AddRange call.
			MainThread.BeginInvokeOnMainThread(() =>{
                RowDatas.AddRange(utilityContainingRowDatas);
			});

			Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Initializing 30");
        }


        #region Public Properties
        bool isUtilityBarVisible;
        public bool IsUtilityBarVisible
        {
            get => isUtilityBarVisible;
            set => Set(ref isUtilityBarVisible, value);
        }

        /// <summary>
        /// Stays grey and "NA" below until something assigns these properties.
        /// </summary>
        Microsoft.Maui.Graphics.Color serverStatusColor = Microsoft.Maui.Graphics.Colors.Grey;
        public Microsoft.Maui.Graphics.Color ServerStatusColor
        {
            get => serverStatusColor;
            set => Set(ref serverStatusColor, value);
        }

        string serverStatusString = "NA";
        public string ServerStatusString
        {
            get => serverStatusString;
            set => Set(ref serverStatusString, value);
        }

        public ICommand CordEditorButtonHit
        {
            // Each read of a command property builds a new Command instance.
            get => new Microsoft.Maui.Controls.Command(async () => await Navigation.PushAsync(new CordEditor()).ConfigureAwait(false));
        }

        public ICommand CommentListButtonHit
        {
            // The comments are fetched from the server first, so the page is only pushed once that
            // request completes.
            get => new Microsoft.Maui.Controls.Command(async () => await Navigation.PushAsync(new CommentsList(await Server.ServerHelper.GetComments())).ConfigureAwait(false));
        }

        public ICommand Test1ButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () =>
            {
                await ShowAd("test button");
            });
        }

        public ICommand Test2ButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () =>
            {
                await Navigation.PushAsync(new PurchWithAdsPage(null, null, -1, true)).ConfigureAwait(false);
            });
        }

        public ICommand Test3ButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () =>
            {
                // Clears the monetization strategy before opening settings.
                Global.MonetizationStrat = MonetizationStrat.None;
                await Navigation.PushAsync(new SettingsPage()).ConfigureAwait(false);
            });
        }

        public ICommand Test4ButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () =>
            {
                Global.MonetizationStrat = MonetizationStrat.Ads;

                // Resets three SETTINGS flags to 0 after switching the strategy to ads.
                await DB.ExecuteAsync("UPDATE SETTINGS SET FIRSTLESSONCOMPLETED = 0").ConfigureAwait(false);

                await DB.ExecuteAsync("UPDATE SETTINGS SET RATEMESHOWN = 0").ConfigureAwait(false);
                await DB.ExecuteAsync("UPDATE SETTINGS SET ADSPURCHASESCREENSHOWN = 0").ConfigureAwait(false);

                // The awaits above use ConfigureAwait(false) and may resume off the UI thread, so
                // navigation is sent back to the main thread.
                MainThread.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new SettingsPage()).ConfigureAwait(false));

            });
        }

        public ICommand Test5ButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () =>
            {
                // Writes the level 1 progress records and then all learned records to the console,
                // one line per record.
                List<Model.SqlEntities.Prog> progsInLevel1 = await DB.GetProgsInLevel(1);

                Console.WriteLine("---------- Level Progs ------------");
                progsInLevel1.ForEach(o => Console.WriteLine($"    {o.CLOUDUNID}  level: {o.LEVEL_NUM}  eToKPass: {o.ETOK_PASS}  eToKNext: {o.ETOK_NEXTR} kToEPass: {o.KTOE_PASS}  kToENext: {o.KTOE_NEXTR}"));

                List<Model.SqlEntities.Prog> allLearnedProgs = await DB.GetLearnedProgs();

                Console.WriteLine("---------- Learned ------------");
                allLearnedProgs.ForEach(o => Console.WriteLine($"    {o.CLOUDUNID}  level: {o.LEVEL_NUM}  eToKPass: {o.ETOK_PASS}  eToKNext: {o.ETOK_NEXTR} kToEPass: {o.KTOE_PASS}  kToENext: {o.KTOE_NEXTR}"));

            });
        }

        public ICommand Test6ButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () =>
            {
                // Sets PURCH1 to 1, then opens settings on the main thread for the same reason as
                // in Test4ButtonHit.
                await DB.ExecuteAsync("UPDATE SETTINGS SET PURCH1 = 1").ConfigureAwait(false);
                MainThread.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new SettingsPage()).ConfigureAwait(false));

            });
        }

        bool isForMeButtonsVisible;
        public bool IsForMeButtonsVisible
        {
            get => isForMeButtonsVisible;
            set => Set(ref isForMeButtonsVisible, value);
        }

        public ICommand ReviewButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () => await Navigation.PushAsync(new SuperReview()).ConfigureAwait(false));
        }

        public ICommand HandsFreeButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () =>{ await Navigation.PushAsync(new HandsFreeReview()).ConfigureAwait(false); });
        }

        public ICommand JParserButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () =>{ await Navigation.PushAsync(new Pages.ForMe.JParserInputView()).ConfigureAwait(false); });
        }

        public ICommand AutoParserButtonHit
        {
            get => new Microsoft.Maui.Controls.Command(async () => { await Navigation.PushAsync(new Pages.ForMe.AutoParser.AutoParserInputView()).ConfigureAwait(false); });
        }

        public ICommand LoadButtonHit
        {
            // Calls the loader synchronously when the command runs.
            get => new Microsoft.Maui.Controls.Command(() => { Model.ForMeLoader.Loader.Load(); });
        }


        Thickness listMargins;
        public Thickness ListMargins
        {
            get => listMargins;
            set => Set(ref listMargins, value);
        }
        #endregion

        /// <summary>
        /// Chooses the next page from the flavour flags; if neither branch applies, tapping a row
        /// does nothing.
        /// </summary>
        public void RowSelected(LevelRowData selectedLevelRowData)
        {
            Global.ActivityLogger.LogPageSegue(loggerViewDescription, $"Level selected: {selectedLevelRowData.DetailTitle}");

            if (Global.IsGram || Global.IsKorean || Global.IsForMe)
            {
                // This call also increments and saves the counter, so each tap in this branch
                // counts as one showing.
                int countShown = GetLevelDescriptionShownCountAndIncrementIfNeeded(selectedLevelRowData);
                // With a stored count starting at 0, the first three taps see 0, 1 and 2 and open
                // the description; the fourth sees 3 and goes straight to lesson select.
                if (countShown < 3)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // It can only have been selected if it is not locked and if somebody isn't downloading.
						await Navigation.PushAsync(new LevelDescriptionView(selectedLevelRowData)).ConfigureAwait(false);
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // It can only have been selected if it is not locked and if somebody isn't downloading.
						await Navigation.PushAsync(new LessonSelectPage(selectedLevelRowData.l.pk, selectedLevelRowData.l.sortOrder, selectedLevelRowData.CircleBackgroundColor)).ConfigureAwait(false);
                    });
                }
            }
            else if (Global.IsKanji)
            {
                // In this flavour sortOrder 1 opens lessons directly and every other level opens
                // the sub-level page.
                if (selectedLevelRowData.l.sortOrder == 1)
                {
                    // special case for iteration one level 1 is katakana. For now we don't want description for it.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // It can only have been selected if it is not locked and if somebody isn't downloading.
						await Navigation.PushAsync(new LessonSelectPage(selectedLevelRowData.l.pk, selectedLevelRowData.l.sortOrder, selectedLevelRowData.CircleBackgroundColor)).ConfigureAwait(false);
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        // It can only have been selected if it is not locked and if somebody isn't downloading.
						await Navigation.PushAsync(new SubLevelSelectPage(selectedLevelRowData.l.sortOrder, selectedLevelRowData.CircleBackgroundColor)).ConfigureAwait(false);
                    });
                }
            }
        }

        /// <summary>
        /// For sortOrder 1 to 10, returns that level's stored count and adds one to it only while
        /// it is below 3, so the stored value stops at 3. Any other sortOrder leaves the settings
        /// unchanged and returns -1, which RowSelected treats as below 3, so those levels open the
        /// description on every tap.
        /// </summary>
        private int GetLevelDescriptionShownCountAndIncrementIfNeeded(LevelRowData selectedLevelRowData)
        {
            // The settings row is read, changed in memory and written back below.
            Model.SqlEntities.SETTINGS mSettings = DB.GetSettings();
            int ret = -1;

            switch (selectedLevelRowData.l.sortOrder)
            {
                case 1:
                    ret = mSettings.LVLDESCSHOWNCOUNT1;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT1 = mSettings.LVLDESCSHOWNCOUNT1 + 1;
                    break;
                case 2:
                    ret = mSettings.LVLDESCSHOWNCOUNT2;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT2 = mSettings.LVLDESCSHOWNCOUNT2 + 1;
                    break;
                case 3:
                    ret = mSettings.LVLDESCSHOWNCOUNT3;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT3 = mSettings.LVLDESCSHOWNCOUNT3 + 1;
                    break;
                case 4:
                    ret = mSettings.LVLDESCSHOWNCOUNT4;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT4 = mSettings.LVLDESCSHOWNCOUNT4 + 1;
                    break;
                case 5:
                    ret = mSettings.LVLDESCSHOWNCOUNT5;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT5 = mSettings.LVLDESCSHOWNCOUNT5 + 1;
                    break;
                case 6:
                    ret = mSettings.LVLDESCSHOWNCOUNT6;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT6 = mSettings.LVLDESCSHOWNCOUNT6 + 1;
                    break;
                case 7:
                    ret = mSettings.LVLDESCSHOWNCOUNT7;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT7 = mSettings.LVLDESCSHOWNCOUNT7 + 1;
                    break;
                case 8:
                    ret = mSettings.LVLDESCSHOWNCOUNT8;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT8 = mSettings.LVLDESCSHOWNCOUNT8 + 1;
                    break;
                case 9:
                    ret = mSettings.LVLDESCSHOWNCOUNT9;
                    if (ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT9 = mSettings.LVLDESCSHOWNCOUNT9 + 1;
                    break;
                case 10:
                    ret = mSettings.LVLDESCSHOWNCOUNT10;
                    if(ret < 3)
                        mSettings.LVLDESCSHOWNCOUNT10 = mSettings.LVLDESCSHOWNCOUNT10 + 1;
                    break;
            }

            // Blocks until the update finishes and writes even when no counter changed.
            DB.UpdateAsync(mSettings).GetAwaiter().GetResult(); 
            return ret;

        }
    }
}
