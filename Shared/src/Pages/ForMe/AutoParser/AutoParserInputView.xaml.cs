/*
 * Shows a page whose view model loads saved auto-parser settings on a background task and puts the
 * current title and data into two bound properties. The update command fetches the settings again,
 * overwrites them with the entered values, saves them and closes the page. When a fetch returns
 * null, the entries stay unfilled, or nothing is saved and the page stays open.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Shared.Pages.ForMe.AutoParser;

public partial class AutoParserInputView : ContentPage
{

    public AutoParserInputView()
    {
        InitializeComponent();
        BindingContext = new AutoParserInputViewModel(Navigation);
    }
}

public class AutoParserInputViewModel : ViewModel
{
    public AutoParserInputViewModel(INavigation navigation) : base(navigation)
    {
        Task.Run(async () =>
        {
            // try to load separate since we are in a new thread.
            var existingSettings1 = await Server.ServerHelper.GetAutoParserSettings();
            if (existingSettings1 != null)
            {

                // Setting the properties raises change notifications for bound controls, so the
                // assignment is moved from the pool thread back to the main thread.
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    TitleEntry = existingSettings1.CurrentTitle;
                    DataEntry = existingSettings1.CurrentData;
                });
            }
        });
    }
    private string titleEntry;
    public string TitleEntry
    {
        get => titleEntry;
        set
        {
            Set(ref titleEntry, value);
        }
    }

    private string dataEntry;
    public string DataEntry
    {
        get => dataEntry;
        set
        {
            Set(ref dataEntry, value);
        }
    }


    public ICommand UpdateButtonHit => new Command(async () =>
    {
        var newData = await Server.ServerHelper.GetAutoParserSettings();
        if (newData != null)
        {
            newData.CurrentData = DataEntry;
            // The original data also takes the entry, so both saved copies match what was typed.
            newData.OriginalData = DataEntry;
            newData.CurrentTitle = TitleEntry;
            await Server.ServerHelper.UpdateAutoParserSettings(newData);
            PopView();
        }

    });
}
