/*
 * Lets the user edit the current title and data of the server's parser settings. Building the view
 * model starts a background fetch whose values are copied into the bound properties on the main
 * thread. The update command fetches the settings again, overwrites those two fields, saves them
 * and closes the page. When the fetch returns null, nothing is filled in or saved.
 */
using WebModels;
using Shared.Server;

namespace Shared.Pages.ForMe;


public partial class JParserInputView : ContentPage
{
	public JParserInputView()
	{
		InitializeComponent();
		
        BindingContext = new JParserInputViewModel(Navigation);

    }

}

public class JParserInputViewModel : ViewModel
{
    private string titleEntry;
    private string dataEntry;


    public JParserInputViewModel(INavigation navigation) : base(navigation)
    {
        Task.Run(async () =>
        {
            var existingSettings = await ServerHelper.GetJParserSettings();
            if (existingSettings != null)
            {
                // The fetch runs on a thread-pool task, so the bound properties are set on the UI
                // thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    TitleEntry = existingSettings.CurrentTitle;
                    DataEntry = existingSettings.CurrentData;
                });
            }

        });
    }



    public string TitleEntry
    {
        get => titleEntry;
        set => Set(ref titleEntry, value);
    }

    public string DataEntry
    {
        get => dataEntry;
        set => Set(ref dataEntry, value);
    }


    public System.Windows.Input.ICommand UpdateButtonHit
    {
        get => new Command(async () =>
        {
            // Fetching again keeps every other settings field at the server's current value, since
            // only the title and data are replaced.
            var existing = await ServerHelper.GetJParserSettings();
            if (existing != null)
            {
                existing.CurrentData = DataEntry;
                existing.CurrentTitle = TitleEntry;
                await ServerHelper.UpdateJParserSettings(existing);
                // The page closes only after the save is awaited; when the fetch returns null it
                // stays open.
                PopView();
            }
        });
    }




}
