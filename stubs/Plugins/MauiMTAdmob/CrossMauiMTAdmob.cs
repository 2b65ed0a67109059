// Stand-in for Plugin.MauiMTAdmob's CrossMauiMTAdmob/IMauiMTAdmob (not served here): interstitials load at once and show nothing.
namespace Plugin.MauiMTAdmob
{
    public static class CrossMauiMTAdmob
    {
        public static IMauiMTAdmob Current { get; } = new MauiMTAdmobStandIn();
    }

    public interface IMauiMTAdmob
    {
        void LoadInterstitial(string adUnitId);

        bool IsInterstitialLoaded();

        void ShowInterstitial();
    }

    // An interstitial counts as loaded as soon as it is asked for (callers poll IsInterstitialLoaded
    // for up to 200 s); showing it only writes one line, as the audio stand-in does.
    sealed class MauiMTAdmobStandIn : IMauiMTAdmob
    {
        volatile string loadedAdUnitId;

        public void LoadInterstitial(string adUnitId)
        {
            loadedAdUnitId = adUnitId ?? "";
        }

        public bool IsInterstitialLoaded()
        {
            return loadedAdUnitId != null;
        }

        public void ShowInterstitial()
        {
            var adUnitId = loadedAdUnitId;
            if (adUnitId == null)
            {
                return;
            }

            loadedAdUnitId = null;
            Console.Out.WriteLine($"[ad] interstitial {adUnitId} (shows nothing)");
        }
    }
}
