/*
 * Offers a command that pushes the purchase page without animation, using the navigation handed to
 * the base view model.
 */
using System.Windows.Input;

namespace Shared.Ads;

public class InlayAdViewModel : ViewModel
{
    public InlayAdViewModel(INavigation navigation) : base(navigation)
	{
	}

	public ICommand GoAdFreeHit =>
		new Command(async () =>
		{
			await Navigation.PushAsync(new Pages.PurchWithAdsPage(null, null, -1, false), false).ConfigureAwait(false);
		});
}
