/*
 * Adds Global's English and kanji fonts to the app's resources, then shows Global's start page.
 */
using Shared;

namespace Korean
{
    public class App : Application
    {
        public App()
        {
            Resources["EnglishFont"] = Global.EnglishFont;
            Resources["SimpleKanjiFont"] = Global.KanjiFont;
            MainPage = Global.Singleton.GetStartPage();
        }
    }
}
