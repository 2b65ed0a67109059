/*
 * Moves per-character study progress from an older set of Hangul character records to a newer set,
 * then deletes the older records. The public entry point walks a fixed table of old-to-new
 * character pairs. For each pair it finds the old progress row in the caller's list by its
 * "k"-prefixed cloud id, loads the new character, gets or creates that character's progress row,
 * copies the stats across and saves it. The old rows are deleted by id only after every copy, so
 * each copy reads its values before any delete runs. It ends by asking the database layer to add
 * missing progress rows.
 */
using Shared.Model.SqlEntities;

namespace Shared.Model.Migrate
{
    public static class HangulProgMigration
    {
        /// <summary>
        /// The caller's loaded list of old rows is only read, never changed, so the later deletes
        /// do not affect the lookups. Each step is awaited in turn, so pairs are handled one at a
        /// time in table order.
        /// </summary>
        public static async Task ConvertOldToNewHangulProgs(List<Prog> oldProgs)
        {
            // 1) Convert the old progs to their new characters
            await GetProgFromOld(oldProgs, "모", "마");
            await GetProgFromOld(oldProgs, "보", "바");
            await GetProgFromOld(oldProgs, "쳐", "차");
            await GetProgFromOld(oldProgs, "텨", "타");
            await GetProgFromOld(oldProgs, "표", "파");
            await GetProgFromOld(oldProgs, "냐", "야");
            await GetProgFromOld(oldProgs, "져", "여");
            await GetProgFromOld(oldProgs, "캬", "카");
            await GetProgFromOld(oldProgs, "어", "더");
            await GetProgFromOld(oldProgs, "오", "고");
            await GetProgFromOld(oldProgs, "요", "교");
            await GetProgFromOld(oldProgs, "내", "애");
            await GetProgFromOld(oldProgs, "냬", "얘");
            await GetProgFromOld(oldProgs, "봐", "와");
            await GetProgFromOld(oldProgs, "봬", "왜");
            await GetProgFromOld(oldProgs, "뫼", "외");
            await GetProgFromOld(oldProgs, "끼", "까");
            await GetProgFromOld(oldProgs, "띠", "따");
            await GetProgFromOld(oldProgs, "빼", "빠");
            await GetProgFromOld(oldProgs, "쌔", "싸");
            await GetProgFromOld(oldProgs, "짜", "짜");
            await GetProgFromOld(oldProgs, "내", "대");
            await GetProgFromOld(oldProgs, "뫼", "회");
            await GetProgFromOld(oldProgs, "띠", "또");
            await GetProgFromOld(oldProgs, "끼", "깨");
            await GetProgFromOld(oldProgs, "에", "제");
            await GetProgFromOld(oldProgs, "뫼", "되");
            await GetProgFromOld(oldProgs, "띠", "때");
            await GetProgFromOld(oldProgs, "내", "해");
            await GetProgFromOld(oldProgs, "에", "데");
            await GetProgFromOld(oldProgs, "봐", "화");
            await GetProgFromOld(oldProgs, "내", "내");
            await GetProgFromOld(oldProgs, "빼", "쁘");

            await GetProgFromOld(oldProgs, "예", "계");
            await GetProgFromOld(oldProgs, "에", "체");
            await GetProgFromOld(oldProgs, "봐", "과");
            await GetProgFromOld(oldProgs, "에", "세");
            await GetProgFromOld(oldProgs, "뭐", "워");

            await GetProgFromOld(oldProgs, "궤", "웨");
            await GetProgFromOld(oldProgs, "귀", "위");
            await GetProgFromOld(oldProgs, "의", "의");
            await GetProgFromOld(oldProgs, "학", "각");
            await GetProgFromOld(oldProgs, "릮", "겪");
            await GetProgFromOld(oldProgs, "학", "속");
            await GetProgFromOld(oldProgs, "겈", "엌");
            await GetProgFromOld(oldProgs, "걷", "받");
            await GetProgFromOld(oldProgs, "킅", "같");
            await GetProgFromOld(oldProgs, "밋", "것");
            await GetProgFromOld(oldProgs, "듰", "있");
            await GetProgFromOld(oldProgs, "겋", "렇");
            await GetProgFromOld(oldProgs, "봊", "낮");
            await GetProgFromOld(oldProgs, "줓", "꽃");
            await GetProgFromOld(oldProgs, "큽", "집");
            await GetProgFromOld(oldProgs, "겊", "앞");
            await GetProgFromOld(oldProgs, "큽", "업");
            await GetProgFromOld(oldProgs, "겊", "높");
            await GetProgFromOld(oldProgs, "등", "생");
            await GetProgFromOld(oldProgs, "한", "문");
            await GetProgFromOld(oldProgs, "등", "중");
            await GetProgFromOld(oldProgs, "한", "년");
            await GetProgFromOld(oldProgs, "줌", "람");
            await GetProgFromOld(oldProgs, "볼", "말");
            await GetProgFromOld(oldProgs, "줌", "음");
            await GetProgFromOld(oldProgs, "볼", "살");


            // 2) At this point, any "old" Hangul prog chars that weren't converted have to go!



            await RemoveOldProg("갸");
            // Each removal is a separate statement, and a character with no row deletes nothing.
            // The list includes characters that never appear as a source above, such as "거", so
            // their old rows are dropped without being copied anywhere.
            await RemoveOldProg("거");
            await RemoveOldProg("걷");
            await RemoveOldProg("겈");
            await RemoveOldProg("겊");
            await RemoveOldProg("겋");
            await RemoveOldProg("구");
            await RemoveOldProg("궤");
            await RemoveOldProg("귀");
            await RemoveOldProg("끼");
            await RemoveOldProg("냐");
            await RemoveOldProg("냬");
            await RemoveOldProg("넢");
            await RemoveOldProg("넣");
            await RemoveOldProg("늬");
            await RemoveOldProg("댸");
            await RemoveOldProg("덛");
            await RemoveOldProg("덬");
            await RemoveOldProg("드");
            await RemoveOldProg("듰");
            await RemoveOldProg("등");
            await RemoveOldProg("띠");
            await RemoveOldProg("러");
            await RemoveOldProg("릮");
            await RemoveOldProg("릿");
            await RemoveOldProg("뫼");
            await RemoveOldProg("뭐");
            await RemoveOldProg("믺");
            await RemoveOldProg("밋");
            await RemoveOldProg("볼");
            await RemoveOldProg("봊");
            await RemoveOldProg("봐");
            await RemoveOldProg("봬");
            await RemoveOldProg("빼");
            await RemoveOldProg("뽀");
            await RemoveOldProg("서");
            await RemoveOldProg("솔");
            await RemoveOldProg("솢");
            await RemoveOldProg("쉐");
            await RemoveOldProg("쉬");
            await RemoveOldProg("시");
            await RemoveOldProg("쌔");
            await RemoveOldProg("쏘");
            await RemoveOldProg("읐");
            await RemoveOldProg("응");
            await RemoveOldProg("작");
            await RemoveOldProg("잔");
            await RemoveOldProg("쟈");
            await RemoveOldProg("져");
            await RemoveOldProg("조");
            await RemoveOldProg("줌");
            await RemoveOldProg("줓");
            await RemoveOldProg("째");
            await RemoveOldProg("쪼");
            await RemoveOldProg("찌");
            await RemoveOldProg("쳐");
            await RemoveOldProg("춤");
            await RemoveOldProg("춫");
            await RemoveOldProg("캬");
            await RemoveOldProg("켜");
            await RemoveOldProg("콰");
            await RemoveOldProg("쾌");
            await RemoveOldProg("쿄");
            await RemoveOldProg("큐");
            await RemoveOldProg("큽");
            await RemoveOldProg("킅");
            await RemoveOldProg("텨");
            await RemoveOldProg("퇴");
            await RemoveOldProg("퉈");
            await RemoveOldProg("튜");
            await RemoveOldProg("틉");
            await RemoveOldProg("틑");
            await RemoveOldProg("틔");
            await RemoveOldProg("페");
            await RemoveOldProg("폐");
            await RemoveOldProg("표");
            await RemoveOldProg("퓨");
            await RemoveOldProg("학");
            await RemoveOldProg("한");
            await RemoveOldProg("효");
            await RemoveOldProg("희");
            await RemoveOldProg("히");


            // At this point, add any missing Progs
            await DB.AddMissingProgs().ConfigureAwait(false);
        }

