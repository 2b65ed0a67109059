/*
 * Each public call builds a relative path, and optionally a body object, and goes through one of
 * two SendAsync overloads: the bool one for calls whose answer is not read, and the generic one
 * for calls that deserialize a JSON answer. Both pass through SendRequestAsync, which joins the
 * path to ServerUrl, serializes the body with Newtonsoft.Json and sends it on the one shared
 * HttpClient. The calls that read the stored user id send nothing when there is none. Query values
 * and user ids are URL-escaped, and a null query value is sent as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.Model;
using WebModels;

namespace Shared.Server
{
    /**
     * The client for the app's backend: HTTP + JSON to ServerUrl. Every call swallows its failures (the callers
     * run without a server): it logs to the console and returns null, 0, "", false or an empty list.
     * The user is the SETTINGS.SERVERUNIQUEID the server handed out (iCloud or Google account) or the one typed to link a device.
     * */
    public static class ServerHelper
    {
        public const string DefaultServerUrl = "http://127.0.0.1:5001";

        /// <summary>
        /// One client serves the whole process. A request that runs past 15 seconds is cancelled,
        /// and SendAsync catches and logs that like any other failure.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Null until first read or set; the getter fills it lazily.
        /// </summary>
        static string serverUrl;

        /**
         * The server address: TANGO_SERVER_URL, or this machine's port 5001 (the port Global.UseLocalDB's comment names).
         * */
        public static string ServerUrl
        {
            get
            {
                // The environment is read once. Setting ServerUrl to null makes the next read
                // consult it again.
                if (serverUrl == null)
                {
                    var envUrl = Environment.GetEnvironmentVariable("TANGO_SERVER_URL");
                    serverUrl = string.IsNullOrEmpty(envUrl) ? DefaultServerUrl : envUrl;
                }
                return serverUrl;
            }
            set { serverUrl = value; }
        }

        #region Comments

        public static async Task SendCommentFireAndForget(string title, string message)
        {
            // The title travels in the comment's addr field.
            var comment = new Comment { addr = title, msg = message, appID = Global.AppId };
            await SendAsync(HttpMethod.Post, "comments", comment).ConfigureAwait(false);
        }

        public static async Task<List<Comment>> GetComments()
        {
            // A failed fetch gives an empty list, never null.
            return await SendAsync<List<Comment>>(HttpMethod.Get, "comments").ConfigureAwait(false) ?? new List<Comment>();
        }

        #endregion

        #region Users and progress

        public static async Task<User> AddOrGetICloudUser(string iCloudUnid)
        {
            // Returns null when the server gives no user.
            return await SendAsync<User>(HttpMethod.Post, "users/icloud?iCloudUnid=" + Uri.EscapeDataString(iCloudUnid ?? "")).ConfigureAwait(false);
        }

        public static async Task<string> GetUserIdWithGoogleAccountOrAdd(string googleAccount)
        {
            var user = await SendAsync<User>(HttpMethod.Post, "users/google?account=" + Uri.EscapeDataString(googleAccount ?? "")).ConfigureAwait(false);
            // A missing user or a missing GUID gives "" rather than null.
            return user?.GUID ?? "";
        }

        public static async Task RemoveUser()
        {
            string userId = GetServerUniqueID();
            // Without a stored id there is nothing to delete, so no request is sent.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }
            await SendAsync(HttpMethod.Delete, UserPath(userId)).ConfigureAwait(false);
        }

        /**
         * The number of learned items the server holds for this user.
         * */
        public static async Task<int> ProgressCount()
        {
            string userId = GetServerUniqueID();
            if (string.IsNullOrEmpty(userId))
            {
                return 0;
            }
            // An error or an empty answer gives default(int), which is 0, the same as no progress.
            return await SendAsync<int>(HttpMethod.Get, UserPath(userId) + "/progress/count").ConfigureAwait(false);
        }

        /**
         * Used by ServerProgressHelper: sends the changed PROG rows and returns the merged rows, or null on failure.
         * */
        public static Task<ProgSync> SyncProgress(string userId, ProgSync progSync)
        {
            // Here the caller supplies the user id rather than it being read from the settings.
            return SendAsync<ProgSync>(HttpMethod.Post, UserPath(userId) + "/progress/sync", progSync);
        }

        #endregion

        #region KanjiFixer

        public static Task<KanjiFixer_Kanji> GetKanjiFixer_Kanji(string kj)
        {
            return SendAsync<KanjiFixer_Kanji>(HttpMethod.Get, "kanjifixer/kanji?kj=" + Uri.EscapeDataString(kj ?? ""));
        }

        public static Task<bool> UpdateKanjiFixer_Kanji(KanjiFixer_Kanji kanji)
        {
            // The bool is true only for a success status.
            return SendAsync(HttpMethod.Put, "kanjifixer/kanji", kanji);
        }

        public static Task<KanjiFixer_Jisho> GetKanjiFixer_Jisho(string j)
        {
            return SendAsync<KanjiFixer_Jisho>(HttpMethod.Get, "kanjifixer/jisho?j=" + Uri.EscapeDataString(j ?? ""));
        }

        public static Task<KanjiFixer_Jisho> AddKanjiFixer_Jisho(KanjiFixer_Jisho jisho)
        {
            return SendAsync<KanjiFixer_Jisho>(HttpMethod.Post, "kanjifixer/jisho", jisho);
        }

        public static async Task<List<KanjiFixer_WordQA>> GetAllWordAudioQAs()
        {
            // Requests without a word query, unlike GetQAForWord, and gives an empty list on
            // failure.
            return await SendAsync<List<KanjiFixer_WordQA>>(HttpMethod.Get, "kanjifixer/wordqa").ConfigureAwait(false) ?? new List<KanjiFixer_WordQA>();
        }

        public static async Task<List<KanjiFixer_WordQA>> GetQAForWord(string word)
        {
            return await SendAsync<List<KanjiFixer_WordQA>>(HttpMethod.Get, "kanjifixer/wordqa?word=" + Uri.EscapeDataString(word ?? "")).ConfigureAwait(false) ?? new List<KanjiFixer_WordQA>();
        }

        public static async Task AddOrUpdateWordQA(KanjiFixer_WordQA qa)
        {
            // The success flag is dropped; only the console log records a failure.
            await SendAsync(HttpMethod.Put, "kanjifixer/wordqa", qa).ConfigureAwait(false);
        }

        #endregion

        #region AutoParser and JParser

        public static Task<List<AutoParser_Word>> GetAllAutoParserWords()
        {
            return SendAsync<List<AutoParser_Word>>(HttpMethod.Get, "autoparser/words");
        }

        public static Task<List<AutoParser_ParsedSent>> GetAllAutoParsedSents()
        {
            return SendAsync<List<AutoParser_ParsedSent>>(HttpMethod.Get, "autoparser/sents");
        }

        public static Task<AutoParserSettings> GetAutoParserSettings()
        {
            return SendAsync<AutoParserSettings>(HttpMethod.Get, "autoparser/settings");
        }

        public static async Task UpdateAutoParserSettings(AutoParserSettings settings)
        {
            await SendAsync(HttpMethod.Put, "autoparser/settings", settings).ConfigureAwait(false);
        }

        public static Task<JParserSettings> GetJParserSettings()
        {
            return SendAsync<JParserSettings>(HttpMethod.Get, "jparser/settings");
        }

        public static async Task UpdateJParserSettings(JParserSettings settings)
        {
            await SendAsync(HttpMethod.Put, "jparser/settings", settings).ConfigureAwait(false);
        }

        #endregion

        #region Writing data

        /**
         * The next character that has no stroke data yet. The app's own characters without CORDS are offered
         * to the server first, so the cord editor works through them.
         * */
        public static async Task<WritingData> GetNextWritingData()
        {
            // Starts empty, so a failed local read still asks the server, just with an empty list.
            List<string> appChars = new List<string>();
            try
            {
                var kanas = await DB.GetKanas().ConfigureAwait(false);
                // Offers the J of each local kana row that has no CORDS.
                appChars = kanas.Where(o => string.IsNullOrEmpty(o.CORDS)).Select(o => o.J).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ServerHelper: no local characters to offer ({ex.Message})");
            }

            // The character list is the JSON body of the POST; the answer is null on any failure.
            return await SendAsync<WritingData>(HttpMethod.Post, "writing/next", appChars).ConfigureAwait(false);
        }

        public static async Task UpdateWritingData(WritingData data)
        {
            await SendAsync(HttpMethod.Put, "writing", data).ConfigureAwait(false);
        }

        #endregion

        #region HTTP

        static string UserPath(string userId)
        {
            // Escaping keeps an id containing '/' or '?' inside one path segment.
            return "users/" + Uri.EscapeDataString(userId);
        }

        static string GetServerUniqueID()
        {
            try
            {
                // A missing settings row gives null, which the callers treat as no user.
                return DB.GetSettings()?.SERVERUNIQUEID;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ServerHelper: no settings to identify the user ({ex.Message})");
                return null;
            }
        }

        /**
         * Returns true when the server answered with success.
         * */
        static async Task<bool> SendAsync(HttpMethod method, string path, object body = null)
        {
            try
            {
                // Disposing the response releases it; only the status is read here.
                using (var response = await SendRequestAsync(method, path, body).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Console.WriteLine($"ServerHelper: {method} {path} -> {(int)response.StatusCode}");
                    }
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ServerHelper: {method} {path} failed: {ex.Message}");
                return false;
            }
        }

        /**
         * Returns the answer, or default(T) when there is none (no server, an error status, no content).
         * */
        static async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            try
            {
                using (var response = await SendRequestAsync(method, path, body).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Console.WriteLine($"ServerHelper: {method} {path} -> {(int)response.StatusCode}");
                        // An error status gives default(T): null for objects and lists, 0 for int.
                        // The public calls that need a value add their own fallbacks.
                        return default;
                    }
                    string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // An empty body also gives default(T). Malformed JSON throws inside the try
                    // and is logged like any other failure.
                    return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ServerHelper: {method} {path} failed: {ex.Message}");
                return default;
            }
        }

        static async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string path, object body)
        {
            // TrimEnd keeps exactly one slash between ServerUrl and the path, whether or not
            // ServerUrl ends in '/'.
            using (var request = new HttpRequestMessage(method, ServerUrl.TrimEnd('/') + "/" + path))
            {
                if (body != null)
                {
                    // A null body sends no content; any other body is sent as JSON in UTF-8.
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                // The request is disposed when this method returns, while the response belongs to
                // the caller's using block.
                return await httpClient.SendAsync(request).ConfigureAwait(false);
            }
        }

        #endregion
    }
}
