/*
 * Sorts syllable records by a fixed list and writes jamo spellings back to the database. The order
 * comes from FirstGroup through HangulInOrder. The write looks the record up by syllable and then
 * updates the row with the matching PK.
 */
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Helpers;

public static class HangulHelper
{    
	/// <summary>
	/// IndexOf returns -1 for syllables not in the list, so those sort ahead of all listed ones and
	/// keep their input order, since OrderBy is stable.
	/// </summary>
	public static List<K> OrderHangul(List<K> ks)
	{
		List<string> orderedList = HangulInOrder();

		return ks.OrderBy((o)=> orderedList.IndexOf(o.J)).ToList();
	}

	private static List<string> HangulInOrder()
	{
		List<string> returnList = new List<string>();
		returnList.AddRange(FirstGroup());
		return returnList;
	}

	public static List<string> FirstGroup()
	{
		return new List<string> 
			{
				"이", "니", "기", "아", "나", "가", "하", "다", "히", "사",
				"시", "리", "지", "자", "라", "어", "거", "서", "러", "으",
				"그", "르", "드", "오", "모", "보", "조", "우", "부", "두",
				"구", "냐", "갸", "쟈", "캬", "져", "쳐", "켜", "텨",
				"요", "쿄", "효", "표", "유", "퓨", "튜", "큐", "한", "학",
				"잔", "작", "겈", "걷", "덬", "덛", "릮", "릿", "믺", "밋",
				"봊", "볼", "솢", "솔", "줓", "줌", "춫", "춤", "킅", "큽",
				"틑", "틉", "겋", "겊", "넣", "넢", "듰", "등", "읐", "응",
				"내", "냬", "대", "댸", "에", "예", "페", "폐", "봐", "봬",
				"콰", "쾌", "뫼", "뭐", "퇴", "퉈", "궤", "귀", "쉐", "쉬",
				"의", "늬", "틔", "희", "끼", "띠", "까", "따", "빼", "쌔",
				"뽀", "쏘", "짜", "째", "쪼", "찌"
			};
	}

	public static async Task AddSubCharsToKana(string kana, string subChars)
	{
		K useK = await DB.GetKana(kana).ConfigureAwait(false);
		// Single quotes are doubled inside the literal, and a null subChars writes ''.
		await DB.ExecuteAsync($"UPDATE K SET SUBCHARS = '{subChars?.Replace("'", "''")}' WHERE PK = {useK.PK}").ConfigureAwait(false);
	}

}
