/*
 * Loads a banner ad on a background task and adds it to the page's absolute layout once the page
 * has a size. OnSizeAllocated stores that size in Width and Height, and the loop polls them. It
 * checks up to 100 times, 30 ms apart (about three seconds); if no size arrives, the ad is never
 * shown.
 */
namespace Shared.Ads;

public partial class InlayAdView : ContentPage
{
	double Width;
	double Height;

	public InlayAdView()
	{
		InitializeComponent();
		Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);


		BindingContext = new InlayAdViewModel(Navigation);

		_ = Task.Run(async () =>
		{
			return ShowAdWhenAvailable();
		});
	}

  async Task ShowAdWhenAvailable()
  {
		{
			var adView = new Plugin.MauiMTAdmob.Controls.MTAdView();
			adView.AdsId = Shared.Helpers.AdmobHelper.GetBannerAdUnitId();
			adView.AdsFailedToLoad += AdmobBannerOnAdsFailedToLoad;
			adView.AdsLoaded += AdmobBannerOnAdsLoaded;
			adView.AdsOpened += AdmobBannerOnAdsOpened;
			adView.LoadAd();

			var failCount = 0;
			while (failCount < 100 && (Height < 1 || Width < 1))
			{
				await Task.Delay(30);
				failCount++;
			}

			if (failCount < 100)
			{
				// Keeps a 300 by 250 shape. A 360-wide page gives an ad 300 high, and a page
				// height of 800 puts it at y = (800 - 300) / 5 = 100.
				var adHeight = 250.0 * Width / 300.0;
				var adY = (Height - adHeight) / 5; // roughly true y
				var rect = new Rect(AbsoluteLayout.X, adY, Width, adHeight);

				// Layout changes go to the main thread because this method runs from Task.Run.
				Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
				{
					AbsoluteLayout.SetLayoutBounds(adView, rect);
					AbsoluteLayout.Children.Add(adView);
				});
			}
		}
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);
		Width = width;
		Height = height;
	}

	void AdmobBannerOnAdsOpened(object sender, EventArgs e)
  {
		// banner Ad opened
	}

	void AdmobBannerOnAdsFailedToLoad(object sender, Plugin.MauiMTAdmob.Extra.MTEventArgs e)
	{
		// banner Ad can't load
	}

	void AdmobBannerOnAdsLoaded(object sender, EventArgs e)
	{
	}
}
