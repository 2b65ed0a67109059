namespace Shared;

public static class StringExtensions
{
	/// <summary>
	/// This removes every occurrence, not just the first. string.Replace throws if withoutString is
	/// empty.
	/// </summary>
	public static string Without(this string str, string withoutString)
	{
		return str.Replace(withoutString, "");
	}

	/// <summary>
	/// Needed because Korean are SQL characters are written over two characters in C# but on character in a nicer font in Sql
	/// </summary>
	public static int TrueLength(this string str)
	{
		// Counts text elements, not chars. A surrogate pair, or a base char with a combining mark,
		// counts as 1.
		var si = new System.Globalization.StringInfo(str);
		return si.LengthInTextElements;
	}

	public static string TrueSubString(this string str, int startInt)
	{
		// Returns "" instead of throwing when startInt is at or past the end. A negative startInt
		// still throws from StringInfo.
		if (startInt >= str.TrueLength())
		{
			return "";
		}

		var si = new System.Globalization.StringInfo(str);
		return si.SubstringByTextElements(startInt);
	}

	public static string TrueSubString(this string str, int startInt, int length)
	{
		if (startInt >= str.TrueLength())
		{
			return "";
		}

		var si = new System.Globalization.StringInfo(str);
		// The length is clamped to the elements that remain: with 5 elements, start 3 and length
		// 10, this returns 2 elements.
		return si.SubstringByTextElements(startInt, System.Math.Min(length, si.LengthInTextElements - startInt));
	}
}
