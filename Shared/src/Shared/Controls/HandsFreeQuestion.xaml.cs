/*
 * Wraps one review item in a view whose view model raises audio-finished, wrong-answer and missed
 * toggle events, and passes each event on to the owning quiz with that item's review data. The
 * quiz can then tell which question changed and whether a flag was switched on or off.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using zSpanVerbHelper;

namespace Shared.Controls;

public partial class HandsFreeQuestion : ContentView
{
    HandsFreeQuiz owner;
    ReviewData reviewData;

    public HandsFreeQuestionViewModel ViewModel;

    public HandsFreeQuestion(ReviewData reviewData, HandsFreeQuiz owner)
    {
        InitializeComponent();

        this.owner = owner;
        this.reviewData = reviewData;

        NavigationPage.SetHasNavigationBar(this, false);

        ViewModel = new HandsFreeQuestionViewModel(Navigation, reviewData);
        // Each toggle has separate on and off events, so the owner gets the new state as a bool
        // argument.
        ViewModel.AudioFinishedPlaying += AudioFinishedPlaying;
        ViewModel.GotWrongToggledTrue += GotWrongToggledTrue;
        ViewModel.GotWrongToggledFalse += GotWrongToggledFalse;
        ViewModel.MissedToggledTrue += MissedToggledTrue;
        ViewModel.MissedToggledFalse += MissedToggledFalse;

        BindingContext = ViewModel;
    }

    void AudioFinishedPlaying(object sender, EventArgs args)
    {
        // Passing this question's reviewData lets the owner tell which question finished playing.
        owner.AudioFinishedPlaying(reviewData);
    }

    void GotWrongToggledTrue(object sender, EventArgs args)
    {
        owner.Question_GotWrongButtonHit(reviewData, true);
    }

    void GotWrongToggledFalse(object sender, EventArgs args)
    {
        owner.Question_GotWrongButtonHit(reviewData, false);
    }

    void MissedToggledTrue(object sender, EventArgs args)
    {
        owner.Question_Missed(reviewData, true);
    }

    void MissedToggledFalse(object sender, EventArgs args)
    {
        owner.Question_Missed(reviewData, false);
    }
}
