// Stand-in for Android's Google account picker (Android.Gms.Common.AccountPicker, Activity.StartActivityForResult, Intent; Android device API, absent here): the picker answers at once with the account named by TANGO_ACCOUNT, else this machine's user name.
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.OS;

namespace Microsoft.Maui.ApplicationModel
{
    public static partial class Platform
    {
        // What MAUI does when the app's activity starts: it becomes the current activity, the one the phone's back button goes to.
        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
            Microsoft.Maui.Hosting.Screen.BackPressed = activity.OnBackPressed;
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public partial class Activity
    {
        // Only the account picker is an activity here; its answer comes back later on the main thread, as on a phone.
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (!intent.ChoosesAccount)
            {
                return;
            }

            string account = Environment.GetEnvironmentVariable("TANGO_ACCOUNT");
            if (string.IsNullOrEmpty(account))
            {
                account = Environment.UserName;
            }

            var data = new Intent();
            data.PutExtra("authAccount", account);
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                OnActivityResult(requestCode, string.IsNullOrEmpty(account) ? Result.Canceled : Result.Ok, data));
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}

namespace Android.Content
{
    public class Intent
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        internal bool ChoosesAccount { get; init; }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value : null;
        }
    }
}

namespace Android.Gms.Common
{
    public static class AccountPicker
    {
        public static Intent NewChooseAccountIntent(Account selectedAccount, IList<Account> allowableAccounts, string[] allowableAccountTypes,
            bool alwaysPromptForAccount, string descriptionOverrideText, string addAccountAuthTokenType, string[] addAccountRequiredFeatures,
            Bundle addAccountOptions)
        {
            return new Intent { ChoosesAccount = true };
        }
    }
}

namespace Android.Accounts
{
    public class Account
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Provider
{
    // Named only by UniqueIDHelper's `using static Android.Provider.ContactsContract.Contacts;`.
    public class ContactsContract
    {
        public class Contacts
        {
        }
    }
}
