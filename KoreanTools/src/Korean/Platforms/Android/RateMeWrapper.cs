using Android.Gms.Extensions;
using Shared.PlatformSpecificInterfaces;
using Xamarin.Google.Android.Play.Core.Review;

namespace Korean
{
    // The app's Android rate-me (Global.ShowAndroidRateMe): asks Google Play for its in-app review flow over the current activity.
    public class RateMeWrapper : IRateMeWrapper
    {
        public async Task Show()
        {
            var manager = ReviewManagerFactory.Create(Platform.CurrentActivity);
            // The review flow must be requested first, because launching it needs the ReviewInfo
            // this request returns.
            var reviewInfo = (ReviewInfo)await manager.RequestReviewFlow();
            await manager.LaunchReviewFlow(Platform.CurrentActivity, reviewInfo);
        }
    }
}
