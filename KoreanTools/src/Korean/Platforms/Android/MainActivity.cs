using Android.App;
using Android.Content;
using Shared;
using Shared.Server;

namespace Korean
{
    // The app's Android activity (the phone project's MainActivity): hands the account picker's answer to UniqueIDHelper
    // and the phone's back button to the page's own Back.
    public class MainActivity : Activity
    {
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Every activity result is passed on, with the request code and result exactly as
            // received.
            UniqueIDHelper.OnActivityResultReceived(this, requestCode, resultCode, data);
        }

        // As the page's back button does (BackButtonHit), so the page's own code runs before it is popped.
        public override void OnBackPressed()
        {
            // Only a top page whose binding context is a ViewModel gets its own back handling. Any
            // other page, or an empty stack, falls to the platform default.
            if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault()?.BindingContext is ViewModel viewModel)
            {
                viewModel.BackButtonHit.Execute(null);
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
