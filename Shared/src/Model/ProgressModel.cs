/*
 * Schedules spaced-repetition reviews in Prog rows, tracking the ETOK and KTOE directions
 * separately, each with a level, a last-pass time (PASS), a next-review time (NEXTR) and a DIRTY
 * flag. The initializers and SetProgressFor* entry points load or create a Prog and pass it to
 * IncrementProgress. IncrementProgress picks the next review time with CalcNextTime or
 * CalcIncorrectNextTime, then derives the level from the gap between PASS and NEXTR using the
 * minute thresholds. The entry points that take explicit minutes bypass that logic and force level
 * 1. Every path writes the row back through DB.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Shared.Model.SqlEntities;

namespace Shared.Model
{
    public static class ProgressModel
    {
        /// <summary>
        /// Minute thresholds read by LevelForProgress, plus the three-minute first-review delay.
        /// MinutesForFirstReview is also the default initial delay and the retry delay when an
        /// incorrect answer has no usable previous interval.
        /// </summary>
        private static int MinutesForFirstReview = 3;
        private static int MinutesForLvl1 = 15;
        private static int MinutesForLvl2 = 1 * 60;
        private static int MinutesForLvl3 = 4 * 60;
        private static int MinutesForLvl4 = 24 * 60;
        private static int MinutesForLvl5 = 36 * 60;
        private static int MinutesForLvl6 = 48 * 60;
        private static int MinutesForLvl7 = 4 * 24 * 60;
        private static int MinutesForLvl8 = 6 * 24 * 60;
        private static int MinutesForLvl9 = 8 * 24 * 60;

        /// <summary>
        /// One shared generator, so every randomized interval in this class draws from the same
        /// sequence.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Blocks synchronously on each async DB and initialization call, one item at a time. Kana
        /// groups are looked up by g.id and word groups by g.pk. Any other gType does nothing.
        /// </summary>
        public static void InitializeProgressForGroup(Shared.Model.SqlEntities.G g)
        {
            switch (g.gType)
            {
                case "kana":
                    DB.GetKanas(g.id).GetAwaiter().GetResult().ForEach(o => InitializeProgressForK(o).GetAwaiter().GetResult());
                    break;
                case "word":
                    DB.GetWords(g.pk).GetAwaiter().GetResult().ForEach(o => InitializeProgressForW(o).GetAwaiter().GetResult());
                    break;
            }
        }

        /// <summary>
        /// A direction that is still at level 0 gets level 1 and a three-minute first review. A
        /// direction already above 0 (when the other is 0) is treated as answered correctly and
        /// advanced through CalcNextTime. The eToK call runs before the kToE call.
        /// </summary>
        public static async Task InitializeProgressForK(K k)
        {
            Prog prog = await GetOrAddProgForK(k).ConfigureAwait(false);
            if (prog.LEVEL_NUM <= 0)
            {
                await DB.SetProgressLevel(prog, k.G);
            }

            if (prog.ETOK_LEVEL == 0 || prog.KTOE_LEVEL == 0)
            {
                await SetProgressForK(prog, true, true).ConfigureAwait(false);
                await SetProgressForK(prog, true, false).ConfigureAwait(false);
            }
        }

        public static async Task SetProgressForK(Prog prog, bool correct, bool eToK)
        {
            if (prog == null)
                return;

            await IncrementProgress(prog, correct, eToK).ConfigureAwait(false);
        }

        public static async Task SetProgressForK(K k, bool correct, bool eToK)
        {
            Prog prog = await GetOrAddProgForK(k).ConfigureAwait(false);
            if (prog == null)
                return;

            await IncrementProgress(prog, correct, eToK).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolution order: the row referenced by k.PROG, then any row whose CLOUDUNID is "k"+k.J,
        /// then a new row. A found row has its CLOUDUNID rewritten to that key if it differs.
        /// </summary>
        public static async Task<Prog> GetOrAddProgForK(K k)
        {
            var unid = "k" + k.J;
            if (k.PROG > -1)
            {
                Prog existingProg = await DB.GetProg(k.PROG).ConfigureAwait(false);
                if (existingProg != null)
                {
                    if (existingProg.CLOUDUNID != unid)
                    {
                        existingProg.CLOUDUNID = unid;
                        await DB.AddOrUpdateAsync(existingProg).ConfigureAwait(false);
                    }

                    return existingProg;
                }
            }

            var existingProgs = await DB.GetProgsWithUnid(unid).ConfigureAwait(false);
            if (existingProgs.Any())
            {
                return existingProgs.FirstOrDefault();
            }

            // The new id is one above the highest existing id, or 1 if the table is empty.
            // Example: ids 4 and 9 exist, so the new row is 10 and K.PROG is pointed at 10.
            Prog progWithMaxId = (await DB.GetProgs().ConfigureAwait(false)).OrderByDescending(o => o.id)
                .FirstOrDefault();
            var useId = progWithMaxId == null ? 1 : progWithMaxId.id + 1;
            // Doubles single quotes so a kana containing an apostrophe stays inside the SQL string
            // literal.
            var escapedUnid = unid.Replace("'", "''");
            await DB.ExecuteAsync(
                $"INSERT INTO PROG(id, CLOUDUNID, ETOK_LEVEL, KTOE_LEVEL) VALUES({useId},'{escapedUnid}', 0, 0)");
            await DB.ExecuteAsync(
                $"UPDATE K SET PROG = {useId} WHERE PK = {k.PK}");
            return await DB.GetProg(useId).ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as InitializeProgressForK, but a word with no Prog row is skipped rather than
        /// given one. initKToE=false leaves the KTOE direction untouched.
        /// </summary>
        public static async Task InitializeProgressForW(W w, bool initKToE = true)
        {
            Prog prog = await DB.GetProg(w.PROG).ConfigureAwait(false);
            if (prog == null)
                return;

            if (prog.LEVEL_NUM <= 0)
            {
                await DB.SetProgressLevel(prog, w.G);
            }

            if (prog.ETOK_LEVEL == 0 || prog.KTOE_LEVEL == 0)
            {
                await SetProgressForW(w, true, true).ConfigureAwait(false);
                if (initKToE)
                {
                    await SetProgressForW(w, true, false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// IncrementProgress already saves the row. The UpdateAsync here writes it a second time.
        /// </summary>
        public static async Task SetProgressForW(W w, bool correct, bool eToK, int initialSeconds = 180)
        {
            Prog prog = await DB.GetProg(w.PROG).ConfigureAwait(false);
            if (prog == null)
                return;

            await IncrementProgress(prog, correct, eToK, initialSeconds).ConfigureAwait(false);
            await DB.UpdateAsync(prog).ConfigureAwait(false);
        }

        /// <summary>
        /// NextDouble is in [0,1), so the result is in [1.0, 1.25). Intervals are stretched by up
        /// to 25% so items learned together drift apart.
        /// </summary>
        private static double GetRandomizerMultiplier()
        {
            return random.NextDouble() / 4.0 + 1.0;
        }

        /// <summary>
        /// Forces the chosen direction to level 1, whatever its previous level, and schedules the
        /// review mins × [1, 1.25) from now. Example: mins=60 gives a review 60 to 75 minutes away.
        /// </summary>
        public static async Task SetProgressForW(W w, bool eToK, int mins)
        {
            Prog prog = await DB.GetProg(w.PROG).ConfigureAwait(false);
            if (prog == null)
                return;

            if (eToK)
            {
                prog.ETOK_LEVEL = 1;
                prog.ETOK_PASS = DateTime.Now;
                prog.ETOK_NEXTR = DateTime.Now.AddMinutes(mins * GetRandomizerMultiplier());
                prog.ETOK_DIRTY = 1;
            }
            else
            {
                prog.KTOE_LEVEL = 1;
                prog.KTOE_PASS = DateTime.Now;
                prog.KTOE_NEXTR = DateTime.Now.AddMinutes(mins * GetRandomizerMultiplier());
                prog.KTOE_DIRTY = 1;
            }

            await DB.UpdateAsync(prog).ConfigureAwait(false);
        }

        public static async Task SetProgressForWForExactMins(W w, bool eToK, int mins)
        {
            Prog prog = await DB.GetProg(w.PROG).ConfigureAwait(false);
            if (prog == null)
                return;

            if (eToK)
            {
                prog.ETOK_LEVEL = 1;
                prog.ETOK_PASS = DateTime.Now;
                prog.ETOK_NEXTR = DateTime.Now.AddMinutes(mins * GetRandomizerMultiplier());
                prog.ETOK_DIRTY = 1;
            }
            else
            {
                prog.KTOE_LEVEL = 1;
                prog.KTOE_PASS = DateTime.Now;
                prog.KTOE_NEXTR = DateTime.Now.AddMinutes(mins * GetRandomizerMultiplier());
                prog.KTOE_DIRTY = 1;
            }

            await DB.UpdateAsync(prog).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the time since the last pass when it is longer than mins. A PASS more than five
        /// years old, or never set, counts as 1 minute, so mins wins.
        /// </summary>
        public static async Task SetProgressForWForAtLeast(W w, bool eToK, int mins)
        {
            Prog prog = await DB.GetProg(w.PROG).ConfigureAwait(false);
            if (prog == null)
                return;

            if (eToK)
            {
                double currentMins = prog.ETOK_PASS > DateTime.Now.AddYears(-5)
                    ? (DateTime.Now - prog.ETOK_PASS).TotalMinutes
                    : 1;
                // Example: mins=60 and the last pass was 120 minutes ago. 120 > 60, so useMins =
                // 360, and after the multiplier the review lands 6 to 7.5 hours out. Had the last
                // pass been 30 minutes ago, useMins would be 60.
                double useMins = currentMins > mins ? currentMins * 3 : mins;
                double randomizerMultiplier = GetRandomizerMultiplier();
                useMins *= randomizerMultiplier;
                prog.ETOK_LEVEL = 1;
                prog.ETOK_PASS = DateTime.Now;
                prog.ETOK_NEXTR = DateTime.Now.AddMinutes(useMins);
                prog.ETOK_DIRTY = 1;
            }
            else
            {
                double currentMins = prog.KTOE_PASS > DateTime.Now.AddYears(-5)
                    ? (DateTime.Now - prog.KTOE_PASS).TotalMinutes
                    : 1;
                double useMins = currentMins > mins ? currentMins * 3 : mins;
                double randomizerMultiplier = GetRandomizerMultiplier();
                useMins *= randomizerMultiplier;
                prog.KTOE_LEVEL = 1;
                prog.KTOE_PASS = DateTime.Now;
                prog.KTOE_NEXTR = DateTime.Now.AddMinutes(useMins);
                prog.KTOE_DIRTY = 1;
            }

            await DB.UpdateAsync(prog).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the CRAM, LEVEL, NEXTR and PASS fields of the ETOK, GRAM, KJTOKE and KTOE groups
        /// from backup. DIRTY flags and other columns keep their current values.
        /// </summary>
        public static async Task ResetProgressToBackup(int progId, Prog backup)
        {
            Prog prog = await DB.GetProg(progId).ConfigureAwait(false);
            if (prog == null)
                return;

            prog.ETOK_CRAM = backup.ETOK_CRAM;
            prog.ETOK_LEVEL = backup.ETOK_LEVEL;
            prog.ETOK_NEXTR = backup.ETOK_NEXTR;
            prog.ETOK_PASS = backup.ETOK_PASS;
            prog.GRAM_CRAM = backup.GRAM_CRAM;
            prog.GRAM_LEVEL = backup.GRAM_LEVEL;
            prog.GRAM_NEXTR = backup.GRAM_NEXTR;
            prog.GRAM_PASS = backup.GRAM_PASS;
            prog.KJTOKE_CRAM = backup.KJTOKE_CRAM;
            prog.KJTOKE_LEVEL = backup.KJTOKE_LEVEL;
            prog.KJTOKE_NEXTR = backup.KJTOKE_NEXTR;
            prog.KJTOKE_PASS = backup.KJTOKE_PASS;
            prog.KTOE_CRAM = backup.KTOE_CRAM;
            prog.KTOE_LEVEL = backup.KTOE_LEVEL;
            prog.KTOE_NEXTR = backup.KTOE_NEXTR;
            prog.KTOE_PASS = backup.KTOE_PASS;
            await DB.UpdateAsync(prog).ConfigureAwait(false);
        }

        /// <summary>
        /// The previous interval is truncated to whole minutes and cut to a tenth. Example: 600
        /// minutes between pass and next review gives a retry 60 minutes from now. An interval of
        /// zero or less gives 3 minutes.
        /// </summary>
        private static DateTime CalcIncorrectNextTime(DateTime lastPass, DateTime previousNextReview)
        {
            TimeSpan dif = previousNextReview - lastPass;
            int difMinutes = (int)dif.TotalMinutes;
            double minutesToAdd = difMinutes > 0 ? difMinutes / 10.0 : MinutesForFirstReview;
            return DateTime.Now.AddMinutes(minutesToAdd);
        }

        /// <summary>
        /// initialSeconds of zero or less means 3×60 = 180 seconds. This delay is used only when
        /// the direction is at level 0.
        /// </summary>
        private static async Task IncrementProgress(Prog prog, bool correct, bool eToK, int initialSeconds = -1)
        {
            int useInitialSeconds = initialSeconds > 0 ? initialSeconds : MinutesForFirstReview * 60;
            if (eToK)
            {
                if (prog.ETOK_LEVEL == 0)
                {
                    prog.ETOK_LEVEL = 1;
                    prog.ETOK_NEXTR = DateTime.Now.AddSeconds(useInitialSeconds);
                }
                else
                {
                    DateTime nextTime = correct
                        ? CalcNextTime(prog.ETOK_PASS, prog.ETOK_NEXTR)
                        : CalcIncorrectNextTime(prog.ETOK_PASS, prog.ETOK_NEXTR);
                    // When the new interval, measured from the old PASS, still counts as level 1,
                    // the later of the new and the existing NEXTR is kept. This stops an early
                    // short result from pulling an already scheduled review closer.
                    if (LevelForProgress(nextTime, prog.ETOK_PASS) == 1)
                    {
                        prog.ETOK_NEXTR = nextTime > prog.ETOK_NEXTR ? nextTime : prog.ETOK_NEXTR;
                    }
                    else
                    {
                        prog.ETOK_NEXTR = nextTime;
                    }

                    prog.ETOK_DIRTY = 1;
                }

                // PASS is set before the level is recomputed, so the level reflects the gap from
                // now to NEXTR. Example: NEXTR 90 minutes ahead gives level 3.
                prog.ETOK_PASS = DateTime.Now;
                prog.ETOK_LEVEL = LevelForProgress(prog.ETOK_NEXTR, prog.ETOK_PASS);
            }
            else
            {
                if (prog.KTOE_LEVEL == 0)
                {
                    prog.KTOE_LEVEL = 1;
                    prog.KTOE_NEXTR = DateTime.Now.AddSeconds(useInitialSeconds);
                }
                else
                {
                    DateTime nextTime = correct
                        ? CalcNextTime(prog.KTOE_PASS, prog.KTOE_NEXTR)
                        : CalcIncorrectNextTime(prog.KTOE_PASS, prog.KTOE_NEXTR);
                    // Same guard as the ETOK branch, but it is keyed on the current KTOE level
                    // rather than on the level of the new interval.
                    if (prog.KTOE_LEVEL == 1)
                    {
                        prog.KTOE_NEXTR = nextTime > prog.KTOE_NEXTR ? nextTime : prog.KTOE_NEXTR;
                    }
                    else
                    {
                        prog.KTOE_NEXTR = nextTime;
                    }
                }

                prog.KTOE_PASS = DateTime.Now;
                prog.KTOE_LEVEL = LevelForProgress(prog.KTOE_NEXTR, prog.KTOE_PASS);
                prog.KTOE_DIRTY = 1;
            }

            await DB.UpdateAsync(prog).ConfigureAwait(false);
        }

        /// <summary>
        /// Before the due time, the interval reuses the previously scheduled gap (NEXTR − lastPass)
        /// times the multiplier. At or after the due time, it is the elapsed time since lastPass ×
        /// 3 × the multiplier. Example: pass 10:00, due 11:00, correct at 12:00: 2 h × 3 = 6 h, so
        /// the next review falls between 18:00 and 19:30.
        /// </summary>
        private static DateTime CalcNextTime(DateTime lastPass, DateTime previousNextReview)
        {
            const int maxLevelMultiplier = 3;
            return DateTime.Now < previousNextReview
                ? DateTime.Now.AddTicks((long)((previousNextReview.Ticks - lastPass.Ticks) * GetRandomizerMultiplier()))
                : DateTime.Now.AddTicks((long)((DateTime.Now.Ticks - lastPass.Ticks) * maxLevelMultiplier *
                                               GetRandomizerMultiplier()));
        }

        /// <summary>
        /// Example: a gap of 1,500 minutes exceeds 1,440 and is within 2,160, so the level is 5.
        /// Any gap over 11,520 minutes (8 days) is level 10.
        /// </summary>
        public static int LevelForProgress(DateTime next, DateTime pass)
        {
            double diff = (next - pass).TotalMinutes;
            if (diff <= MinutesForLvl1)
                return 1;
            if (diff <= MinutesForLvl2)
                return 2;
            if (diff <= MinutesForLvl3)
                return 3;
            if (diff <= MinutesForLvl4)
                return 4;
            if (diff <= MinutesForLvl5)
                return 5;
            if (diff <= MinutesForLvl6)
                return 6;
            if (diff <= MinutesForLvl7)
                return 7;
            if (diff <= MinutesForLvl8)
                return 8;
            if (diff <= MinutesForLvl9)
                return 9;
            return diff > MinutesForLvl9 ? 10 : 0;
        }
    }
}
