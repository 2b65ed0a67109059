/*
 * Shows a page bound to a view model built from the lesson-select view model, a level number and
 * this page's navigation.
 */
using Microsoft.Maui.ApplicationModel;
using Shared.Controls;
using Shared.Helpers;
using System.Runtime.Intrinsics.Arm;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Shared.Pages;

public partial class PurchasePage : ContentPage
{
	public PurchasePage(LessonSelectPageViewModel lessonSelectViewModel, int levelNum)
	{
		InitializeComponent();
		// Assigned after InitializeComponent so the bindings that loading the XAML creates resolve
		// against this view model.
		BindingContext = new PurchasePageViewModel(Navigation, lessonSelectViewModel,levelNum);
	}
}
