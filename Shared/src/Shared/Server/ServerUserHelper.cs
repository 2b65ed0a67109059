/*
 * Links the local SETTINGS row to a user id on the server. GetServerUser picks a path by platform.
 * On iOS, when no iCloud id is stored yet, it waits for UniqueIDHelper to report one, stores it
 * and registers it with the server. On Android, a background task reads the Google account name
 * from settings, asks the server for the matching id and saves it. The instance methods write
 * through the db passed to the constructor, while the static helpers write through DB.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using WebModels;
using Shared.Model;
using Shared.Model.SqlEntities;
using Microsoft.Maui;
using Shared.EventArguments;

namespace Shared.Server
{
    public class ServerUserHelper
    {
        SETTINGS settings;
        UniqueIDHelper uniqueIDHelper;
        SQLiteAsyncConnection db;

        public ServerUserHelper(SETTINGS settings, SQLiteAsyncConnection db)
        {
            this.settings = settings;
            this.db = db;
            uniqueIDHelper = new UniqueIDHelper();
        }

        public async Task ClearServerUser()
        {
            // Cleared to an empty string, which the Android path and later checks treat the same
            // as an unset value.
            settings.SERVERUNIQUEID = "";
            settings.iCloudUnid = null;
            await db.UpdateAsync(settings).ConfigureAwait(false);
        }

        public void GetServerUser()
        {
            if (Global.IsIOS)
            {
                if (!string.IsNullOrEmpty(settings.iCloudUnid))  //already have unid
                    return;
                else if (string.IsNullOrEmpty(settings.iCloudUnid) || settings.iCloudUnid == "NA")
                {
                    // The handler is attached before RequestiOS, since that call's timeout task
                    // can raise the event.
                    uniqueIDHelper.ReceivedEvent += async (s, e) =>
                    {
                        await UniqueIDReceived(s, e).ConfigureAwait(false);
                    };
                    uniqueIDHelper.RequestiOS();
                }
                else
                {
                    GetUserFromiCloudUserFromServerFireAndForget(settings);
                }
            }
            else if (Global.IsAndroid)
            {
                GetUserFromAndroidUserFromServerFireAndForget(settings);
            }

        }

        public static async Task RemoveUserServerData()
        {
            await ServerHelper.RemoveUser();
        }

        async Task UniqueIDReceived(object sender, UniqueIDReceivedEventArgs args)
        {
            // A null id, which UniqueIDHelper raises when nothing arrives within one second, falls
            // back to the Android path, and that path returns at once on iOS.
            if (args.UniqueID != null)
            {
                settings.iCloudUnid = args.UniqueID;
                await db.UpdateAsync(settings).ConfigureAwait(false);
                GetUserFromiCloudUserFromServerFireAndForget(settings);
            }
            else
            {
                GetUserFromAndroidUserFromServerFireAndForget(settings);
            }
        }

        public static void GetUserFromiCloudUserFromServerFireAndForget(SETTINGS settings)
        {
            // The task is never awaited, so errors from the server call go unobserved.
            if (settings.iCloudUnid != null)
                Task.Run(async () =>
                {
                    User wu = await ServerHelper.AddOrGetICloudUser(settings.iCloudUnid).ConfigureAwait(false);
                    settings.SERVERUNIQUEID = wu.GUID;
                    await DB.UpdateAsync(settings).ConfigureAwait(false);
                });
        }

        public static void GetUserFromAndroidUserFromServerFireAndForget(SETTINGS settings)
        {
            Task.Run(async () =>
            {
                // The argument is replaced by a fresh read, so the caller's object is never
                // changed; only the stored row is updated.
                settings = DB.GetSettings();

                if (Global.IsIOS)
                    return;

                // "NA" or empty means no Google account has been chosen yet, so there is nothing
                // to send.
                if (settings.USERID == "NA" || string.IsNullOrEmpty(settings.USERID))
                {

                    return;
                }

                var gid = await ServerHelper.GetUserIdWithGoogleAccountOrAdd(settings.USERID).ConfigureAwait(false);

                // Only an answer longer than six characters counts as an id; a shorter reply
                // leaves the stored SERVERUNIQUEID as it was.
                if (gid.Length > 6)
                {
                    await DB.UpdateSettingToStringValue("SERVERUNIQUEID", gid);
                }
            });
        }

    }
}
