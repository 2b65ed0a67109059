using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Server;
using SQLite;
using TangoServer;
using WebModels;

namespace Tango.Tests
{
    // The rules of the app's client (ServerHelper, ServerProgressHelper) against the server stand-in, without the UI;
    // the jobs that go through the server are in ServerJobTests.
    // DB and ServerHelper.ServerUrl are static: these tests share the app tests' collection.
    [Collection("Tango app")]
    public class ServerTests : ServerStandInTests
    {
        /// <summary>
        /// A fixed base time: the tests only compare pass times with each other, so the date itself
        /// never matters.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2024, 5, 1, 9, 0, 0);

        /// <summary>
        /// One folder per test instance for the device databases; DisposeAsync deletes it with
        /// everything in it.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("tango-server-").FullName;

        public override async Task DisposeAsync()
        {
            await base.DisposeAsync();
            Directory.Delete(folder, true);
        }

        // A device: its own database with SETTINGS (linked to userId), PROG rows and the given kana (J, CORDS).
        string Device(string name, string userId, params (string J, string Cords)[] kanas)
        {
            string path = Path.Combine(folder, name + ".sqlite");
            using (var c = new SQLiteConnection(path, storeDateTimeAsTicks: true))
            {
                c.CreateTable<SETTINGS>();
                c.CreateTable<Prog>();
                c.CreateTable<K>();
                c.Insert(new SETTINGS { id = 1, SERVERUNIQUEID = userId });
                int id = 1;
                // Every device gets the same three CLOUDUNIDs with ids 1 to 3, and the tests find
                // rows by CLOUDUNID.
                foreach (var unid in new[] { "k가", "k나", "k다" })
                {
                    c.Insert(new Prog { id = id++, CLOUDUNID = unid });
                }
                foreach (var k in kanas)
                {
                    c.Insert(new K { J = k.J, CORDS = k.Cords });
                }
            }
            // DB is left pointing at the newest device, so Sync points it at the right file again
            // before each sync.
            DB.InitializeWithoutAppLoad(path);
            return path;
        }

        // What a quiz does: the level and the pass time of one row.
        static void Learn(string path, string unid, int level, DateTime pass)
        {
            using (var c = new SQLiteConnection(path, storeDateTimeAsTicks: true))
            {
                var prog = c.Table<Prog>().First(o => o.CLOUDUNID == unid);
                prog.ETOK_LEVEL = level;
                prog.ETOK_PASS = pass;
                c.Update(prog);
            }
        }

        static int Level(string path, string unid)
        {
            using (var c = new SQLiteConnection(path, storeDateTimeAsTicks: true))
            {
                return c.Table<Prog>().First(o => o.CLOUDUNID == unid).ETOK_LEVEL;
            }
        }

        static async Task Sync(string path)
        {
            // DB is static: it must point at this device's file before the sync reads the rows.
            DB.InitializeWithoutAppLoad(path);
            await ServerProgressHelper.SyncFireAndForget();
        }

        [Fact]
        public async Task LinkedDevicesSyncAndTheNewerRowWinsWhicheverSyncsFirst()
        {
            string user = await ServerHelper.GetUserIdWithGoogleAccountOrAdd("a@example.com");
            string a = Device("a", user);
            string b = Device("b", await ServerHelper.GetUserIdWithGoogleAccountOrAdd("b@example.com"));
            Learn(a, "k가", 1, T0.AddHours(1));     // A's 가 is newer
            Learn(b, "k가", 2, T0.AddMinutes(30));
            Learn(a, "k나", 1, T0.AddHours(1));
            Learn(b, "k나", 4, T0.AddHours(2));     // B's 나 is newer

            await Sync(a);
            // Only the two learned rows are stored; A's untouched 다 is not among them.
            Assert.Equal(2, await ServerHelper.ProgressCount());
            await Sync(b);   // B's own user
            // No DateTime column is touched here, so this connection can skip the ticks setting.
            using (var c = new SQLiteConnection(b))
            {
                c.Execute("UPDATE SETTINGS SET SERVERUNIQUEID = ?", user);   // linked by typing A's unique ID
            }
            await Sync(b);   // B's older 가 loses and A's comes back; B's newer 나 goes up
            await Sync(a);   // A receives B's 나

            // On each side the level with the later pass time wins: 1 for 가, 4 for 나; 다 was never
            // learned.
            Assert.Equal(new[] { 1, 4, 0 }, new[] { Level(a, "k가"), Level(a, "k나"), Level(a, "k다") });
            Assert.Equal(new[] { 1, 4, 0 }, new[] { Level(b, "k가"), Level(b, "k나"), Level(b, "k다") });
            // Still two rows: the linked devices share one row per CLOUDUNID.
            Assert.Equal(2, await ServerHelper.ProgressCount());

            await ServerHelper.RemoveUser();
            Assert.Equal(0, await ServerHelper.ProgressCount());
            Learn(b, "k다", 3, T0.AddHours(3));
            await Sync(b);   // the user is gone: nothing is stored again
            Assert.Equal(0, await ServerHelper.ProgressCount());
            // The local level stays even though the server keeps nothing.
            Assert.Equal(3, Level(b, "k다"));
        }

        [Fact]
        public async Task WithNoServerTheClientSwallowsItsFailures()
        {
            // Binds a free port and releases it, so the URL names a loopback port nothing listens
            // on and every request fails to connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ServerHelper.ServerUrl = "http://" + listener.LocalEndpoint;
            listener.Stop();
            string device = Device("offline", "some-user-id");
            Learn(device, "k가", 1, T0);

            await ServerHelper.SendCommentFireAndForget("title", "message");
            await ServerProgressHelper.SyncFireAndForget();
            // A failed user lookup comes back as an empty string, not an exception.
            Assert.Equal("", await ServerHelper.GetUserIdWithGoogleAccountOrAdd("a@example.com"));
            Assert.Equal(0, await ServerHelper.ProgressCount());
            Assert.Null(await ServerHelper.GetKanjiFixer_Kanji("右"));
            Assert.False(await ServerHelper.UpdateKanjiFixer_Kanji(new KanjiFixer_Kanji { Kj = "右" }));
            Assert.Empty(await ServerHelper.GetQAForWord("右"));
            Assert.Empty(await ServerHelper.GetComments());   // the comments list takes a list, never null
            // The failed sync leaves the local progress as it was.
            Assert.Equal(1, Level(device, "k가"));
        }
    }
}
