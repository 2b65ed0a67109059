/*
 * Hosts a full-screen page with no navigation bar, whose view model offers a command that pushes
 * the purchase page without animation.
 */
using CommunityToolkit.Maui.Views;
using Shared.Pages;
using Shared.PlatformSpecificInterfaces;
using System.Windows.Input;

namespace Shared.Ads
{
    public partial class LoadingAdPage : ContentPage
    {
        public LoadingAdPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The page's own Navigation is handed to the view model so that the command pushes
            // onto this page's stack.
            this.BindingContext = new LoadingAdViewModel(Navigation);
        }
    }

    public class LoadingAdViewModel : ViewModel
    {
        public LoadingAdViewModel(INavigation navigation) : base(navigation) { }

        /// <summary>
        /// Because the property is expression-bodied, each read builds a new Command.
        /// </summary>
        public ICommand GoAdFreeHit => new Command(async () =>
        {
            await Navigation.PushAsync(new PurchWithAdsPage(null, null, -1, false), false).ConfigureAwait(false);
        });
    }
}
