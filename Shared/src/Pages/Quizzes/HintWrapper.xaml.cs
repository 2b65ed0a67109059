/*
 * Shows one hint page. The page builds a view model from a hint id, and the view model loads the
 * hint's title, text and audio file from the database on a background task. The hint view is shown
 * only if a record came back. On each resize the page picks a vertical padding from tablet status
 * and orientation and passes it to the view model for binding. The done command pops the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Shared.Model;
using Shared.Controls;

namespace Shared.Pages.Quizzes;

public partial class HintWrapper : ContentPage
{
	public HintWrapperViewModel viewModel;

	public HintWrapper(int hintId)
	{
		InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        viewModel = new HintWrapperViewModel(Navigation, hintId);
		BindingContext = viewModel;
	}

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Skips the padding update while no view model is assigned.
        if (viewModel != null)
        {
            // For tablets in portrait mode, add padding
            if (Global.IsTablet && height > width)
            {
                // Padding scales with screen height, so a portrait tablet 1000 units tall gets 100
                // units.
                viewModel.UpdateVerticalPadding(height * 0.1);
            }
            // For tablets in landscape mode
            else if (Global.IsTablet && width > height)
            {
                viewModel.UpdateVerticalPadding(40);
            }
            else
            {
                // Phones and square tablet layouts reset the padding, clearing any value left from
                // an earlier orientation.
                viewModel.UpdateVerticalPadding(0);
            }
        }
    }
}

public class HintWrapperViewModel : ViewModel
{
    private double portraitTabletPadding;
    public double PortraitTabletPadding
    {
        get => portraitTabletPadding;
        set => Set(ref portraitTabletPadding, value);
    }

    public void UpdateVerticalPadding(double padding)
    {
        PortraitTabletPadding = padding;
    }

    string title;
    public string Title
    {
        get { return title; }
        set { Set(ref title, value); }
    }

    string data;
    public string Data
    {
        get { return data; }
        set { Set(ref data, value); }
    }

    string hintAudioFile;
    public string HintAudioFile
    {
        get { return hintAudioFile; }
        set { Set(ref hintAudioFile, value); }
    }

    bool hintViewVisible;
    public bool HintViewVisible
    {
        get { return hintViewVisible; }
        set { Set(ref hintViewVisible, value); }
    }

    public ICommand HintDone
    {
        get { return new Command(() => { PopView(); }); }
    }

    public HintWrapperViewModel(INavigation navigation, int hintPk) : base(navigation)
    {
        // The lookup runs off the constructor so the page opens at once; each property set later
        // raises its own change notification.
        Task.Run(async () => {
            var resultsHint = await DB.GetHint(hintPk);
            if (resultsHint != null)
            {
                Title = resultsHint.Title;
                Data = resultsHint.Data;
                HintAudioFile = resultsHint.AudioFile;
                HintViewVisible = true;
            }
            else
            {
                // A missing hint keeps the view hidden instead of showing empty fields.
                HintViewVisible = false;
            }
        });
    }
}
