// Stand-in for the app's backend: what the server stores, kept in memory for the life of the process.
using WebModels;

namespace TangoServer
{
    public class StoredUser
    {
        public string GUID;
        public string ICloudUnid;
        public string GoogleAccount;
        public int SyncVersion;
        public HashSet<int> IssuedVersions = new HashSet<int>();
        public Dictionary<string, StoredProg> Progs = new Dictionary<string, StoredProg>();
    }

    public class StoredProg
    {
        public ProgSyncRow Row;
        public int Version;
    }

    public class ServerStore
    {
        readonly object gate = new object();

        readonly List<StoredUser> users = new List<StoredUser>();
        readonly List<Comment> comments = new List<Comment>();
        readonly Dictionary<string, KanjiFixer_Kanji> kanjis = new Dictionary<string, KanjiFixer_Kanji>();
        readonly List<KanjiFixer_Jisho> jishos = new List<KanjiFixer_Jisho>();
        readonly List<KanjiFixer_WordQA> wordQAs = new List<KanjiFixer_WordQA>();
        readonly List<AutoParser_Word> autoParserWords = new List<AutoParser_Word>();
        readonly List<AutoParser_ParsedSent> autoParsedSents = new List<AutoParser_ParsedSent>();
        readonly List<WritingData> writingDatas = new List<WritingData>();
        AutoParserSettings autoParserSettings;
        JParserSettings jParserSettings;
        string lastWritingChar;
        int nextJishoId = 1;
        int lastSyncVersion;

        #region Users

        public User AddOrGetICloudUser(string iCloudUnid)
        {
            lock (gate)
            {
                var user = users.FirstOrDefault(o => o.ICloudUnid == iCloudUnid);
                if (user == null)
                {
                    user = new StoredUser { GUID = Guid.NewGuid().ToString(), ICloudUnid = iCloudUnid };
                    users.Add(user);
                }
                return new User { GUID = user.GUID };
            }
        }

        public User AddOrGetGoogleUser(string googleAccount)
        {
            lock (gate)
            {
                var user = users.FirstOrDefault(o => o.GoogleAccount == googleAccount);
                if (user == null)
                {
                    user = new StoredUser { GUID = Guid.NewGuid().ToString(), GoogleAccount = googleAccount };
                    users.Add(user);
                }
                return new User { GUID = user.GUID };
            }
        }

        public bool RemoveUser(string guid)
        {
            lock (gate)
            {
                return users.RemoveAll(o => o.GUID == guid) > 0;
            }
        }

        /**
         * Learned items stored for the user: rows with ETOK_LEVEL > 0, as DB.GetLearnedProgs counts them on the device.
         * */
        public int ProgressCount(string guid)
        {
            lock (gate)
            {
                var user = users.FirstOrDefault(o => o.GUID == guid);
                return user == null ? 0 : user.Progs.Values.Count(o => o.Row.ETOK_LEVEL > 0);
            }
        }

        /**
         * Per CLOUDUNID the newer LASTMODIFIED wins. Every sync that stores something gives the user a new version
         * (one counter for all users, so a version names one user); the answer holds the rows stored after the version
         * the device last saw, plus the sent rows that lost. A version this user never had (the device synced with
         * another user before it was linked) is answered with version 0 and nothing stored: the device sends everything again.
         * Returns null when the user is unknown.
         * */
        public ProgSync Sync(string guid, ProgSync request)
        {
            lock (gate)
            {
                var user = users.FirstOrDefault(o => o.GUID == guid);
                if (user == null)
                {
                    return null;
                }

                int since = request.ServerSyncVersion;
                if (since != 0 && !user.IssuedVersions.Contains(since))
                {
                    return new ProgSync { ServerSyncVersion = 0, Progs = new List<ProgSyncRow>() };
                }

                bool versionRaised = false;
                var lost = new List<ProgSyncRow>();

                foreach (var row in request.Progs ?? new List<ProgSyncRow>())
                {
                    if (string.IsNullOrEmpty(row.CLOUDUNID))
                    {
                        continue;
                    }

                    if (user.Progs.TryGetValue(row.CLOUDUNID, out var stored) && stored.Row.LASTMODIFIED >= row.LASTMODIFIED)
                    {
                        if (stored.Row.LASTMODIFIED > row.LASTMODIFIED)
                        {
                            lost.Add(stored.Row);
                        }
                        continue;
                    }

                    if (!versionRaised)
                    {
                        user.SyncVersion = ++lastSyncVersion;
                        user.IssuedVersions.Add(user.SyncVersion);
                        versionRaised = true;
                    }
                    user.Progs[row.CLOUDUNID] = new StoredProg { Row = row, Version = user.SyncVersion };
                }

                var merged = user.Progs.Values.Where(o => o.Version > since).Select(o => o.Row).ToList();
                merged.AddRange(lost.Where(o => !merged.Contains(o)));

                return new ProgSync { ServerSyncVersion = user.SyncVersion, Progs = merged };
            }
        }

