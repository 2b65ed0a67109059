/*
 * Code-behind for a MAUI page that loads its XAML, binds a LevelSelectViewModel built from the
 * page's Navigation, and wraps DisplayAlert in awaitable confirm and notice dialogs.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace Shared.Pages
{
    public partial class LevelSelectPage : ContentPage
    {
        public LevelSelectPage()
        {
            InitializeComponent();
            BindingContext = new LevelSelectViewModel(Navigation);
        }

        private void ListView_SizeChanged(object sender, EventArgs e)
        {
        }

        public async Task<bool> DisplayQuestion_RunOnMainThread(string title, string question, string yesText, string noText)
        {
            // Resolves true when the user taps yesText and false for noText.
            return await DisplayAlert(title, question, yesText, noText);
        }

        public async Task DisplayAlert_RunOnMainThread(string title, string message)
        {
            // Completes once the single OK button dismisses the alert.
            await DisplayAlert(title, message, "OK");
        }
    }
}
