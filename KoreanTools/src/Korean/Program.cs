using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Shared;
using Shared.Helpers;
using Shared.Platforms.Android;

namespace Korean
{
    // Plays the phone's part: sets the app up on the UI thread, then hands the screen to the text screen.
    public static class Program
    {
        public static App Start(AppType appType)
        {
            App app = null;
            UiLoop.Invoke(() =>
            {
                Platform.Init(new MainActivity(), null);
                // Cleared first so that each Start begins without the Global from an earlier
                // Start.
                Global.Singleton = null;
                var global = new Global(appType, FileSystemHelper.GetDBPath());
                global.SetInjectionClasses(new AudioPlayer(), new RateMeWrapper());
                app = new App();
            });
            return app;
        }

        public static void Main(string[] args)
        {
            // The first argument picks the app type, ignoring case, and an unknown name makes
            // Enum.Parse throw. With no argument the app type is Korean.
            var appType = args.Length > 0 ? Enum.Parse<AppType>(args[0], true) : AppType.Korean;
            new Screen(Start(appType)).Run(Console.In, Console.Out);
        }
    }
}
