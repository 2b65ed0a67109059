/*
 * Runs the in-app purchase screen for one lesson level. The constructor shows a loading message
 * and then fetches product descriptions on a background task. Each returned product fills either
 * the single-level button or the all-levels button, with its localized price. The purchase and
 * restore commands share one path: ShowLoadingAppStore hides the buttons, the helper call is
 * awaited, and HandlePurchaseResult shows the outcome. On success it refreshes the lesson select
 * page and closes this page; on failure it brings the buttons back. Awaits use
 * ConfigureAwait(false), so every bound-property update is posted to the main thread.
 */
using Microsoft.Maui.ApplicationModel;
using Plugin.InAppBilling;
using Shared.Helpers;
using Shared.Server;
using System.Windows.Input;

namespace Shared.Pages
{
    public class PurchasePageViewModel : ViewModel
    {
        /// <summary>
        /// The level being sold; it sets which products are fetched, the Button1 label and which
        /// level PurchaseLevel buys.
        /// </summary>
        int levelNum;
        /// <summary>
        /// The calling page's view model, asked to recheck progress after a successful purchase or
        /// restore.
        /// </summary>
        private LessonSelectPageViewModel lessonSelectViewModel;

        public PurchasePageViewModel(
            INavigation navigation,
            LessonSelectPageViewModel lessonSelectViewModel,
            int levelNum)
            : base(navigation)
        {
            this.lessonSelectViewModel = lessonSelectViewModel;
            this.levelNum = levelNum;
            IsDescriptionVisible = true;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                InstructionTextColor = Colors.White;
                InstructionText = "Loading product information.\n\nPlease wait.";
                IsInstructionVisible = true;
            });

            // Runs without being awaited, so the constructor returns before prices arrive. If
            // products comes back null, no button is shown and the loading message stays up.
            Task.Run(async () =>
            {
                var products = await InAppPurchaseHelper.GetProductDescriptions(this.levelNum).ConfigureAwait(false);
                products?.ForEach(o => this.ShowProductInfo(o));
            });

            RestorePurchaseButtonText = "Restore Purchases";

            DescriptionText = PurchaseDescriptionHelper.GetLevelCounts(levelNum);

