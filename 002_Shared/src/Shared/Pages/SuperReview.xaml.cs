using System.Runtime.CompilerServices;

using zTango.Classes;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using GalaSoft.MvvmLight.Command;

using WebModels;
using Shared.Classes;

namespace Shared.Pages;

public partial class SuperReview : ContentPage
{
    public SuperReview()
    {
        InitializeComponent();

        this.BindingContext = new SuperReviewViewModel(Navigation);
    }
}
