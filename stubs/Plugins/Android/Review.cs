// Stand-in for Google Play's in-app review flow (Xamarin.Google.Android.Play.Review's ReviewManagerFactory, with the Play services Task it answers by; not served here): the flow shows on the text screen as `[review] in-app review requested`.
using Android.App;
using PlayTask = Android.Gms.Tasks.Task;

namespace Xamarin.Google.Android.Play.Core.Review
{
    public class ReviewInfo : Java.Lang.Object
    {
    }

    public interface IReviewManager
    {
        PlayTask RequestReviewFlow();

        PlayTask LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo);
    }

    public static class ReviewManagerFactory
    {
        public static IReviewManager Create(Activity context)
        {
            return new ReviewManager();
        }

        class ReviewManager : IReviewManager
        {
            public PlayTask RequestReviewFlow()
            {
                return new PlayTask(new ReviewInfo());
            }

            public PlayTask LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo)
            {
                Console.Out.WriteLine("[review] in-app review requested");
                return new PlayTask(null);
            }
        }
    }
}

namespace Android.Gms.Tasks
{
    // Completes at once with its result.
    public class Task
    {
        public Task(Java.Lang.Object result)
        {
            Result = result;
        }

        public Java.Lang.Object Result { get; }
    }
}

namespace Android.Gms.Extensions
{
    // Lets a Play services Task be awaited, as Xamarin.GooglePlayServices.Tasks does.
    public static class TasksExtensions
    {
        public static System.Runtime.CompilerServices.TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task)
        {
            return System.Threading.Tasks.Task.FromResult(task.Result).GetAwaiter();
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
    }
}
