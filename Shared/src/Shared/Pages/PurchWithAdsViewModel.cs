/*
 * View model for a purchase screen that offers one level, all levels, or a restore of earlier
 * purchases. The constructor shows a loading message and starts a background fetch of product
 * descriptions, and each product returned fills one of two buttons through ShowProductInfo. Each
 * purchase or restore command hides the buttons, shows a store message, awaits
 * InAppPurchaseHelper, and passes the resulting state to HandlePurchaseResult. That method either
 * shows success, refreshes the lesson select view model and pops the view, or shows an error and
 * brings the buttons back after three seconds. UI-bound properties are changed through MainThread
 * because the awaits use ConfigureAwait(false).
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared.Helpers;
using Shared.Model;
using Shared.Server;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Shared.Pages;


public class PurchWithAdsViewModel : ViewModel
{
    /// <summary>
    /// Chooses whether ShowProductInfo shows a gray hint about the settings menu or empty text.
    /// </summary>
    private bool showAlsoAvailInSettings;
    /// <summary>
    /// Level priced and bought through Button1, and the level whose counts fill DescriptionText.
    /// </summary>
    private int levelNum;
    /// <summary>
    /// Asked to recheck progress after a successful purchase or restore; may be null.
    /// </summary>
    private LessonSelectPageViewModel lessonSelectViewModel;
    /// <summary>
    /// Told through PurchWithAdsClosedAfterNoThanks when the screen closes via No Thanks or
    /// CodeToRunBeforePoppingView; may be null.
    /// </summary>
    private ViewModel viewModelForClosingEvent;

    public PurchWithAdsViewModel(INavigation navigation, LessonSelectPageViewModel lessonSelectViewModel, ViewModel viewModelForClosingEvent, int levelNum, bool showAlsoAvailInSettings) : base(navigation)
    {
        this.showAlsoAvailInSettings = showAlsoAvailInSettings;
        this.lessonSelectViewModel = lessonSelectViewModel;
        this.viewModelForClosingEvent = viewModelForClosingEvent;
        this.levelNum = levelNum;

        // The description stays visible from the start and is hidden only by ShowLoadingAppStore.
        IsDescriptionVisible = true;

        // The loading text stays up until ShowProductInfo overwrites it; if no product arrives, it
        // remains.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            InstructionTextFontSize = 16;
            InstructionTextColor = Colors.White;
            InstructionText = "Loading product information.\n\nPlease wait.";
            IsInstructionVisible = true;
        });

        // In simulator mode Button2 becomes visible with placeholder text before any product info,
        // so the all-levels path can be tapped; a matching product later replaces the text.
        if (Global.IsSimulator)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Button2Text = "Simulator mode";
                Button2Visible = true;
            });
        }

        // The fetch is not awaited, so the constructor returns at once. A null list shows no
        // buttons and leaves the loading message. Each product is passed to ShowProductInfo on its
        // own.
        Task.Run(async () =>
        {
            var list = await InAppPurchaseHelper.GetProductDescriptions(levelNum).ConfigureAwait(false);
            list?.ForEach(o =>
            {
                ShowProductInfo(o);
            });
        });
        


        RestorePurchaseButtonText = "Restore Purchases";

        DescriptionText = PurchaseDescriptionHelper.GetLevelCounts(levelNum);

        // The top margin of the 140-size circle text is raised by the helper's height offset; for
        // example, a top of 10 with an offset of 4 becomes 14. Left, right and bottom are kept.
        var margin = FontSizeHelper.GetMarginForFont(KanaFont, 140);
        
        var heightOffsetPercent = FontSizeHelper.HeightOffsetPercentForCircleButton(KanaFont, 140);
        margin = new Thickness(margin.Left, margin.Top + heightOffsetPercent, margin.Right, margin.Bottom);

        CircleTextMargin = margin;
        CircleTextPadding = FontSizeHelper.GetPaddingForFont(KanaFont, 140);

        // Records that this screen was shown; the task is not awaited, so its result and errors
        // are not observed here.
        Task.Run(async () =>
        {
            await DB.SetADSPURCHASESCREENSHOWN();
        });
    }

    /// <summary>
    /// Logs the close and notifies the closing-event view model before the view is popped.
    /// </summary>
    public override void CodeToRunBeforePoppingView()
    {
        //log the person tapping the b or if the screen just closes for some other reason
        ServerHelper.SendCommentFireAndForget("Ads Premium Upgrade Screen Back X Hit", "Ads Premium Upgrade Screen Back X Hit");
        viewModelForClosingEvent?.PurchWithAdsClosedAfterNoThanks();
    }

    /// <summary>
    /// Called once per fetched product, so with two products the instruction text is set twice and
    /// the second call's text stands.
    /// </summary>
    private void ShowProductInfo(Plugin.InAppBilling.InAppBillingProduct product)
    {

        MainThread.BeginInvokeOnMainThread(() =>
        {
            InstructionTextFontSize = 14;
            InstructionTextColor = Colors.Gray;
            InstructionText = showAlsoAvailInSettings ? "Premium is also available in the settings menu." : "";
            IsInstructionVisible = true;

            // The all-products ID goes to Button2 with its localized price; any other ID goes to
            // Button1, labelled with levelNum. Both cases show the restore button.
            if (product.ProductId == InAppPurchaseHelper.GetAllProductsIDForApp())
            {
                Button2Text = "Upgrade for " + product.LocalizedPrice + " (40% off)";
                Button2Visible = true;
                RestorePurchasesButtonVisible = true;
            }
            else
            {
                Button1Text = $"Purchase Level {levelNum} for {product.LocalizedPrice}";
                Button1Visible = true;
                RestorePurchasesButtonVisible = true;
            }
        });
    }

    /// <summary>
    /// Hides both purchase buttons and the description, and shows which store is being contacted.
    /// Restore button visibility is left unchanged.
    /// </summary>
    private void ShowLoadingAppStore()
    {
        var appStoreCompany = Global.IsIOS ? "Apple" : "Google";

        MainThread.BeginInvokeOnMainThread(() =>
        {
            Button1Visible = false;
            Button2Visible = false;
            IsDescriptionVisible = false;
            InstructionTextColor = Colors.White;
            InstructionText = "Contacting " + appStoreCompany + " App Store.\n\nPlease wait.";
            IsInstructionVisible = true;
        });
    }

    /// <summary>
    /// Purchased and Restored both count as success. Every other state, including cancellation
    /// states from the plugin, takes the error branch.
    /// </summary>
    private void HandlePurchaseResult(Plugin.InAppBilling.PurchaseState purchaseResult)
    {
        if (purchaseResult == Plugin.InAppBilling.PurchaseState.Purchased ||
            purchaseResult == Plugin.InAppBilling.PurchaseState.Restored)
        {
            // Only a real purchase, not a restore, is logged on the first-load path, and only when
            // that flag is on.
            if (purchaseResult == Plugin.InAppBilling.PurchaseState.Purchased && Global.LogFirstLoadToPurchPath)
            {
                ServerHelper.SendCommentFireAndForget("LogFirstLoadToPurchPath", $"Purchase successful");
            }
            

            MainThread.BeginInvokeOnMainThread(() =>
            {
                InstructionTextFontSize = 18;
                InstructionTextColor = Theme.AffirmativeButtonColor;
                InstructionText = "Remove ad purchase successful!";
                IsInstructionVisible = true;
            });

            // Not awaited; the view is popped right after the success message is queued.
            lessonSelectViewModel?.CheckProgressDataFireAndForget();

            PopView();
        }
        else
        {
            // A generic message is replaced by InAppPurchaseHelper.ErrorMessage when that is
            // non-empty, and whichever text is shown is sent to the server along with the enum
            // value.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                InstructionTextFontSize = 15;
                InstructionTextColor = Colors.Orange;
                InstructionText = "There was an error with the purchasing process.";

                if (!string.IsNullOrEmpty(InAppPurchaseHelper.ErrorMessage))
                {
                    InstructionText = InAppPurchaseHelper.ErrorMessage;
                }

                ServerHelper.SendCommentFireAndForget("Purch error", $"Purch error.  enum: {purchaseResult} : {InstructionText}");

                IsInstructionVisible = true;

                // The 3000 ms wait runs off the main thread so the UI stays responsive, then the
                // buttons come back through the main-thread helper.
                Task.Run(async () =>
                {
                    await Task.Delay(3000);
                    ShowPurchButtonsAgainOnMainThread();
                });
            });
        }
    }

    /// <summary>
    /// Restores both purchase buttons and the description and hides the status line, leaving the
    /// screen as it was after products loaded.
    /// </summary>
    private void ShowPurchButtonsAgainOnMainThread()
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
    /// Each read returns a new Command. The view is popped first, then the closing-event view model
    /// is notified.
    /// </summary>
    public ICommand NoThanksButtonHit
    {
        get
        {
            return new Command(async () =>
            {
                ServerHelper.SendCommentFireAndForget("No thanks button hit", "No thanks button hit");
                PopView();
                viewModelForClosingEvent?.PurchWithAdsClosedAfterNoThanks();
            });
        }
    }

    /// <summary>
    /// Buys only levelNum; the message is shown before the await so the store dialog has a status
    /// behind it.
    /// </summary>
    public ICommand Button1Tapped
    {
        get
        {
            return new Command(async () =>
            {
                ShowLoadingAppStore();

                ServerHelper.SendCommentFireAndForget("Purch single level hit", "Purch single level hit");

                // ConfigureAwait(false) lets the continuation run off the UI thread, which is why
                // HandlePurchaseResult routes its UI changes through MainThread.
                var purchaseResult = await InAppPurchaseHelper.PurchaseLevel(levelNum).ConfigureAwait(false);

                HandlePurchaseResult(purchaseResult);
            });
        }
    }

    /// <summary>
    /// Buys all levels through the same flow as Button1.
    /// </summary>
    public ICommand Button2Tapped
    {
        get
        {
            return new Command(async () =>
            {
                ShowLoadingAppStore();

                ServerHelper.SendCommentFireAndForget("Purch all levels hit", "Purch all levels hit");

                var purchaseResult = await InAppPurchaseHelper.PurchaseAll().ConfigureAwait(false);
                
                HandlePurchaseResult(purchaseResult);
            });
        }
    }

    /// <summary>
    /// Restore reuses HandlePurchaseResult, so a Restored state closes the screen as a purchase
    /// does.
    /// </summary>
    public ICommand RestorePurchasesTapped
    {
        get
        {
            return new Command(async () =>
            {
                ShowLoadingAppStore();

                ServerHelper.SendCommentFireAndForget("Restore purch hit", "Restore purch hit");

                var purchaseResult = await InAppPurchaseHelper.RestorePurchases().ConfigureAwait(false);

                HandlePurchaseResult(purchaseResult);
            });
        }
    }

    /// <summary>
    /// Bindable properties below each keep a backing field and assign it through Set from the
    /// ViewModel base class. The circle margin and padding are computed once in the constructor.
    /// </summary>
    private Thickness circleTextMargin;
    public Thickness CircleTextMargin
    {
        get
        {
            return circleTextMargin;
        }
        set
        {
            Set(ref circleTextMargin, value);
        }
    }

    private Thickness circleTextPadding;
    public Thickness CircleTextPadding
    {
        get
        {
            return circleTextPadding;
        }
        set
        {
            Set(ref circleTextPadding, value);
        }
    }

    private string topLevelTitle;
    public string TopLevelTitle
    {
        get
        {
            return topLevelTitle;
        }
        set
        {
            Set(ref topLevelTitle, value);
        }
    }

    private string topLevelDescription;
    public string TopLevelDescription
    {
        get
        {
            return topLevelDescription;
        }
        set
        {
            Set(ref topLevelDescription, value);
        }
    }

    private string botLevelDescription;
    public string BotLevelDescription
    {
        get
        {
            return botLevelDescription;
        }
        set
        {
            Set(ref botLevelDescription, value);
        }
    }

    private bool button1Visible;
    public bool Button1Visible
    {
        get
        {
            return button1Visible;
        }
        set
        {
            Set(ref button1Visible, value);
        }
    }

    private bool button2Visible;
    public bool Button2Visible
    {
        get
        {
            return button2Visible;
        }
        set
        {
            Set(ref button2Visible, value);
        }
    }

    private string restorePurchaseButtonText;
    public string RestorePurchaseButtonText
    {
        get
        {
            return restorePurchaseButtonText;
        }
        set
        {
            Set(ref restorePurchaseButtonText, value);
        }
    }

    private bool restorePurchasesButtonVisible;
    public bool RestorePurchasesButtonVisible
    {
        get
        {
            return restorePurchasesButtonVisible;
        }
        set
        {
            Set(ref restorePurchasesButtonVisible, value);
        }
    }

    private string button1Text;
    public string Button1Text
    {
        get
        {
            return button1Text;
        }
        set
        {
            Set(ref button1Text, value);
        }
    }

    private string button2Text;
    public string Button2Text
    {
        get
        {
            return button2Text;
        }
        set
        {
            Set(ref button2Text, value);
        }
    }

    /// <summary>
    /// Single status line shared by every state: loading, product hint, store contact, success and
    /// error.
    /// </summary>
    private string instructionText;
    public string InstructionText
    {
        get
        {
            return instructionText;
        }
        set
        {
            Set(ref instructionText, value);
        }
    }

    private string descriptionText;
    public string DescriptionText
    {
        get
        {
            return descriptionText;
        }
        set
        {
            Set(ref descriptionText, value);
        }
    }

    private string errorText;
    public string ErrorText
    {
        get
        {
            return errorText;
        }
        set
        {
            Set(ref errorText, value);
        }
    }

    private bool isInstructionVisible;
    public bool IsInstructionVisible
    {
        get
        {
            return isInstructionVisible;
        }
        set
        {
            Set(ref isInstructionVisible, value);
        }
    }

    private bool isDescriptionVisible;
    public bool IsDescriptionVisible
    {
        get
        {
            return isDescriptionVisible;
        }
        set
        {
            Set(ref isDescriptionVisible, value);
        }
    }

    private bool isErrorVisible;
    public bool IsErrorVisible
    {
        get
        {
            return isErrorVisible;
        }
        set
        {
            Set(ref isErrorVisible, value);
        }
    }

    /// <summary>
    /// Color and font size change together with InstructionText: loading 16 white, product hint 14
    /// gray, success 18 affirmative, error 15 orange. The store message keeps the current size.
    /// </summary>
    private Color instructionTextColor;
    public Color InstructionTextColor
    {
        get
        {
            return instructionTextColor;
        }
        set
        {
            Set(ref instructionTextColor, value);
        }
    }

    private int instructionTextFontSize;
    public int InstructionTextFontSize
    {
        get
        {
            return instructionTextFontSize;
        }
        set
        {
            Set(ref instructionTextFontSize, value);
        }
    }
}
