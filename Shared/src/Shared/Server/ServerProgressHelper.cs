using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Model;
using Shared.Model.SqlEntities;
using WebModels;

namespace Shared.Server
{
    /**
     * Progress sync with the server for the user in SETTINGS.SERVERUNIQUEID.
     *  - A PROG row's LASTMODIFIED is the moment it last changed. The quizzes stamp a *_PASS date on every change,
     *    so a row whose latest *_PASS is newer than its LASTMODIFIED changed since: LASTMODIFIED takes that date
     *    and SYNCEDWITHCLOUD goes to 0.
     *  - The rows with SYNCEDWITHCLOUD = 0 (all rows with a LASTMODIFIED when SETTINGS.ServerSyncVersion is 0) go up
     *    with ServerSyncVersion, the last server version seen. The server keeps the newer LASTMODIFIED per CLOUDUNID
     *    and answers with the rows changed after that version and its new version number. It answers 0 to a version
     *    it never gave this user (the device was linked to another user's ID): then everything goes up again.
     *  - Each row that comes back newer than the local one replaces it; the sent rows are marked synced.
     * */
    public static class ServerProgressHelper
    {
        /// <summary>
        /// Only one sync runs at a time. A second call waits for the first instead of being
        /// skipped.
        /// </summary>
        static readonly SemaphoreSlim syncLock = new SemaphoreSlim(1, 1);

        /**
         * Runs in the background; the returned task ends when the sync is done. Failures are logged and swallowed.
         * */
        public static Task SyncFireAndForget()
        {
            return Task.Run(async () =>
            {
                await syncLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    await Sync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"ServerProgressHelper: sync failed: {ex.Message}");
                }
                finally
                {
                    // Released in finally so that a failed sync does not block every later one.
                    syncLock.Release();
                }
            });
        }

        static async Task Sync()
        {
            SETTINGS settings = DB.GetSettings();
            string userId = settings?.SERVERUNIQUEID;
            if (string.IsNullOrEmpty(userId))
            {
                return; // no server user yet
            }

            List<Prog> progs = await DB.GetProgs().ConfigureAwait(false);

            foreach (var prog in progs)
            {
                DateTime lastChange = LastChange(prog);
                // Example: ETOK_PASS 10:05 with LASTMODIFIED 10:00 gives LASTMODIFIED 10:05 and an
                // unsynced row.
                if (lastChange > prog.LASTMODIFIED)
                {
                    prog.LASTMODIFIED = lastChange;
                    prog.SYNCEDWITHCLOUD = false;
                    // The in-memory row is updated too, so the selection below sees the change
                    // without a reload.
                    await DB.ExecuteAsync($"UPDATE PROG SET LASTMODIFIED = {lastChange.Ticks}, SYNCEDWITHCLOUD = 0 WHERE id = {prog.id}").ConfigureAwait(false);
                }
            }

            // Version 0 means never synced, or reset because the server did not recognise the
            // version.
            bool sendAll = settings.ServerSyncVersion == 0;
            // Rows without a LASTMODIFIED or a CLOUDUNID never go up, because the server keys rows
            // by CLOUDUNID.
            List<Prog> toSend = progs.Where(o => (sendAll || !o.SYNCEDWITHCLOUD) && o.LASTMODIFIED > DateTime.MinValue && !string.IsNullOrEmpty(o.CLOUDUNID)).ToList();

            // Data carries the whole row as JSON, and a returned row's Data is applied as a whole.
            var request = new ProgSync
            {
                ServerSyncVersion = settings.ServerSyncVersion,
                Progs = toSend.Select(o => new ProgSyncRow
                {
                    CLOUDUNID = o.CLOUDUNID,
                    LASTMODIFIED = DateTime.SpecifyKind(o.LASTMODIFIED, DateTimeKind.Unspecified),
                    ETOK_LEVEL = o.ETOK_LEVEL,
                    Data = JsonConvert.SerializeObject(o)
                }).ToList()
            };

            ProgSync result = await ServerHelper.SyncProgress(userId, request).ConfigureAwait(false);
            if (result == null)
            {
                return; // no server, or it doesn't know this user: try again next time
            }
            // This reruns at most once: the rerun has sendAll set, so another 0 from the server is
            // accepted. Sync is called directly, so the held lock is not requested again.
            if (result.ServerSyncVersion == 0 && !sendAll)
            {
                await DB.UpdateSettingToNumericValue("ServerSyncVersion", "0").ConfigureAwait(false);
                await Sync().ConfigureAwait(false);
                return;
            }

            // Marked only where the row wasn't changed again meanwhile.
            foreach (var prog in toSend)
            {
                await DB.ExecuteAsync($"UPDATE PROG SET SYNCEDWITHCLOUD = 1 WHERE id = {prog.id} AND LASTMODIFIED = {prog.LASTMODIFIED.Ticks}").ConfigureAwait(false);
            }

            // If a CLOUDUNID appears twice, the first row is the one updated.
            var localByUnid = progs.Where(o => !string.IsNullOrEmpty(o.CLOUDUNID)).GroupBy(o => o.CLOUDUNID).ToDictionary(o => o.Key, o => o.First());
            foreach (var row in result.Progs ?? new List<ProgSyncRow>())
            {
                if (row.CLOUDUNID == null || !localByUnid.TryGetValue(row.CLOUDUNID, out var local))
                {
                    // A character's row is made when it is first learned (ProgressModel.GetOrAddProgForK): make it now.
                    K kana = row.CLOUDUNID?.StartsWith("k") == true ? await DB.GetKana(row.CLOUDUNID.Substring(1)).ConfigureAwait(false) : null;
                    if (kana == null)
                    {
                        continue; // not in this app's course
                    }
                    local = await ProgressModel.GetOrAddProgForK(kana).ConfigureAwait(false);
                }

                // Read again: a quiz may have changed the row while the sync was on its way.
                Prog current = await DB.GetProg(local.id).ConfigureAwait(false);
                // A server row wins only when it is newer than both the local LASTMODIFIED and the
                // local latest *_PASS. On a tie the local row stays.
                if (current == null || row.LASTMODIFIED <= current.LASTMODIFIED || row.LASTMODIFIED <= LastChange(current))
                {
                    continue; // the local row is as new
                }

                Prog serverProg = JsonConvert.DeserializeObject<Prog>(row.Data);
                // The local id and CLOUDUNID are kept so UpdateAsync overwrites the same row.
                // LASTMODIFIED comes from the row, not from Data.
                serverProg.id = current.id;
                serverProg.CLOUDUNID = current.CLOUDUNID;
                serverProg.LASTMODIFIED = row.LASTMODIFIED;
                // Marked synced so the row is not sent straight back up.
                serverProg.SYNCEDWITHCLOUD = true;
                await DB.UpdateAsync(serverProg).ConfigureAwait(false);
            }

            // The version is saved only after every row is applied. A failure midway keeps the old
            // version, so the next sync asks for the same changes again.
            await DB.UpdateSettingToNumericValue("ServerSyncVersion", result.ServerSyncVersion.ToString()).ConfigureAwait(false);
            Global.LastServerUpdateNumber = result.ServerSyncVersion.ToString();
        }

        static DateTime LastChange(Prog prog)
        {
            // The latest of the four quiz pass dates.
            return new[] { prog.ETOK_PASS, prog.KTOE_PASS, prog.GRAM_PASS, prog.KJTOKE_PASS }.Max();
        }
    }
}
