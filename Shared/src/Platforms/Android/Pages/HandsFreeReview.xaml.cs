using Android.Content;
using Android.Runtime;

using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Platform;

using Android.Views;
using Android.Content.Res;
using Android.OS;
using Android.Text;

#pragma warning disable 162
#pragma warning disable 219
#pragma warning disable 414
#pragma warning disable 67

using Camera = Android.Hardware.Camera;
namespace Shared.Pages;
////_______________________________________________________________________________
public partial class HandsFreeReview : ContentPage
{
}
////_______________________________________________________________________________
