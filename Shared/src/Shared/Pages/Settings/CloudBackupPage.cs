/*
 * Drives a cloud backup settings screen: it reads stored settings and connectivity, picks one
 * status message and colour, and, once a server unique ID exists, shows local and server entry
 * counts, sync numbers and the ID. ShowStatus is the central step, and it also estimates a scroll
 * height from whichever sections are visible. The constructor, the commands and the Android
 * account callback all re-run it, often after a delay on a background task that hands the refresh
 * back to the main thread, so syncs or account lookups started elsewhere have time to land first.
 * The commands reset all data, start Android account selection, or link this device to an entered
 * unique ID.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using CommunityToolkit.Maui.Core.Extensions;
using Shared.Server;
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Settings
{
    public class CloudBackupViewModel : ViewModel
    {
        #region Private Members

        /// <summary>
        /// Holds the local learned-entry count last shown; GetServerEntryCount clamps the server
        /// count to it. ShowStatus overwrites it just before calling GetServerEntryCount, so the
        /// initial value is replaced before that read.
        /// </summary>
        private int showingLocalProgressCount = 1000000;

        private double titlesFontSize;
        private double infoLabelFontSize;
        private double scrollViewHeight;
        private string statusText;
        private Color statusTextColor;
        private bool isLinkDeviceVisible;
        private bool isVisibleEntryCount;
        private string localEntryCountText;
        private string serverEntryCountText;
        private string localUpdateNumberText;
        private string serverUpdateNumberText;
        private bool isVisibleUniqueID;
        private string uniqueIDText;
        private bool isVisibleResetDataButton;

        private bool isVisibleConnectAndroidButton;

        // Android Only
        private string uniqueIDToLink;

        #endregion
        /// <summary>
        /// Starts a background sync, shows the status at once from current settings, then refreshes
        /// it again after two seconds on the main thread so sync results can show up.
        /// </summary>
        public CloudBackupViewModel(INavigation navigation) : base(navigation)
        {
            ServerProgressHelper.SyncFireAndForget();
            ShowStatus();

            Task.Run(async () =>
            {
                await Task.Delay(2000);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ShowStatus();
                });
            });
        }
        /// <summary>
        /// Waits delayMs and then refreshes the status once. After ConfigureAwait(false) the code
        /// resumes on a pool thread, so ShowStatus is marshalled back to the main thread because it
        /// sets bound properties.
        /// </summary>
        void WaitAndUpdateStatus(int delayMs = 2000)
        {
            Task.Run(async () =>
            {
                for (int i = 0; i < 1; i++)
                {
                    await Task.Delay(delayMs).ConfigureAwait(false);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ShowStatus();
                    });
                } 
            });
        }
        #region Public Methods
        /// <summary>
        /// Shows the status.
        /// </summary>
        public void ShowStatus()
        {
            TitlesFontSize = 16.0;
            InfoLabelFontSize = 18.0;
            // With LabelMargin (10, 8, 0, 0), a title row is 16 + 8 + 0 = 24 units; info labels
            // count only their font size, 18.
            double titleHeight = TitlesFontSize + LabelMargin.Top + LabelMargin.Bottom;
            double infoLabelHeight = InfoLabelFontSize;

            bool hasInternet = HasInternetConnection();
            string iCloudUnid = DB.GetSettings().iCloudUnid;
            string androidGoogleAccountEmail = DB.GetSettings().USERID;
            string serverUniqueId = GetServerUniqueID();

            // The link-device entry shows only on Android while no server unique ID is stored.
            IsLinkDeviceVisible = Global.IsAndroid && string.IsNullOrEmpty(serverUniqueId);

            // Branches are tested in order and the first match wins, so a missing connection hides
            // every account state below it.
            if (!hasInternet)

            {
                StatusText = "No Internet Connection";
                StatusTextColor = Theme.FlatRed;
            }
            else if (Global.IsAndroid && androidGoogleAccountEmail != "NA" && !string.IsNullOrEmpty(androidGoogleAccountEmail) && string.IsNullOrEmpty(serverUniqueId))
            {
                // The Google account is known but it hasn't been used to login to the server yet
            }
            else if ((Global.IsIOS && (iCloudUnid == null || iCloudUnid == "NA" || string.IsNullOrEmpty(iCloudUnid))))
            {
                StatusText = "iCloud account not found";
                StatusTextColor = Theme.FlatOrange;
                DB.GetServerUser();
                WaitAndUpdateStatus();
            }
            else if ((Global.IsAndroid && string.IsNullOrEmpty(serverUniqueId)))
            {
                // Reaching this branch means the Google email is "NA" or empty, because the
                // earlier Android branch takes every other case with no server ID.
                if (androidGoogleAccountEmail == "NA" || string.IsNullOrEmpty(androidGoogleAccountEmail))
                {
                    StatusText = "Google account not connected";
                    StatusTextColor = Theme.FlatOrange;
                    IsVisibleConnectAndroidButton = true;
                }
            }
            else if (Global.IsIOS && !string.IsNullOrEmpty(iCloudUnid) && string.IsNullOrEmpty(serverUniqueId))
            {
                StatusText = "Cloud connection issue: 1FA";
                StatusTextColor = Theme.FlatOrange;
                ServerUserHelper.GetUserFromiCloudUserFromServerFireAndForget(DB.GetSettings());
                WaitAndUpdateStatus();
            }
            else if (!string.IsNullOrEmpty(serverUniqueId))
            {
                StatusText = "Data backed up to cloud";
                StatusTextColor = Theme.FlatGreen;

                // ShowStatus is synchronous, so it blocks on the learned-progress query. Server
                // values read "NA" until GetServerEntryCount replaces them.
                SETTINGS setting = DB.GetSettings();
                var learnedProgs = DB.GetLearnedProgs().GetAwaiter().GetResult();

                IsVisibleEntryCount = true;
                showingLocalProgressCount = learnedProgs.Count();
                LocalEntryCountText = $"Local: {showingLocalProgressCount}";
                ServerEntryCountText = "Server: NA";
                LocalUpdateNumberText = $"Local: {setting.ServerSyncVersion}";
                ServerUpdateNumberText = $"Server: NA";
                GetServerEntryCount();

                IsVisibleUniqueID = true;
                UniqueIDText = serverUniqueId;

                // Visibility flags set true here are not cleared by the other branches. A later
                // call that lands elsewhere still counts these sections in the height.
                IsVisibleResetDataButton = true;
                IsVisibleConnectAndroidButton = false;
            }



            // The base height is the status title plus one info label: 24 + 18 = 42.
            double pageHeight = titleHeight + infoLabelHeight;

            if (IsVisibleEntryCount)
            {
                // Add 4 for the 4 labels under the titles (local progress #, server progress #, local update #, and server update #, 
                pageHeight += titleHeight + infoLabelHeight + infoLabelHeight;
                // This adds a second title-plus-two-labels block for the update numbers. On
                // Android with every linked section shown: 42 + 60 + 60 + 42 (unique ID) + 49 (35
                // + 14 reset button) + 40 = 293.
                pageHeight += titleHeight + infoLabelHeight + infoLabelHeight;
            }

            if (IsVisibleUniqueID)
            {
                pageHeight += titleHeight + infoLabelHeight;
            }

            if (IsVisibleResetDataButton)
            {
                // 35 is the button height plus the margin
                pageHeight += 35 + ResetDataTopMargin.Top + ResetDataTopMargin.Bottom;
            }

            // LinkOtherAccountTopMargin is zero on both platforms, so this adds 75 + 24 = 99.
            if (IsLinkDeviceVisible)
            {
                // The 75 is the height of the Entry object
                pageHeight += 75 + titleHeight + LinkOtherAccountTopMargin.Top;
            }

            if (IsVisibleConnectAndroidButton)
            {
                // 35 is the button height plus the margin
                pageHeight += 35 + ResetDataTopMargin.Top + ResetDataTopMargin.Bottom;
            }

            // Force it to take up the whole page so it scrolls.
            pageHeight += 40;


            // The bound scroll content takes this height.
            ScrollViewHeight = pageHeight;
        }
        /// <summary>
        /// Fetches the server entry count off the UI thread, then updates the text on the main
        /// thread. The server update number comes from Global.LastServerUpdateNumber, not from this
        /// call. A server count above the local count is shown as the local count, so server 120
        /// with local 100 displays "Server: 100".
        /// </summary>
        void GetServerEntryCount()
        {
            Task.Run(async () =>
            {
                int serverProgCount = await ServerHelper.ProgressCount();
                

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ServerUpdateNumberText = $"Server: {Global.LastServerUpdateNumber}";
                    if (serverProgCount > showingLocalProgressCount)
                    {
                        serverProgCount = showingLocalProgressCount;
                    }
                    ServerEntryCountText = $"Server: {serverProgCount}";
                });
            });
        }

        #endregion

        #region Commands

        /// <summary>
        /// After a Yes, it clears local progress, removes the server data, blanks the account and
        /// goals settings, and zeroes the sync counters. It then notifies the app of the reset and
        /// closes the page. Answering No changes nothing.
        /// </summary>
        public ICommand ResetDataHit => new Command(async () =>
        {
            MainThread.BeginInvokeOnMainThread(async() =>
            {
                var result = await Global.DisplayQuestion_RunOnMainThread("", "Are you sure you want to permanently reset all your data?", "Yes", "No");
                if (result)
                {
                    await DB.ResetAllLocalProgress();
                    await ServerUserHelper.RemoveUserServerData();
                    await DB.UpdateSettingToStringValue("iCloudUnid", "");
                    await DB.UpdateSettingToStringValue("SERVERUNIQUEID", "");
                    await DB.UpdateSettingToStringValue("GOALSDATA", "");
                    await DB.UpdateSettingToStringValue("USERID", "");
                    await DB.UpdateSettingToNumericValue("LASTSYNC", "0");
                    await DB.UpdateSettingToNumericValue("ServerSyncVersion", "0");
                    await DB.UpdateSettingToStringValue("SERVERUNIQUEID", "");

                    Global.DataReseted();
                    PopView();
                }
            });
        });
        public ICommand ConnectAndroidAccount => new Command(async () =>
        {
            // The handler is subscribed before the request, so the selection callback reaches
            // AndroidAccountSelected.
            UniqueIDHelper.AndroidAccountSelected += AndroidAccountSelected;
            UniqueIDHelper.RequestAndroid();
        });
        public ICommand LinkDeviceButtonHit => new Command(async () =>
        {
            // A null, empty or shorter-than-five-character ID is rejected with an alert, and
            // nothing is stored.
            if (string.IsNullOrEmpty(UniqueIDToLink) || UniqueIDToLink.Length < 5)
            {
                await Global.DisplayAlert_RunOnMainThread("", "Enter a valid Unique ID");
                return;
            } // Update the SERVER and progress counts to indicate they should update
            // The entered ID is stored as the server unique ID, then a sync starts. The counts
            // show "Syncing..." until a later ShowStatus or GetServerEntryCount replaces them.
            await DB.UpdateSettingToStringValue("SERVERUNIQUEID", UniqueIDToLink);
            ServerProgressHelper.SyncFireAndForget();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                LocalEntryCountText = "Local: Syncing...";
                ServerEntryCountText = "Server: Syncing...";
                LocalUpdateNumberText = "Local: Syncing...";
                ServerUpdateNumberText = "Server: Syncing...";
            });
            // Schedules four independent status refreshes at 1, 3, 5 and 10 seconds, so results
            // appear whenever the sync finishes within that window.
            Task.Run(async () =>
            {
                WaitAndUpdateStatus(1000);
                WaitAndUpdateStatus(3000);
                WaitAndUpdateStatus(5000);
                WaitAndUpdateStatus(10000);
            });
        });
        /// <summary>
        /// Once an account is chosen, it looks up the server user and refreshes the status after
        /// two seconds.
        /// </summary>
        void AndroidAccountSelected(object sender, EventArgs args)
        {
            DB.GetServerUser();
            WaitAndUpdateStatus();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Each property below stores its value through the base Set helper with its backing field.
        /// </summary>
        public double TitlesFontSize
        {
            get { return titlesFontSize; }
            set { Set(ref titlesFontSize, value); }
        }
        public double InfoLabelFontSize
        {
            get { return infoLabelFontSize; }
            set { Set(ref infoLabelFontSize, value); }
        }
        public double ScrollViewHeight
        {
            get { return scrollViewHeight; }
            set { Set(ref scrollViewHeight, value); }
        }
        public string StatusText
        {
            get { return statusText; }
            set { Set(ref statusText, value); }
        }
        public Color StatusTextColor
        {
            get { return statusTextColor; }
            set { Set(ref statusTextColor, value); }
        }
        public bool IsLinkDeviceVisible
        {
            get { return isLinkDeviceVisible; }
            set { Set(ref isLinkDeviceVisible, value); }
        }
        public bool IsVisibleEntryCount
        {
            get { return isVisibleEntryCount; }
            set { Set(ref isVisibleEntryCount, value); }
        }
        public string LocalEntryCountText
        {
            get { return localEntryCountText; }
            set { Set(ref localEntryCountText, value); }
        }
        public string ServerEntryCountText
        {
            get { return serverEntryCountText; }
            set { Set(ref serverEntryCountText, value); }
        }
        public string LocalUpdateNumberText
        {
            get { return localUpdateNumberText; }
            set { Set(ref localUpdateNumberText, value); }
        }
        public string ServerUpdateNumberText
        {
            get { return serverUpdateNumberText; }
            set { Set(ref serverUpdateNumberText, value); }
        }
        public bool IsVisibleUniqueID
        {
            get { return isVisibleUniqueID; }
            set { Set(ref isVisibleUniqueID, value); }
        }
        public string UniqueIDText
        {
            get { return uniqueIDText; }
            set { Set(ref uniqueIDText, value); }
        }
        public bool IsVisibleResetDataButton
        {
            get { return isVisibleResetDataButton; }
            set { Set(ref isVisibleResetDataButton, value); }
        }
        public bool IsVisibleConnectAndroidButton
        {
            get { return isVisibleConnectAndroidButton; }
            set { Set(ref isVisibleConnectAndroidButton, value); }
        }
        public string UniqueIDToLink
        {
            get { return uniqueIDToLink; }
            set { Set(ref uniqueIDToLink, value); }
        }
        /// <summary>
        /// Its Top and Bottom feed titleHeight in ShowStatus. Both platforms return the same
        /// margin.
        /// </summary>
        public Thickness LabelMargin
        {
            get
            {
                if (Global.IsIOS)
                {
                    return new Thickness(10, 8, 0, 0);
                }
                return new Thickness(10, 8, 0, 0);
            }
        }
        /// <summary>
        /// This margin is 20 on iOS and 14 elsewhere. ShowStatus uses it for both the reset and the
        /// connect-account button rows.
        /// </summary>
        public Thickness ResetDataTopMargin
        {
            get
            {
                if (Global.IsIOS)
                {
                    return new Thickness(0, 20, 0, 0);
                }
                return new Thickness(0, 14, 0, 0);
            }
        }
        /// <summary>
        /// Zero on both platforms, so it adds nothing to the link-device height.
        /// </summary>
        public Thickness LinkOtherAccountTopMargin
        {
            get
            {
                if (Global.IsIOS)
                {
                    return new Thickness(0, 0, 0, 0);
                }
                return new Thickness(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// Reads the stored settings on every call, so it reflects values written by the commands
        /// or by background lookups.
        /// </summary>
        private string GetServerUniqueID()
        {
            return DB.GetSettings().SERVERUNIQUEID;
        }
        /// <summary>
        /// Only NetworkAccess.Internet counts as connected. Constrained, local-only or unknown
        /// access is treated as no connection.
        /// </summary>
        private bool HasInternetConnection()
        {
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
