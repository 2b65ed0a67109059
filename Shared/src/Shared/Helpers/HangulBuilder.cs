/*
 * Converts between Korean syllable blocks and the jamo sequences that spell them. Both static
 * lookups scan a built-in table first and then fall back to a blocking query through DB. They
 * return an empty string when neither source has a match. A HangulBuilder instance collects jamo
 * one at a time and, after each addition, looks up the syllable for the whole sequence so far, so
 * the block can be shown as it forms.
 */
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Helpers
{
	/// <summary>
	/// Pairs one syllable with its jamo spelling; lookups compare either field by ordinal string
	/// equality.
	/// </summary>
	public class CharsForSyllable
	{
		/// <summary>
		/// A precomposed block, or a lone consonant for the single-jamo entries.
		/// </summary>
		public string Syllable;
		/// <summary>
		/// Concatenated jamo, always matched against the whole input and never as a prefix.
		/// </summary>
		public string Chars;
		public CharsForSyllable(string syllable, string chars )
		{
			Syllable = syllable;
			Chars = chars;
		}
	}

	public class HangulBuilder
	{
        /// <summary>
        /// Holds every jamo passed to AddChar since construction. Nothing in this class clears it,
        /// so starting a fresh syllable means creating a new instance.
        /// </summary>
        private string inputChars = "";

        public HangulBuilder()
		{
		}

		/// <summary>
		/// Appends the character and looks up the full buffer. Typing ㅂ gives ㅂ, then ㅗ gives 보,
		/// then ㅏ gives 봐, all from the table. If neither the table nor the database matches, the
		/// result is "", but the characters stay in the buffer and are part of every later lookup.
		/// </summary>
		public string AddChar(string inChar)
		{
			inputChars += inChar;
			return SyllableForChars(inputChars);
		}


		/// <summary>
		/// Matches the whole jamo string exactly, and a table hit skips the database call entirely.
		/// </summary>
		public static string SyllableForChars(string chars)
		{
			CharsForSyllable csfs = syllableChars.Where(o => o.Chars == chars).FirstOrDefault();
			if(csfs != null)
			{
				return csfs.Syllable;
			}
            // GetAwaiter().GetResult() blocks the calling thread until the query finishes and
            // rethrows any exception from the query directly, without wrapping it in an
            // AggregateException.
            K k = DB.GetKanaBySubChars(chars).GetAwaiter().GetResult();
            if (k != null)
            {
                return k.J;
            }
            // An empty string, not null, means no match.
            return "";
        }

		/// <summary>
		/// Works in the opposite direction to SyllableForChars: it matches the syllable exactly in
		/// the table first, then uses the database record's SUBCHARS value, and otherwise returns
		/// "". For 쉬 the table gives ㅅㅜㅣ, spelling the compound vowel as two basic vowels.
		/// </summary>
		public static string CharsForSyllable(string syllable)
		{
            CharsForSyllable csfs = syllableChars.Where(o => o.Syllable == syllable).FirstOrDefault();
            if (csfs != null)
            {
                return csfs.Chars;
            }
            K k = DB.GetKana(syllable).GetAwaiter().GetResult();
            if (k != null)
            {
                return k.SUBCHARS;
            }
            return "";

        }

        /// <summary>
        /// Both lookups scan this list in order, and where a key repeats the first entry wins. The
        /// repeated entries have identical values, so results do not depend on which one is found.
        /// Each bare consonant maps to itself, so AddChar can return the consonant alone before a
        /// vowel arrives. Chars hold the initial, medial and optional final jamo in that order,
        /// with compound vowels split in two, as 봐 is ㅂㅗㅏ. A compound vowel typed as a single jamo
        /// matches nothing here, so the lookup goes to the database.
        /// </summary>
        private static List<CharsForSyllable> syllableChars = new List<CharsForSyllable>()
        {
			new CharsForSyllable("ㄱ", "ㄱ"),
			new CharsForSyllable("가", "ㄱㅏ"),
            new CharsForSyllable("갸", "ㄱㅑ"),
            new CharsForSyllable("거", "ㄱㅓ"),
            new CharsForSyllable("구", "ㄱㅜ"),
            new CharsForSyllable("그", "ㄱㅡ"),
            new CharsForSyllable("기", "ㄱㅣ"),
            new CharsForSyllable("ㄲ", "ㄲ"),
            new CharsForSyllable("까", "ㄲㅏ"),
            new CharsForSyllable("끼", "ㄲㅣ"),
            new CharsForSyllable("ㄴ", "ㄴ"),
            new CharsForSyllable("나", "ㄴㅏ"),
            new CharsForSyllable("내", "ㄴㅐ"),
            new CharsForSyllable("냐", "ㄴㅑ"),
            new CharsForSyllable("냬", "ㄴㅒ"),
            new CharsForSyllable("니", "ㄴㅣ"),
            new CharsForSyllable("ㄷ", "ㄷ"),
            new CharsForSyllable("다", "ㄷㅏ"),
            new CharsForSyllable("대", "ㄷㅐ"),
            new CharsForSyllable("댸", "ㄷㅒ"),
            new CharsForSyllable("두", "ㄷㅜ"),
            new CharsForSyllable("드", "ㄷㅡ"),
            new CharsForSyllable("ㄸ", "ㄸ"),
            new CharsForSyllable("따", "ㄸㅏ"),
            new CharsForSyllable("띠", "ㄸㅣ"),
            new CharsForSyllable("ㄹ", "ㄹ"),
            new CharsForSyllable("라", "ㄹㅏ"),
            new CharsForSyllable("러", "ㄹㅓ"),
            new CharsForSyllable("르", "ㄹㅡ"),
            new CharsForSyllable("리", "ㄹㅣ"),
            new CharsForSyllable("ㅁ", "ㅁ"),
            new CharsForSyllable("모", "ㅁㅗ"),
            new CharsForSyllable("ㅂ", "ㅂ"),
            new CharsForSyllable("보", "ㅂㅗ"),
            new CharsForSyllable("부", "ㅂㅜ"),
            new CharsForSyllable("ㅃ", "ㅃ"),
            new CharsForSyllable("빼", "ㅃㅐ"),
            new CharsForSyllable("뽀", "ㅃㅗ"),
            new CharsForSyllable("ㅅ", "ㅅ"),
            new CharsForSyllable("사", "ㅅㅏ"),
            new CharsForSyllable("서", "ㅅㅓ"),
            new CharsForSyllable("시", "ㅅㅣ"),
            new CharsForSyllable("ㅆ", "ㅆ"),
            new CharsForSyllable("쌔", "ㅆㅐ"),
            new CharsForSyllable("쏘", "ㅆㅗ"),
            new CharsForSyllable("ㅇ", "ㅇ"),
            new CharsForSyllable("아", "ㅇㅏ"),
            new CharsForSyllable("어", "ㅇㅓ"),
            new CharsForSyllable("에", "ㅇㅔ"),
            new CharsForSyllable("예", "ㅇㅖ"),
            new CharsForSyllable("오", "ㅇㅗ"),
            new CharsForSyllable("요", "ㅇㅛ"),
            new CharsForSyllable("우", "ㅇㅜ"),
            new CharsForSyllable("유", "ㅇㅠ"),
            new CharsForSyllable("으", "ㅇㅡ"),
            new CharsForSyllable("이", "ㅇㅣ"),
            new CharsForSyllable("ㅈ", "ㅈ"),
            new CharsForSyllable("자", "ㅈㅏ"),
            new CharsForSyllable("쟈", "ㅈㅑ"),
            new CharsForSyllable("져", "ㅈㅕ"),
            new CharsForSyllable("조", "ㅈㅗ"),
            new CharsForSyllable("지", "ㅈㅣ"),
            new CharsForSyllable("ㅉ", "ㅉ"),
            new CharsForSyllable("짜", "ㅉㅏ"),
            new CharsForSyllable("째", "ㅉㅐ"),
            new CharsForSyllable("쪼", "ㅉㅗ"),
            new CharsForSyllable("찌", "ㅉㅣ"),
            new CharsForSyllable("ㅊ", "ㅊ"),
            new CharsForSyllable("쳐", "ㅊㅕ"),
            new CharsForSyllable("ㅋ", "ㅋ"),
            new CharsForSyllable("캬", "ㅋㅑ"),
            new CharsForSyllable("켜", "ㅋㅕ"),
            new CharsForSyllable("쿄", "ㅋㅛ"),
            new CharsForSyllable("큐", "ㅋㅠ"),
            new CharsForSyllable("ㅌ", "ㅌ"),
            new CharsForSyllable("텨", "ㅌㅕ"),
            new CharsForSyllable("튜", "ㅌㅠ"),
            new CharsForSyllable("ㅍ", "ㅍ"),
            new CharsForSyllable("페", "ㅍㅔ"),
            new CharsForSyllable("폐", "ㅍㅖ"),
            new CharsForSyllable("표", "ㅍㅛ"),
            new CharsForSyllable("퓨", "ㅍㅠ"),
            new CharsForSyllable("ㅎ", "ㅎ"),
            new CharsForSyllable("하", "ㅎㅏ"),
            new CharsForSyllable("효", "ㅎㅛ"),
            new CharsForSyllable("히", "ㅎㅣ"),
            new CharsForSyllable("ㅎ", "ㅎ"),
            new CharsForSyllable("ㅈ", "ㅈ" ),
            new CharsForSyllable("ㄷ", "ㄷ" ),
            new CharsForSyllable("ㄱ", "ㄱ" ),
            new CharsForSyllable("ㅁ", "ㅁ" ),
            new CharsForSyllable("ㄹ", "ㄹ"),
            new CharsForSyllable("ㅂ", "ㅂ" ),
            new CharsForSyllable("ㅅ", "ㅅ" ),
            new CharsForSyllable("ㅊ", "ㅊ" ),
            new CharsForSyllable("ㅌ", "ㅌ" ),
            new CharsForSyllable("ㅋ", "ㅋ" ),
            new CharsForSyllable("ㄴ", "ㄴ" ),
            new CharsForSyllable("ㅇ", "ㅇ" ),
            new CharsForSyllable("하", "ㅎㅏ" ),
            new CharsForSyllable("자", "ㅈㅏ" ),
            new CharsForSyllable("더", "ㄷㅓ" ),
            new CharsForSyllable("거", "ㄱㅓ" ),
            new CharsForSyllable("미", "ㅁㅣ" ),
            new CharsForSyllable("리", "ㄹㅣ" ),
            new CharsForSyllable("보", "ㅂㅗ" ),
            new CharsForSyllable("소", "ㅅㅗ" ),
            new CharsForSyllable("주", "ㅈㅜ" ),
            new CharsForSyllable("추", "ㅊㅜ" ),
            new CharsForSyllable("트", "ㅌㅡ" ),
            new CharsForSyllable("크", "ㅋㅡ" ),
            new CharsForSyllable("너", "ㄴㅓ" ),
            new CharsForSyllable("드", "ㄷㅡ" ),
            new CharsForSyllable("으", "ㅇㅡ" ),
            new CharsForSyllable("코", "ㅋㅗ" ),
            new CharsForSyllable("투", "ㅌㅜ" ),
            new CharsForSyllable("토", "ㅌㅗ" ),
            new CharsForSyllable("모", "ㅁㅗ" ),
            new CharsForSyllable("무", "ㅁㅜ" ),
            new CharsForSyllable("수", "ㅅㅜ" ),
            new CharsForSyllable("구", "ㄱㅜ" ),
            new CharsForSyllable("흐", "ㅎㅡ" ),
            new CharsForSyllable("느", "ㄴㅡ" ),
            new CharsForSyllable("한", "ㅎㅏㄴ"),
            new CharsForSyllable("학", "ㅎㅏㄱ"),
            new CharsForSyllable("작", "ㅈㅏㄱ" ),
            new CharsForSyllable("잔", "ㅈㅏㄴ"),
            new CharsForSyllable("덛", "ㄷㅓㄷ"),
            new CharsForSyllable("걷", "ㄱㅓㄷ"),
            new CharsForSyllable("덬", "ㄷㅓㅋ"),
            new CharsForSyllable("겈", "ㄱㅓㅋ"),
            new CharsForSyllable("밋", "ㅁㅣㅅ"),
            new CharsForSyllable("릿", "ㄹㅣㅅ"),
            new CharsForSyllable("믺", "ㅁㅣㄲ"),
            new CharsForSyllable("릮", "ㄹㅣㄲ"),
            new CharsForSyllable("봊", "ㅂㅗㅈ"),
            new CharsForSyllable("볼", "ㅂㅗㄹ"),
            new CharsForSyllable("솔", "ㅅㅗㄹ"),
            new CharsForSyllable("솢", "ㅅㅗㅈ"),
            new CharsForSyllable("줓", "ㅈㅜㅊ"),
            new CharsForSyllable("줌", "ㅈㅜㅁ"),
            new CharsForSyllable("춤", "ㅊㅜㅁ"),
            new CharsForSyllable("춫", "ㅊㅜㅊ"),
            new CharsForSyllable("틉", "ㅌㅡㅂ"),
            new CharsForSyllable("틑", "ㅌㅡㅌ"),
            new CharsForSyllable("킅", "ㅋㅡㅌ"),
            new CharsForSyllable("큽", "ㅋㅡㅂ"),
            new CharsForSyllable("겋", "ㄱㅓㅎ"),
            new CharsForSyllable("겊", "ㄱㅓㅍ"),
            new CharsForSyllable("넢", "ㄴㅓㅍ"),
            new CharsForSyllable("넣", "ㄴㅓㅎ"),
            new CharsForSyllable("듰", "ㄷㅡㅆ"),
            new CharsForSyllable("등", "ㄷㅡㅇ"),
            new CharsForSyllable("응", "ㅇㅡㅇ"),
            new CharsForSyllable("읐", "ㅇㅡㅆ"),
            new CharsForSyllable("봐", "ㅂㅗㅏ"),
            new CharsForSyllable("쾌", "ㅋㅗㅐ"),
            new CharsForSyllable("콰", "ㅋㅗㅏ"),
            new CharsForSyllable("봬", "ㅂㅗㅐ"),
            new CharsForSyllable("퉈", "ㅌㅜㅓ"),
            new CharsForSyllable("퇴", "ㅌㅗㅣ"),
            new CharsForSyllable("뫼", "ㅁㅗㅣ"),
            new CharsForSyllable("뭐", "ㅁㅜㅓ"),
            new CharsForSyllable("쉬", "ㅅㅜㅣ"),
            new CharsForSyllable("궤", "ㄱㅜㅔ"),
            new CharsForSyllable("귀", "ㄱㅜㅣ"),
            new CharsForSyllable("쉐", "ㅅㅜㅔ"),
            new CharsForSyllable("틔", "ㅌㅡㅣ"),
            new CharsForSyllable("희", "ㅎㅡㅣ"),
            new CharsForSyllable("의", "ㅇㅡㅣ"),
            new CharsForSyllable("늬", "ㄴㅡㅣ"),
            new CharsForSyllable("오", "ㅇㅗ"),
            new CharsForSyllable("호", "ㅎㅗ"),
            new CharsForSyllable("도", "ㄷㅗ"),
            new CharsForSyllable("고", "ㄱㅗ"),
            new CharsForSyllable("우", "ㅇㅜ"),
            new CharsForSyllable("가", "ㄱㅏ"),
            new CharsForSyllable("겨", "ㄱㅕ"),
            new CharsForSyllable("다", "ㄷㅏ"),
            new CharsForSyllable("바", "ㅂㅏ"),
            new CharsForSyllable("거", "ㄱㅓ"),
            new CharsForSyllable("이", "ㅇㅣ"),
            new CharsForSyllable("로", "ㄹㅗ"),
            new CharsForSyllable("나", "ㄴㅏ"),
            new CharsForSyllable("꼬", "ㄲㅗ"),
            new CharsForSyllable("지", "ㅈㅣ"),
            new CharsForSyllable("아", "ㅇㅏ"),
            new CharsForSyllable("어", "ㅇㅓ"),
            new CharsForSyllable("노", "ㄴㅗ"),
            new CharsForSyllable("새", "ㅅㅐ"),
            new CharsForSyllable("무", "ㅁㅜ"),
            new CharsForSyllable("주", "ㅈㅜ"),
            new CharsForSyllable("녀", "ㄴㅕ"),
            new CharsForSyllable("라", "ㄹㅏ"),
            new CharsForSyllable("마", "ㅁㅏ"),
            new CharsForSyllable("으", "ㅇㅡ"),
            new CharsForSyllable("사", "ㅅㅏ"),
		};
	}

}