        /// <summary>
        /// Copies one old character's progress onto one new character. It is a silent no-op when
        /// the old row is not in the list or the new character is not found, so a missing pair
        /// neither throws nor creates a progress row.
        /// </summary>
        private static async Task GetProgFromOld(List<Prog> oldProgs, string oldUnid, string newUnid)
        {
            // Old rows are keyed by the character with a "k" prefix, so "모" is looked up as "k모".
            // If the list holds duplicates, only the first match is used.
            var existingOldProg = oldProgs.FirstOrDefault(o => o.CLOUDUNID == "k" + oldUnid);

            if (existingOldProg != null)
            {
                // This lookup uses the bare character without the prefix. A null result means the
                // new character is not in the database, and the pair is skipped.
                var k = await DB.GetKana(newUnid);

                if (k != null)
                {
                    // Get-or-add gives the new character a progress row even if it had none. The
                    // copy then overwrites whatever stats an existing row held.
                    var existingNewProg = await ProgressModel.GetOrAddProgForK(k);
                    await CopyOldProgValuesToNew(existingOldProg, existingNewProg);
                }
            }
        }

        private static async Task RemoveOldProg(string oldProgUnid)
        {
            // Builds the same "k"-prefixed id used for the lookup, so removing "갸" targets
            // CLOUDUNID 'k갸'.
            await DB.ExecuteAsync("DELETE FROM PROG WHERE CLOUDUNID = 'k" + oldProgUnid + "'");
        }

