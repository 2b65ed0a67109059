/*
 * Builds a view model from the navigation and kj string, forwards each entry text change to it,
 * and exposes methods it calls to put views into two absolute layouts. Every layout change is
 * queued on the main thread rather than applied at once.
 */
using Shared;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.ApplicationModel;

namespace Shared.Pages.AppSpecific.Kanji
{
    public partial class KanjiRelFixer : ContentPage
    {
        KanjiRelFixerViewModel viewModel;

        public KanjiRelFixer(INavigation navigation, string kj)
        {
            InitializeComponent();
            // Passing this lets the view model call AddView, RemoveView and AddTapView on this
            // page.
            viewModel = new KanjiRelFixerViewModel(navigation, kj, this);
            this.BindingContext = viewModel;
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.InputTextChanged(e.NewTextValue);
        }
        
        // Public methods for ViewModel to manipulate View
        
        public void AddView(View view)
        {
             // BeginInvokeOnMainThread returns before the lambda runs, so the view is not yet in
             // the layout when AddView returns.
             MainThread.BeginInvokeOnMainThread(() =>
            {
                AbsoluteLayoutView.Children.Add(view);
            });
        }

        public void RemoveView(View view)
        {
             MainThread.BeginInvokeOnMainThread(() =>
            {
                AbsoluteLayoutView.Children.Remove(view);
            });
        }
        
        public void AddTapView(View view)
        {
             MainThread.BeginInvokeOnMainThread(() =>
            {
                // Tap views go into a separate layout, and this page has no method to remove them.
                TapAbsoluteLayoutView.Children.Add(view);
            });
        }
    }
}
