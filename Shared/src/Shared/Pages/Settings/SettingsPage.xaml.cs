using Microsoft.Maui.Controls;
using Shared.Controls;

namespace Shared.Pages.Settings;

// This class represents the settings page
public partial class SettingsPage : ContentPage
{
    // This is the constructor for the settings page
    public SettingsPage ()
    {
        // Initialize the components of the page
        InitializeComponent ();

        // Hide the navigation bar
        NavigationPage.SetHasNavigationBar (this, false);

        // Set the binding context of the page
        this.BindingContext = new SettingsViewModel(this.Navigation); // Set the binding context of the page
    }
}
