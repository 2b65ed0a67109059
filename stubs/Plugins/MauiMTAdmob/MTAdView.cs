// Stand-in for Plugin.MauiMTAdmob.Controls.MTAdView (not served here): a banner view that stays empty.
using Microsoft.Maui.Controls;
using Plugin.MauiMTAdmob.Extra;

namespace Plugin.MauiMTAdmob.Controls
{
    public class MTAdView : View
    {
        public string AdsId { get; set; }

#pragma warning disable CS0067 // raised by a real ad network only
        public event EventHandler AdsLoaded;

        public event EventHandler AdsOpened;

        public event EventHandler<MTEventArgs> AdsFailedToLoad;
#pragma warning restore CS0067

        // There is no ad network: the banner never loads and never opens, so no event is raised.
        public void LoadAd()
        {
        }
    }
}

namespace Plugin.MauiMTAdmob.Extra
{
    public class MTEventArgs : EventArgs
    {
    }
}
