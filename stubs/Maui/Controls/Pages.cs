// Stand-in for Microsoft.Maui.Controls pages, navigation, alerts and Application (not served here).
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
    }

    internal sealed class NavigationProxy : INavigation
    {
        readonly Element owner;

        public NavigationProxy(Element owner)
        {
            this.owner = owner;
        }

        NavigationPage Host
        {
            get
            {
                for (var e = owner; e != null; e = e.Parent)
                {
                    if (e is NavigationPage nav)
                    {
                        return nav;
                    }
                }
                return Application.Current?.MainPage as NavigationPage
                    ?? throw new InvalidOperationException("PushAsync is not supported globally, please use a NavigationPage.");
            }
        }

        public IReadOnlyList<Page> NavigationStack => Host.Stack;
        public Task PushAsync(Page page) => Host.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Host.PushAsync(page, animated);
        public Task<Page> PopAsync() => Host.PopAsync();
        public Task<Page> PopAsync(bool animated) => Host.PopAsync(animated);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness)).Layout();

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }


        internal bool IsAppeared;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        internal virtual void SendAppearing()
        {
            if (IsAppeared)
            {
                return;
            }
            IsAppeared = true;
            OnAppearing();
        }

        internal virtual void SendDisappearing()
        {
            if (!IsAppeared)
            {
                return;
            }
            IsAppeared = false;
            OnDisappearing();
        }

        /// <summary>
        /// No dialog is shown in this stub: the alert is queued in Alerts and its task stays
        /// pending until code calls Answer on it, unlike MAUI, which shows a platform dialog that
        /// the user dismisses.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel) => Alerts.Show(title, message, null, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Alerts.Show(title, message, accept, cancel);

        public void ForceLayout()
        {
            void Run()
            {
                if (IsDisplayed)
                {
                    LayoutScheduler.RunNow();
                }
                else
                {
                    LayoutPass.Run(this, new Rect(0, 0, HostSettings.ScreenWidth, HostSettings.ScreenHeight));
                }
            }
            if (UiLoop.IsUiThread)
            {
                Run();
            }
            else
            {
                UiLoop.Invoke(Run);
            }
        }

        internal bool IsDisplayed
        {
            get
            {
                var root = Application.Current?.MainPage;
                for (Element e = this; e != null; e = e.Parent)
                {
                    if (e == root)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: SingleContent.Changed);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal override void ArrangeContent(Size size) => SingleContent.Arrange(Content, Padding, size);
    }

    public class NavigationPage : Page
    {
        public const double NavigationBarHeight = 56;

        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true).Layout();

        readonly List<Page> stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            stack.Add(root);
            AddLogicalChild(root);
        }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);


        internal IReadOnlyList<Page> Stack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToList();
                }
            }
        }

        public Page CurrentPage
        {
            get
            {
                lock (stack)
                {
                    return stack.Count > 0 ? stack[^1] : null;
                }
            }
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// The animated argument is ignored and the returned task is already complete once the push
        /// has run, whereas MAUI may animate the transition before its task completes.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (!UiLoop.IsUiThread)
            {
                return UiLoop.InvokeAsync(() => PushAsync(page, animated));
            }
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            var old = CurrentPage;
            lock (stack)
            {
                if (stack.Contains(page))
                {
                    throw new InvalidOperationException("Page must not already be in the navigation stack.");
                }
                stack.Add(page);
            }
            AddLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        /// <summary>
        /// As with PushAsync, animated is ignored here and no transition is animated, unlike MAUI.
        /// </summary>
        public Task<Page> PopAsync(bool animated)
        {
            if (!UiLoop.IsUiThread)
            {
                Page result = null;
                return UiLoop.InvokeAsync(async () => result = await PopAsync(animated)).ContinueWith(t => t.IsFaulted ? throw t.Exception.InnerException : result);
            }
            Page popped;
            lock (stack)
            {
                if (stack.Count <= 1)
                {
                    return Task.FromResult<Page>(null);
                }
                popped = stack[^1];
                stack.RemoveAt(stack.Count - 1);
            }
            if (IsAppeared)
            {
                popped.SendDisappearing();
            }
            RemoveLogicalChild(popped);
            OnPropertyChanged(nameof(CurrentPage));
            if (IsAppeared)
            {
                CurrentPage?.SendAppearing();
            }
            return Task.FromResult(popped);
        }

        internal override void SendAppearing()
        {
            base.SendAppearing();
            CurrentPage?.SendAppearing();
        }

        internal override void SendDisappearing()
        {
            CurrentPage?.SendDisappearing();
            base.SendDisappearing();
        }

        internal override void ArrangeContent(Size size)
        {
            var page = CurrentPage;
            if (page != null)
            {
                var bar = GetHasNavigationBar(page) ? NavigationBarHeight : 0;
                LayoutPass.Arrange(page, new Rect(0, bar, size.Width, Math.Max(0, size.Height - bar)));
            }
        }
    }

    public sealed class PendingAlert
    {
        readonly TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal PendingAlert(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        internal Task<bool> Task => completion.Task;

        public void Answer(bool accepted) => Alerts.Close(this, accepted && Accept != null);

        internal void Complete(bool accepted) => completion.TrySetResult(accepted);
    }

    public static class Alerts
    {
        static readonly List<PendingAlert> Pending = new List<PendingAlert>();

        public static PendingAlert Current
        {
            get
            {
                lock (Pending)
                {
                    return Pending.Count > 0 ? Pending[0] : null;
                }
            }
        }

        public static event Action Changed;

        internal static Task<bool> Show(string title, string message, string accept, string cancel)
        {
            var alert = new PendingAlert(title, message, accept, cancel);
            lock (Pending)
            {
                Pending.Add(alert);
            }
            Changed?.Invoke();
            return alert.Task;
        }

        internal static void Close(PendingAlert alert, bool accepted)
        {
            lock (Pending)
            {
                if (!Pending.Remove(alert))
                {
                    return;
                }
            }
            alert.Complete(accepted);
            Changed?.Invoke();
        }
    }

    public class Application : Element
    {
        static Application current;
        ResourceDictionary resources;
        Page mainPage;

        public Application()
        {
            current = this;
        }

        public static Application Current
        {
            get => current;
            set => current = value;
        }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set => resources = value;
        }

        internal override ResourceDictionary ResourcesOrNull => resources;

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (!UiLoop.IsUiThread)
                {
                    UiLoop.Invoke(() => MainPage = value);
                    return;
                }
                if (mainPage == value)
                {
                    return;
                }
                var old = mainPage;
                old?.SendDisappearing();
                RemoveLogicalChild(old);
                mainPage = value;
                OnPropertyChanged(nameof(MainPage));
                if (value != null)
                {
                    AddLogicalChild(value);
                    value.SendAppearing();
                    LayoutScheduler.Request();
                }
            }
        }
    }
}
