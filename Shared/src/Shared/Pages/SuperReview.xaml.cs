/*
 * Page code-behind that builds its XAML layout, then binds a view model that receives the page's
 * navigation.
 */
using System.Runtime.CompilerServices;


using Microsoft.Maui;
using Microsoft.Maui.Controls;
using GalaSoft.MvvmLight.Command;

using WebModels;

namespace Shared.Pages;

public partial class SuperReview : ContentPage
{
    public SuperReview()
    {
        InitializeComponent();

        this.BindingContext = new SuperReviewViewModel(Navigation);
    }
}
