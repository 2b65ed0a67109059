/*
 * Picks ad unit IDs by platform, debug flag and app variant flag, and decides when the
 * premium-upgrade screen or an ad may appear. In both ID methods the debug checks come first, so a
 * debug build gets its platform's fixed ID whatever the variant, and anything unmatched yields
 * "NA". The two Should methods share one chain of checks on purchases, monetization strategy and
 * stored settings, and differ only on ADSPURCHASESCREENSHOWN. The upgrade view is offered while
 * that setting is FALSE and ads only once it is TRUE, so the upgrade screen must be shown and
 * recorded before ads start.
 */
using Shared.Model;

namespace Shared.Helpers;

public static class AdmobHelper
{
    public static string GetInterstitialAdUnitId()
    {
        if (Global.IsIOS && Global.IsDebug) return "ca-app-pub-3940256099942544/4411468910";
        else if (Global.IsAndroid && Global.IsDebug) return "ca-app-pub-3940256099942544/1033173712";
        if (Global.IsIOS && Global.IsKorean) return "YOUR_IOS_KOREAN_INTERSTITIAL_AD_UNIT_ID";
        else if (Global.IsIOS && Global.IsKanji) return "YOUR_IOS_KANJI_INTERSTITIAL_AD_UNIT_ID";
        else if (Global.IsIOS && Global.IsGram) return "YOUR_IOS_GRAM_INTERSTITIAL_AD_UNIT_ID";
        if (Global.IsAndroid && Global.IsKorean) return "YOUR_ANDROID_KOREAN_INTERSTITIAL_AD_UNIT_ID";
        else if (Global.IsAndroid && Global.IsKanji) return "YOUR_ANDROID_KANJI_INTERSTITIAL_AD_UNIT_ID";
        else if (Global.IsAndroid && Global.IsGram) return "YOUR_ANDROID_GRAM_INTERSTITIAL_AD_UNIT_ID";
        return "NA";
    }
    public static string GetBannerAdUnitId()
    {
        if (Global.IsIOS && Global.IsDebug) return "ca-app-pub-3940256099942544/2934735716";
        else if (Global.IsAndroid && Global.IsDebug) return "ca-app-pub-3940256099942544/6300978111";
        if (Global.IsIOS && Global.IsKorean) return "YOUR_IOS_KOREAN_BANNER_AD_UNIT_ID";
        else if (Global.IsIOS && Global.IsKanji) return "YOUR_IOS_KANJI_BANNER_AD_UNIT_ID";
        else if (Global.IsIOS && Global.IsGram) return "YOUR_IOS_GRAM_BANNER_AD_UNIT_ID";
        if (Global.IsAndroid && Global.IsKorean) return "YOUR_ANDROID_KOREAN_BANNER_AD_UNIT_ID";
        else if (Global.IsAndroid && Global.IsKanji) return "YOUR_ANDROID_KANJI_BANNER_AD_UNIT_ID";
        else if (Global.IsAndroid && Global.IsGram) return "YOUR_ANDROID_GRAM_BANNER_AD_UNIT_ID";
        return "NA";
    }

    /// <summary>
    /// Returns true only when nothing was bought, the strategy is Ads, the first lesson and the
    /// rate-me prompt are both stored as not FALSE, and the purchase screen is not yet marked as
    /// shown.
    /// </summary>
    public static bool ShouldShowPremiumUpgradeView()
    {
        if (Global.AnyPurchasesMade()) return false;
        if (Global.MonetizationStrat != MonetizationStrat.Ads) return false;
        var settings = DB.GetSettings();
        if (settings.FIRSTLESSONCOMPLETED == (int)DBBool.FALSE) return false;
        if (settings.RATEMESHOWN == (int)DBBool.FALSE) return false;
        if (settings.ADSPURCHASESCREENSHOWN == (int)DBBool.TRUE) return false;
        return true;
    }

    public static bool ShouldShowAd()
    {
        // ShowAdAnyway is checked before purchases, so it shows ads even to users who have bought
        // something.
        if (Global.ShowAdAnyway) return true;
        if (Global.AnyPurchasesMade()) return false;
        if (Global.MonetizationStrat != MonetizationStrat.Ads) return false;
        var settings = DB.GetSettings();
        if (settings.FIRSTLESSONCOMPLETED == (int)DBBool.FALSE) return false;
        if (settings.RATEMESHOWN == (int)DBBool.FALSE) return false;
        if (settings.ADSPURCHASESCREENSHOWN == (int)DBBool.FALSE) return false;
        return true;
    }
}