        #endregion

        #region Comments

        public void AddComment(Comment comment)
        {
            lock (gate)
            {
                comments.Add(comment);
            }
        }

        /**
         * Grouped by app (the comments list prints a header each time the app changes), in the order they came.
         * */
        public List<Comment> GetComments()
        {
            lock (gate)
            {
                return comments.OrderBy(o => o.appID ?? "").ToList();
            }
        }

        #endregion

        #region KanjiFixer

        /**
         * A kanji has a record only once one has been sent for it.
         * */
        public KanjiFixer_Kanji GetKanji(string kj)
        {
            lock (gate)
            {
                return kanjis.TryGetValue(kj, out var kanji) ? kanji : null;
            }
        }

        public void UpdateKanji(KanjiFixer_Kanji kanji)
        {
            lock (gate)
            {
                kanjis[kanji.Kj] = kanji;
            }
        }

        public KanjiFixer_Jisho GetJisho(string j)
        {
            lock (gate)
            {
                return jishos.FirstOrDefault(o => o.Kj_BBSV == j) ?? jishos.FirstOrDefault(o => o.K_BBSV == j);
            }
        }

        /**
         * A new entry (JishoId <= 0) gets the next id; an entry with a known id replaces it.
         * */
        public KanjiFixer_Jisho AddJisho(KanjiFixer_Jisho jisho)
        {
            lock (gate)
            {
                if (jisho.JishoId <= 0)
                {
                    jisho.JishoId = nextJishoId++;
                }
                else
                {
                    jishos.RemoveAll(o => o.JishoId == jisho.JishoId);
                    nextJishoId = Math.Max(nextJishoId, jisho.JishoId + 1);
                }
                jishos.Add(jisho);
                return jisho;
            }
        }

        public List<KanjiFixer_WordQA> GetWordQAs(string word)
        {
            lock (gate)
            {
                return wordQAs.Where(o => word == null || o.Word == word).ToList();
            }
        }

        /**
         * One QA per word and QA type.
         * */
        public void AddOrUpdateWordQA(KanjiFixer_WordQA qa)
        {
            lock (gate)
            {
                wordQAs.RemoveAll(o => o.Word == qa.Word && o.QAType == qa.QAType);
                wordQAs.Add(qa);
            }
        }

        #endregion

        #region AutoParser and JParser

        public List<AutoParser_Word> GetAutoParserWords()
        {
            lock (gate)
            {
                return autoParserWords.ToList();
            }
        }

        public void AddAutoParserWords(List<AutoParser_Word> words)
        {
            lock (gate)
            {
                autoParserWords.AddRange(words);
            }
        }

        public List<AutoParser_ParsedSent> GetAutoParsedSents()
        {
            lock (gate)
            {
                return autoParsedSents.ToList();
            }
        }

        public void AddAutoParsedSents(List<AutoParser_ParsedSent> sents)
        {
            lock (gate)
            {
                autoParsedSents.AddRange(sents);
            }
        }

        public AutoParserSettings GetAutoParserSettings()
        {
            lock (gate)
            {
                return autoParserSettings ??= new AutoParserSettings();
            }
        }

        public void UpdateAutoParserSettings(AutoParserSettings settings)
        {
            lock (gate)
            {
                autoParserSettings = settings;
            }
        }

        public JParserSettings GetJParserSettings()
        {
            lock (gate)
            {
                return jParserSettings ??= new JParserSettings();
            }
        }

        public void UpdateJParserSettings(JParserSettings settings)
        {
            lock (gate)
            {
                jParserSettings = settings;
            }
        }

        #endregion

        #region Writing data

        /**
         * Adds the app's characters that have no stroke data yet (those already known are kept), then returns the
         * next character without stroke data after the one returned last, in the order they came (wrapping around).
         * */
        public WritingData GetNextWritingData(List<string> appChars)
        {
            lock (gate)
            {
                foreach (var j in appChars ?? new List<string>())
                {
                    if (!string.IsNullOrEmpty(j) && !writingDatas.Any(o => o.j == j))
                    {
                        writingDatas.Add(new WritingData { j = j });
                    }
                }

                int lastIndex = writingDatas.FindIndex(o => o.j == lastWritingChar);
                for (int i = 1; i <= writingDatas.Count; i++)
                {
                    var next = writingDatas[(lastIndex + i) % writingDatas.Count];
                    if (string.IsNullOrEmpty(next.cords))
                    {
                        lastWritingChar = next.j;
                        return next;
                    }
                }
                return null;
            }
        }

        public void UpdateWritingData(WritingData data)
        {
            lock (gate)
            {
                int index = writingDatas.FindIndex(o => o.j == data.j);
                if (index >= 0)
                {
                    writingDatas[index] = data;
                }
                else
                {
                    writingDatas.Add(data);
                }
            }
        }

        #endregion
    }
}
