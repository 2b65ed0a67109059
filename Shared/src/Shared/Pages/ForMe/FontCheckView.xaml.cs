/*
 * Page whose view model supplies a background color and commands that pass fixed width and height
 * pairs to ShowDevice or call LoadInitialView. The page creates the view model in its constructor
 * after InitializeComponent and passes it the page's Navigation.
 */
using SharedClasses;
using System.Windows.Input;

namespace Shared.Pages.ForMe;

public partial class FontCheckView : ContentPage {
    public FontCheckView() {
        InitializeComponent();
        BindingContext = new FontCheckViewModel(Navigation);
    }
}

public class FontCheckViewModel {
    public FontCheckViewModel(INavigation navigation) {
    }

    public Microsoft.Maui.Graphics.Color BackgroundColor {
        get {
            return Theme.DarkFlatBlue;
        }
    }

    /// <summary>
    /// Expression-bodied, so every read of this property creates a new Command; the first argument
    /// is width, the second height.
    /// </summary>
    public ICommand DeviceiPhone11Hit => new Command(() => {
        ShowDevice(414, 896);
    });

    public ICommand DeviceiPhoneSEHit => new Command(() => {
        ShowDevice(375, 667);
    });

    public ICommand DeviceiPadLandscapeHit => new Command(() => {
        ShowDevice(1180, 820);
    });

    /// <summary>
    /// Same pair as the landscape command with width and height swapped: 820 by 1180 against 1180
    /// by 820.
    /// </summary>
    public ICommand DeviceiPadPortraitHit => new Command(() => {
        ShowDevice(820, 1180);
    });

    public ICommand DeviceiPadProLandscapeHit => new Command(() => {
        ShowDevice(1366, 1024);
    });

    public ICommand LoadInitialViewHit => new Command(() => {
        LoadInitialView();
    });

    private void LoadInitialView() {
        MainThread.BeginInvokeOnMainThread(() => {
        });
    }

    private void ShowDevice(int width, int height) {
    }
}
