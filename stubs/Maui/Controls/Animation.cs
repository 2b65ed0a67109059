// Stand-in for Microsoft.Maui.Controls animations (not served here): every animation jumps to its end value, calls finished and completes.
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    public interface IAnimatable
    {
        void BatchBegin();
        void BatchCommit();
    }

    public class Animation
    {
        readonly Action<double> callback;
        readonly double end;
        readonly Action finished;
        readonly List<Animation> children = new List<Animation>();

        public Animation()
        {
        }

        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
        {
            this.callback = callback;
            this.end = end;
            this.finished = finished;
        }

        public void Add(double beginAt, double finishAt, Animation animation) => children.Add(animation);

        void RunToEnd()
        {
            callback?.Invoke(end);
            foreach (var child in children)
            {
                child.RunToEnd();
            }
            finished?.Invoke();
        }

        /// <summary>
        /// Unlike MAUI, which steps the value over length milliseconds with easing, this jumps
        /// straight to the end value and calls finished with (end, false); rate and repeat are
        /// ignored.
        /// </summary>
        public void Commit(IAnimatable animatable, string name, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            void Run()
            {
                RunToEnd();
                finished?.Invoke(end, false);
            }
            if (UiLoop.IsUiThread)
            {
                Run();
            }
            else
            {
                UiLoop.Post(Run);
            }
        }
    }

    public static class ViewExtensions
    {
        static Task<bool> Jump(Action apply)
        {
            if (UiLoop.IsUiThread)
            {
                apply();
                return Task.FromResult(false);
            }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiLoop.Post(() =>
            {
                apply();
                done.SetResult(false);
            });
            return done.Task;
        }

        /// <summary>
        /// Length and easing are ignored here, and the value is set at once.
        /// </summary>
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            return Jump(() => view.Opacity = opacity);
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            return Jump(() => view.Scale = scale);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            return Jump(() =>
            {
                view.TranslationX = x;
                view.TranslationY = y;
            });
        }
    }
}
