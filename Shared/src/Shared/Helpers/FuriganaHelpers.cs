/*
 * Parses and strips furigana markup, in which a kanji run is followed by its reading in square
 * brackets. GetFuriganaData splits such text into FuriganaData segments, each with kanji, reading
 * and a color taken from inline color markers. The other methods keep only the kanji form or only
 * the kana form, or replace the bracket characters. Kana detection is left to KanaHelper.IsKana,
 * and any character it rejects counts as kanji.
 */
namespace Shared.Helpers;

public static class FuriganaHelper 
{
	/// <summary>
	/// Walks the string once, holding kanji in kanjiHold and kana or bracketed readings in
	/// kanaHold, and emits a segment at each close bracket and at each kanji/kana boundary. For
	/// 漢字[かんじ]です it emits (漢字, かんじ) at the close bracket and ("", です) after the loop. An
	/// unbracketed kanji run gets the reading "!!!", so 本を gives (本, !!!) and then ("", を).
	/// </summary>
	public static List<FuriganaData> GetFuriganaData(string inString, Color baseColor)
	{
		List<FuriganaData> returnList = new List<FuriganaData>();
		// Seeded from the first character so that a string opening with kanji does not first emit
		// an empty segment.
		bool lastWasKanji = inString.Length > 0 && !KanaHelper.IsKana(inString[0]);
		bool capturingFuriganaKana = false;
		string kanjiHold = "";
		string kanaHold = "";
		string thisColorMarker = "";
		Color currentColor = baseColor;
		bool lastWasCloseFuriganaBracket = false;
		inString.ToArray().ToList().ForEach((o) =>
		{
			if (FormattedStringHelper.IsColorStartMarker(o.ToString()))
			{
				thisColorMarker = o.ToString();
				return;
			}
			// A color set here applies to the next segment only, because every emit resets
			// currentColor to baseColor.
			if (thisColorMarker != "" &&  FormattedStringHelper.GetEndChar(thisColorMarker) == o.ToString())
			{
				currentColor = FormattedStringHelper.GetColor(thisColorMarker,  Colors.Transparent);
				return;
			}
			if (o=='[')
			{
				capturingFuriganaKana = true;
				return;
			}
			if (o == ']')
			{
				returnList.Add(new FuriganaData(kanjiHold, kanaHold, currentColor));
				currentColor = baseColor;
				kanjiHold = "";
				kanaHold = "";
				capturingFuriganaKana = false;
				lastWasCloseFuriganaBracket = true;
				return;
			}
			if (capturingFuriganaKana)
			{
				kanaHold += o;
				return;
			}
			bool isKanji = ! KanaHelper.IsKana(o);
			if (!(lastWasKanji) && isKanji)
			{
				returnList.Add(new FuriganaData("", kanaHold, currentColor));
				currentColor = baseColor;
				kanaHold = "";
			}
			if (lastWasKanji && ! isKanji && ! lastWasCloseFuriganaBracket)
			{
				returnList.Add(new FuriganaData(kanjiHold, "!!!", currentColor));
				currentColor = baseColor;
				kanjiHold = "";
			}
			if (isKanji)
			{
				kanjiHold += o;
			}
			if ( ! isKanji)
			{
				kanaHold += o;
			}
			lastWasKanji = isKanji;
			lastWasCloseFuriganaBracket = false;
		});
		if ( ! string.IsNullOrEmpty(kanjiHold))
		{
			if (string.IsNullOrEmpty(kanaHold))
			{
				kanaHold = "!!!";
			}
			returnList.Add(new FuriganaData(kanjiHold, kanaHold, currentColor));
			currentColor = baseColor;
		}
		else if ( ! string.IsNullOrEmpty(kanaHold))
		{
			returnList.Add(new FuriganaData("", kanaHold, currentColor));
			currentColor = baseColor;
		}
		return returnList;
	}

	/// <summary>
	/// Returns "" when IsKana accepts every character. Otherwise it drops the text between any
	/// opener and closer of the five bracket kinds, so 漢字[かんじ]です gives 漢字です. Brackets are not
	/// paired by kind or counted.
	/// </summary>
	public static string KanjiFromFuriganaString(string inStrings)
	{
		bool hasKanji = false;
		inStrings.ToArray().ToList().ForEach((o) =>
		{
			if (! KanaHelper.IsKana(o))
			{
				hasKanji = true;
			}
		});
		if ( ! hasKanji)
		{
			return "";
		}
		string returnString = "";
		bool adding = true;
		inStrings.ToArray().ToList().ForEach((o) =>
		{
			string s = o.ToString();
			if (s == "[" || s == "<" || s == "＜" || s == "「" || s == "(")
			{
				adding = false;
				return;
			}
			if (s == "]" || s == ">" || s == "＞" || s == "」" || s == ")")
			{
				adding = true;
				return;
			}
			if (adding)
			{
				returnString += s;
			}
		});
		return returnString;
	}

	public static string StandardizeFuriganaMarkers(string inString)
	{
		inString = inString.Replace("[", "ñ").Replace("]", "ñ").Replace("<", "ñ").Replace(">", "ñ").Replace("＜", "ñ").Replace("＞", "ñ").Replace("(", "ñ").Replace(")", "ñ").Replace("「", "ñ").Replace("」", "ñ");
		return inString;
	}

	/// <summary>
	/// Removes only the bracket characters, so 漢字[かんじ] becomes 漢字かんじ before StringWithoutKanjis is
	/// applied.
	/// </summary>
	public static string KanaFromFuriganaString(string inString)
	{
		inString = inString.Replace("[", "").Replace("]", "").Replace("<", "").Replace(">", "").Replace("＜", "").Replace("＞", "").Replace("(", "").Replace(")", "").Replace("「", "").Replace("」", "");
		return KanaHelper.StringWithoutKanjis(inString);
	}

	/// <summary>
	/// Keeps brackets as ¡ and ¿ and drops every character IsKana rejects.
	/// </summary>
	public static string KanaShowWithBrackets(string inString)
	{
		string returnString = "";
		inString.ToArray().ToList().ForEach((o) =>
		{
			if (o == '[')
			{
				returnString += "¡";
				return;
			}
			if (o == ']')
			{
				returnString += "¿";
				return;
			}
			if (KanaHelper.IsKana(o))
			{
				returnString += o;
			}
		});
		return returnString;
	}	
}
