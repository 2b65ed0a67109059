/*
 * Base class for page view models. It keeps the page's INavigation, hands out commands for the
 * back, settings and grid buttons, and mirrors Theme colors into bindable properties. The
 * constructor sets the chart font and margin, calls SetColorScheme, and subscribes to Global's
 * FontChanged and ColorSchemeChanged events. Later scheme changes rerun SetColorScheme, and font
 * changes re-raise the computed font properties. ShowAd either pushes a purchase page or polls the
 * Admob plugin until an interstitial has loaded. Navigation and color updates are marshalled to
 * the main thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using static Shared.Global;
using Shared.Helpers;
using Shared.Server;
using Plugin.MauiMTAdmob;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Shared
{
    public abstract class ViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by every view model instance, so a settings page opened from any page blocks a
        /// second push until a back action or PopView clears it.
        /// </summary>
        private static bool isShowingSettings = false;

        public ViewModel(INavigation navigation)
        {
            Navigation = navigation;

            // The margin nudges Hangul text 3 units down on platforms other than iOS and shrinks
            // the bottom by the same amount.
            KoreanChartFont = KoreanFontForCharts();
            HangulChartTextMargin = IsIOS
                ? new Thickness(0)
                : new Thickness(0, 3, 0, -3);

            // SetColorScheme only queues work on the main thread, so the color properties may
            // still be unset when the constructor returns.
            SetColorScheme();

            Global.FontChanged += App_FontChanged;
            Global.ColorSchemeChanged += App_ColorSchemeChanged;
        }

        public ICommand BackButtonHit
        {
            get
            {
                // A new Command is built on each read of the property. The virtual hook runs
                // before the pop, while the page is still on the stack.
                return new Command(async () =>
                {
                    isShowingSettings = false;
                    CodeToRunBeforePoppingView();
                    PopView();
                });
            }
        }

        public void PopView()
        {
            // Popping runs on the main thread without animation. The flag is cleared here too
            // because PopView can be called directly, not only through BackButtonHit.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                isShowingSettings = false;
                await Navigation.PopAsync(false).ConfigureAwait(false);
            });
        }

        public ICommand SettingsButtonHit
        {
            get
            {
                return new Command(async () =>
                {
                    // The flag is set before the push is awaited, so a second tap during the push
                    // sees it and no second settings page is stacked.
                    if (!isShowingSettings)
                    {
                        isShowingSettings = true;
                        await Navigation.PushAsync(new Pages.Settings.SettingsPage(), false).ConfigureAwait(false);
                    }
                });
            }
        }

        public ICommand GridButtonHit
        {
            get
            {
                return new Command(async () =>
                {
                    // The grid always opens read-only. Tablets get a dedicated grid page and
                    // phones get the regular one.
                    bool isEditable = false;
                    if (IsTablet)
                    {
                        await Navigation.PushAsync(new Pages.AppSpecific.Kanji.KanjiTabletGridPage(Navigation, isEditable, false), false).ConfigureAwait(false);
                    } 
                    else
                    {
                        await Navigation.PushAsync(new Pages.AppSpecific.Kanji.KanjiGridPage(Navigation, isEditable, false, null), false).ConfigureAwait(false);
                    }
                });
            }
        }

        public INavigation Navigation { get; set; }

        public Color AffirmativeButtonColor { get => Theme.AffirmativeButtonColor; }
        public Color ButtonBackground { get => Theme.ButtonBackgroundColor; }
        public Color FlatOrange { get => Theme.FlatOrange; }
        public Color FlatRed { get => Theme.FlatRed; }
        public Color FlatGrey { get => Theme.LightFlatGreyShadow; }
        public Color FlatLightBlue { get => Theme.FlatLightBlue; }

        public bool IsIOS { get => Shared.Global.IsIOS; }
        public bool IsAndroid { get => Shared.Global.IsAndroid; }
        public bool IsDebug { get => Shared.Global.IsDebug; }

        public void SetColorScheme()
        {
            // Runs on the main thread so property-changed notifications reach bindings on the UI
            // thread. If ColorScheme is neither Dark nor Light, both flags are false and the light
            // colors are used, since each choice tests only IsDarkMode.
            MainThread.BeginInvokeOnMainThread(() =>
            { 
                IsDarkMode = ColorScheme == ColorSchemes.Dark;
                IsLightMode = ColorScheme == ColorSchemes.Light;

//Non-Native Colors
                BackgroundColor = IsDarkMode
                    ? Theme.DarkFlatBlue
                    : Theme.LightFlatGrey;

                BackgroundColorShadow = IsDarkMode
                    ? Theme.DarkFlatBlueShadow
                    : Theme.LightFlatGreyShadow;

                PrimaryTextColor100 = IsDarkMode
                    ? Theme.PrimaryTextColor100_Dark
                    : Theme.PrimaryTextColor100_Light;

                PrimaryTextColor70 = IsDarkMode
                    ? Theme.PrimaryTextColor70_Dark
                    : Theme.PrimaryTextColor70_Light;

                // The popup and shadow colors swap between schemes: in dark mode the popup is
                // off-white over dark blur shadows, and in light mode it is dark blue over
                // off-white shadows.
                PopupWindowColor = IsDarkMode 
                    ? Theme.PopupWindowColor 
                    : Theme.BackGroundColor;

                WindowShadow = IsDarkMode 
                    ? Theme.WindowShadowColor 
                    : Theme.PopupWindowColor;

                WindowShadowDark = IsDarkMode 
                    ? Theme.WindowShadowColorDark 
                    : Theme.PopupWindowColor;
            });
        }

        Thickness hangulChartTextMargin;
        public Thickness HangulChartTextMargin
        {
            get => hangulChartTextMargin;
            // Set raises PropertyChanged only when the value differs, and the false argument stops
            // it from broadcasting a message.
            set => Set(ref hangulChartTextMargin, value, false, nameof(HangulChartTextMargin));
        }

        string koreanChartFont;
        public string KoreanChartFont
        {
            get => koreanChartFont;
            set => Set(ref koreanChartFont, value, false, nameof(KoreanChartFont));
        }

        //Color Properties
        internal string loggerViewDescription = "View description not set";

        Color textColor;
        public Color TextColor { get => textColor; set => Set(ref textColor, value, false, nameof(TextColor)); }

        Color backgroundColor;
        public Color BackgroundColor { get => backgroundColor; set => Set(ref backgroundColor, value, false, nameof(BackgroundColor)); }

        Color backgroundColorShadow;
        public Color BackgroundColorShadow { get => backgroundColorShadow; set => Set(ref backgroundColorShadow, value, false, nameof(BackgroundColorShadow)); }

        Color primaryTextColor100;
        public Color PrimaryTextColor100 { get => primaryTextColor100; set => Set(ref primaryTextColor100, value, false, nameof(PrimaryTextColor100)); }

        Color primaryTextColor70;
        public Color PrimaryTextColor70 { get => primaryTextColor70; set => Set(ref primaryTextColor70, value, false, nameof(PrimaryTextColor70)); }

        Color windowShadow;
        public Color WindowShadow { get => windowShadow; set => Set(ref windowShadow, value, false, nameof(WindowShadow)); }

        Color windowShadowDark;
        public Color WindowShadowDark { get => windowShadowDark; set => Set(ref windowShadowDark, value, false, nameof(WindowShadowDark)); }

        Color popupWindowColor;
        public Color PopupWindowColor { get => popupWindowColor; set => Set(ref popupWindowColor, value, false, nameof(PopupWindowColor)); }

        //Theme Properties
        bool isDarkMode;
        public bool IsDarkMode { get => isDarkMode; set => Set(ref isDarkMode, value, false, nameof(IsDarkMode)); }

        bool isLightMode;
        public bool IsLightMode { get => isLightMode; set => Set(ref isLightMode, value, false, nameof(IsLightMode)); }

        public Thickness DarkBackButtonMargin { get => Global.IsAndroid 
            ? new Thickness(0, 4, 0, 0) 
            : new Thickness(0, 0, -4, 0); }
        public Thickness DarkBackButtonPadding { get => Global.IsAndroid 
            ? new Thickness(0, 8, 0, 0) 
            : new Thickness(0, 4, -4, 0); }

        private void App_FontChanged(object sender, EventArgs e)
        {
            // KanjiFont and KanaFont read Global on every get, so raising their names makes
            // bindings fetch the new fonts without any stored field changing.
            RaisePropertyChanged("KanjiFont");
            RaisePropertyChanged("KanaFont");
        }

        private void App_ColorSchemeChanged(object sender, EventArgs e)
        {
            SetColorScheme();
        }

        public string KanjiFont { get => Global.KanjiFont; }
        public string KanaFont { get => Global.KanaFont; }

        /// <summary>
        /// Override this to run work just before BackButtonHit pops the page. PopView alone does
        /// not call it.
        /// </summary>
        public virtual void CodeToRunBeforePoppingView()
        {
        }

        public async Task ShowAd(string fromDescription, bool forcePurchScreen = false)
        {           
            Random random = new Random();
            int numberOfOptions = 2;
            // so 1/numberOfOptions chance of
            // going to the purchase page.
            bool showPurchPage = 0 == random.Next(numberOfOptions);

            if (showPurchPage)
            {
                await Navigation.PushAsync(new Pages.PurchWithAdsPage(null, this), false).ConfigureAwait(false);
            }
            else
            {
                // The bool result is discarded here, so a load that times out simply shows
                // nothing.
                await ShowInterstitialAd(fromDescription);
            }
        }

        /// <summary>
        /// Shows the interstitial ad.
        /// </summary>
        /// <returns>Whether or not an Ad was shown.</returns>
        private async Task<bool> ShowInterstitialAd(string fromDescription)
        {
            // The server report is sent before loading starts, so it is logged even when the ad
            // later times out.
            ServerHelper.SendCommentFireAndForget("Interstitial Ad Shown", "Interstitial Ad Shown - " + fromDescription);

            int maxTimeout = 1000;
            int timeoutCount = 0;

            var InterstitialId = AdmobHelper.GetInterstitialAdUnitId();
            CrossMauiMTAdmob.Current.LoadInterstitial(InterstitialId); //Start Loading

            // Polls every 200 ms for at most 1000 rounds, so 1000 × 200 ms gives about 200 seconds
            // before it gives up.
            while (timeoutCount < maxTimeout && !CrossMauiMTAdmob.Current.IsInterstitialLoaded())
            {
                await Task.Delay(200);
                timeoutCount++;
            }

            if (timeoutCount >= maxTimeout)
            {
                return false;
            }

            // Showing is queued on the main thread, so true means the show was requested, not that
            // the ad has appeared.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CrossMauiMTAdmob.Current.ShowInterstitial();
            });

            return true;
        }

        public void PurchWithAdsClosedAfterNoThanks()
        {
            // The wait for the ad happens inside the main-thread callback, but Task.Delay awaits
            // instead of blocking, so the UI keeps running.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await ShowInterstitialAd("after no thanks");
            });
        }
    }
}