        // Copies the review and level stats from the old prog for a character to a new one.
        private static async Task CopyOldProgValuesToNew(Prog oldProg, Prog newProg)
        {
            // GetProgFromOld already checks the old row, but it does not check the result of
            // GetOrAddProgForK. This guard is therefore what stops a null new row from being
            // written.
            if (oldProg == null || newProg == null)
            {
                return;
            }

            // Every field is overwritten, not merged. Any earlier progress on the new row is lost,
            // and several new characters fed by one old character end up with identical values.
            newProg.NEEDSR = oldProg.NEEDSR;
            newProg.LEARNED = oldProg.LEARNED;

            newProg.ORDR = oldProg.ORDR;
            newProg.TEMPR = oldProg.TEMPR;

            // The ETOK, GRAM and KTOE groups are copied field for field. GRAM has no DIRTY field
            // here, so only ETOK and KTOE carry a dirty flag across.
            newProg.ETOK_CRAM = oldProg.ETOK_CRAM;
            newProg.ETOK_PASS = oldProg.ETOK_PASS;
            newProg.ETOK_DIRTY = oldProg.ETOK_DIRTY;
            newProg.ETOK_LEVEL = oldProg.ETOK_LEVEL;
            newProg.ETOK_NEXTR = oldProg.ETOK_NEXTR;

            newProg.GRAM_CRAM = oldProg.GRAM_CRAM;
            newProg.GRAM_PASS = oldProg.GRAM_PASS;
            newProg.GRAM_LEVEL = oldProg.GRAM_LEVEL;
            newProg.GRAM_NEXTR = oldProg.GRAM_NEXTR;

            newProg.KTOE_CRAM = oldProg.KTOE_CRAM;
            newProg.KTOE_PASS = oldProg.KTOE_PASS;
            newProg.KTOE_DIRTY = oldProg.KTOE_DIRTY;
            newProg.KTOE_LEVEL = oldProg.KTOE_LEVEL;
            newProg.KTOE_NEXTR = oldProg.KTOE_NEXTR;

            // The old modification time is kept rather than replaced with the current time. The
            // sync flag is cleared so that the rewritten row counts as not yet synced with the
            // cloud.
            newProg.LASTMODIFIED = oldProg.LASTMODIFIED;
            newProg.SYNCEDWITHCLOUD = false;

            newProg.WRITINGAVAILABLE = oldProg.WRITINGAVAILABLE;

            // Persists the updated row. Without this call, the copied values would exist only on
            // the in-memory object.
            await DB.UpdateAsync(newProg);
        }

    }
}
