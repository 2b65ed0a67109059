#define __ANDROID__ // the Android build (HostSettings.Platform); the account picker is stood in (stubs/Plugins/Android/Accounts.cs)
using System;
using System.Threading.Tasks;

using Shared.Model;
using Shared.EventArguments;
using WebModels;
using System.Security.Principal;

#if __ANDROID__
using Android.App;
using Android.Content;
using static Android.Provider.ContactsContract.Contacts;
using Android.Media;
#endif
using Microsoft.Maui;

namespace Shared.Server
{
    public class UniqueIDHelper
    {

        bool iCloudReceived = false;
        bool waitingOnRecordFetch = false;

        public event EventHandler<UniqueIDReceivedEventArgs>? ReceivedEvent;

        public void RequestiOS()
        {
            if (!Global.IsIOS)
                return;

            var ID = string.Empty;

            Task.Run(async () =>
            {
                await Task.Delay(1000);
                if (!iCloudReceived)
                {
                    waitingOnRecordFetch = false;
                    ReceivedEvent?.Invoke(this, new UniqueIDReceivedEventArgs(null));
                }
            });

            try
            {
                var _blocking = waitingOnRecordFetch;
            }
            catch (Exception)
            {

            }
        }

        #region Android



        
        // The request code is required to go to Activity and come back

        const int AskAndroidUserAccountRequestCode = 0;

        public static event EventHandler<EventArgs> AndroidAccountSelected;

        #region Android
        public static void RequestAndroid()
        {

            #if __ANDROID__
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;

            if (activity != null)
            {
                var intent = Android.Gms.Common.AccountPicker.NewChooseAccountIntent(null, null,
                    new string[] { "com.google" }, false,
                    "Select account to enable data backup and sync between devices.",
                    null, null, null);
                activity.StartActivityForResult(intent, AskAndroidUserAccountRequestCode);
            }
            #endif
        }


        #if __ANDROID__
        public static async void OnActivityResultReceived(Activity activity, int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == AskAndroidUserAccountRequestCode && resultCode == Result.Ok)
            {
                string accountName = data.GetStringExtra("authAccount");

                DB.GetSettings().USERID = accountName;
                await DB.UpdateSettingToStringValue("USERID", accountName).ConfigureAwait(false);

                AndroidAccountSelected?.Invoke(null, new EventArgs());
            }
        }
#endif


        #endregion Android
    }

    #endregion Android
}
