
/*
 * Loads the page's XAML layout, then binds it to a view model that receives this page's
 * navigation.
 */
namespace Shared.Pages.Settings;

public partial class CloudBackupPage : ContentPage
{
    public CloudBackupPage()
	{
        InitializeComponent();

		BindingContext = new CloudBackupViewModel(Navigation);
	}
}
