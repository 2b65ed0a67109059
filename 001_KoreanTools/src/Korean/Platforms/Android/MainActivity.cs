using Android.App;
using Android.Content;
using Shared.Server;

namespace Korean
{
    // The app's Android activity (the phone project's MainActivity): hands the account picker's answer to UniqueIDHelper.
    public class MainActivity : Activity
    {
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            UniqueIDHelper.OnActivityResultReceived(this, requestCode, resultCode, data);
        }
    }
}