            // The same size, 140, goes to all three font helpers; change them together so margin
            // and padding stay consistent.
            var margin = FontSizeHelper.GetMarginForFont(KanaFont, 140);
            var heightOffset = FontSizeHelper.HeightOffsetPercentForCircleButton(KanaFont, 140);
            // Thickness cannot be changed in place, so a new one is built with only the top edge
            // moved down by the height offset.
            margin = new Thickness(margin.Left, margin.Top + heightOffset, margin.Right, margin.Bottom);
            CircleTextMargin = margin;
            CircleTextPadding = FontSizeHelper.GetPaddingForFont(KanaFont, 140);
        }

        private void ShowProductInfo(InAppBillingProduct product)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsInstructionVisible = false;
                // Only the all-products ID goes to Button2; any other product ID is treated as
                // this level's product and goes to Button1.
                if (product.ProductId == InAppPurchaseHelper.GetAllProductsIDForApp())
                {
                    this.Button2Text = $"Unlock for {product.LocalizedPrice} (40% off)";
                    this.Button2Visible = true;
                    this.RestorePurchasesButtonVisible = true;
                }
                else
                {
                    this.Button1Text = $"Purchase Level {levelNum} for {product.LocalizedPrice}";
                    this.Button1Visible = true;
                    this.RestorePurchasesButtonVisible = true;
                }
            });
        }

        #region Purchase Logic

        private void ShowLoadingAppStore()
        {
            // The store name is chosen from the platform before dispatching; the UI changes run on
            // the main thread.
            var appStoreCompany = Global.IsIOS ? "Apple" : "Google";
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.Button1Visible = false;
                this.Button2Visible = false;
                this.IsDescriptionVisible = false;
                this.InstructionTextColor = Colors.White;
                this.InstructionText = $"Contacting {appStoreCompany} App Store.\n\nPlease wait.";
                this.IsInstructionVisible = true;
            });
        }

        private void HandlePurchaseResult(PurchaseState purchaseResult)
        {
            // Restored is handled the same as Purchased, but the first-load-to-purchase log is
            // sent only for a new purchase when that flag is on.
            if (purchaseResult == PurchaseState.Purchased || purchaseResult == PurchaseState.Restored)
            {
				if(purchaseResult == PurchaseState.Purchased && Global.LogFirstLoadToPurchPath)
					ServerHelper.SendCommentFireAndForget($"LogFirstLoadToPurchPath", "Purchase successful");

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.InstructionTextColor = Theme.AffirmativeButtonColor;
                    this.InstructionText = $"Purchase successful!";
                    this.IsInstructionVisible = true;

                    // Progress is rechecked before the page closes, so the lesson list can show
                    // the newly unlocked content.
                    lessonSelectViewModel.CheckProgressDataFireAndForget();

					// The delay runs on a pool thread so the main thread is not blocked; the
					// success message stays visible for 1.5 seconds before PopView.
					Task.Run(async () =>
					{
						await Task.Delay(1500);
						PopView();
					});
                });
            }
			else
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					InstructionTextColor = Colors.Orange;
					InstructionText = $"There was an error with the purchasing process.";
					// A non-empty message from the purchase helper replaces the generic error
					// text.
					if (!string.IsNullOrEmpty(InAppPurchaseHelper.ErrorMessage))
					{
						InstructionText = InAppPurchaseHelper.ErrorMessage;
					}

					// Sent after InstructionText is final, so the log holds the enum value plus
					// the exact message the user saw.
					ServerHelper.SendCommentFireAndForget($"Purch error", $"Purch error.  enum: {purchaseResult} : {InstructionText}");

					IsInstructionVisible = true;

					// The error stays on screen for 3 seconds before the purchase buttons come
					// back.
					Task.Run(async () =>
					{
						await Task.Delay(3000);
						ShowPurchButtonsAgainOnMainThread();
					});
				});
			}
		}

        /// <summary>
        /// Reverses ShowLoadingAppStore: both purchase buttons and the description are shown again
        /// and the instruction text is hidden.
        /// </summary>
        void ShowPurchButtonsAgainOnMainThread()
        {
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Button1Visible = true;
				Button2Visible = true;
				IsDescriptionVisible = true;
				IsInstructionVisible = false;
			});
		}

		/// <summary>
		/// Closes the page with no store call.
		/// </summary>
		public ICommand NoThanksButtonHit => new Command(async () =>
		{
			ServerHelper.SendCommentFireAndForget($"No thanks button hit", "No thanks button hit");
			PopView();

		});

		/// <summary>
		/// Buys only this level; Button1 is the one labeled with the single-level price in
		/// ShowProductInfo.
		/// </summary>
		public ICommand Button1Tapped => new Command(async () =>
		{
			ShowLoadingAppStore();
			ServerHelper.SendCommentFireAndForget($"Purch all levels hit", "Purch all levels hit");
			var result = await InAppPurchaseHelper.PurchaseLevel(levelNum).ConfigureAwait(false);
			HandlePurchaseResult(result);
		});

		/// <summary>
		/// Buys every level; Button2 is the one shown for the all-products ID.
		/// </summary>
		public ICommand Button2Tapped => new Command(async () =>
		{
			ShowLoadingAppStore();
			ServerHelper.SendCommentFireAndForget($"Purch single level hit", "Purch single level hit");
			var result = await InAppPurchaseHelper.PurchaseAll().ConfigureAwait(false);
			HandlePurchaseResult(result);
		});

		/// <summary>
		/// Follows the same loading, await and result path as the purchase commands, so a restored
		/// result also ends with the page closing.
		/// </summary>
		public ICommand RestorePurchasesTapped => new Command(async () =>
		{
			ShowLoadingAppStore();
			ServerHelper.SendCommentFireAndForget($"Restore purch hit", "Restore purch hit");
			var result = await InAppPurchaseHelper.RestorePurchases().ConfigureAwait(false);
			HandlePurchaseResult(result);
		});

		#endregion

		#region ViewModel Properties

		Thickness circleTextMargin;
		public Thickness CircleTextMargin
		{
			get { return circleTextMargin; }
			set { Set(ref circleTextMargin, value); }
		}

		Thickness circleTextPadding;
		public Thickness CircleTextPadding
		{
			get { return circleTextPadding; }
			set { Set(ref circleTextPadding, value); }
		}

		string topLevelTitle;
		public string TopLevelTitle
		{
			get { return topLevelTitle; }
			set { Set(ref topLevelTitle, value); }
		}

		string topLevelDescription;
		public string TopLevelDescription
		{
			get { return topLevelDescription; }
			set { Set(ref topLevelDescription, value); }
		}

		string botLevelDescription;
		public string BotLevelDescription
		{
			get { return botLevelDescription; }
			set { Set(ref botLevelDescription, value); }
		}

		bool button1Visible;
		public bool Button1Visible
		{
			get { return button1Visible; }
			set { Set(ref button1Visible, value); }
		}

		bool button2Visible;
		public bool Button2Visible
		{
			get { return button2Visible; }
			set { Set(ref button2Visible, value); }
		}

		string restorePurchaseButtonText;
		public string RestorePurchaseButtonText
		{
			get { return restorePurchaseButtonText; }
			set { Set(ref restorePurchaseButtonText, value); }
		}

		bool restorePurchasesButtonVisible;
		public bool RestorePurchasesButtonVisible
		{
			get { return restorePurchasesButtonVisible; }
			set { Set(ref restorePurchasesButtonVisible, value); }
		}

		string button1Text;
		public string Button1Text
		{
			get { return button1Text; }
			set { Set(ref button1Text, value); }
		}

		string button2Text;
		public string Button2Text
		{
			get { return button2Text; }
			set { Set(ref button2Text, value); }
		}

		string instructionText;
		public string InstructionText
		{
			get { return instructionText; }
			set { Set(ref instructionText, value); }
		}

		string descriptionText;
		public string DescriptionText
		{
			get { return descriptionText; }
			set { Set(ref descriptionText, value); }
		}

		string errorText;
		public string ErrorText
		{
			get { return errorText; }
			set { Set(ref errorText, value); }
		}

		bool isInstructionVisible;
		public bool IsInstructionVisible
		{
			get { return isInstructionVisible; }
			set { Set(ref isInstructionVisible, value); }
		}

		bool isDescriptionVisible;
		public bool IsDescriptionVisible
		{
			get { return isDescriptionVisible; }
			set { Set(ref isDescriptionVisible, value); }
		}

		bool isErrorVisible;
		public bool IsErrorVisible
		{
			get { return isErrorVisible; }
			set { Set(ref isErrorVisible, value); }
		}

		/// <summary>
		/// White while loading or contacting the store, the theme's affirmative color on success,
		/// orange on error.
		/// </summary>
		Color instructionTextColor;
		public Color InstructionTextColor
		{
			get { return instructionTextColor; }
			set { Set(ref instructionTextColor, value); }
		}


		#endregion
	}
}
