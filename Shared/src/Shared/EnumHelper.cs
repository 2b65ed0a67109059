/*
 * Converts stored strings and integer indexes into enum values or display names, with a fallback
 * for anything that does not match.
 */
namespace Shared;

public static class EnumHelper
{
	/// <summary>
	/// Matching is case-sensitive, so "text" or any unknown name returns TEXT.
	/// </summary>
	public static SqliteColumnType SqliteColumnTypeFromString(string inString)
	{
		switch (inString)
		{
			case "TEXT":
				return SqliteColumnType.TEXT;
			case "BLOB":
				return SqliteColumnType.BLOB;
			case "REAL":
				return SqliteColumnType.REAL;
			case "INTEGER":
				return SqliteColumnType.INTEGER;
			case "UINT":
				return SqliteColumnType.UINT;
			case "FLOAT":
				return SqliteColumnType.FLOAT;
			case "NUMERIC":
				return SqliteColumnType.NUMERIC;
			default:
				return SqliteColumnType.TEXT;
		}
	}
	/// <summary>
	/// Indexes outside 0 to 2 fall back to Paywall, so 7 yields Paywall here while the string
	/// version below yields "NA".
	/// </summary>
	public static MonetizationStrat MonetizationStratFromInt(int monetizationTypeIndex)
	{
		switch (monetizationTypeIndex)
		{
			case 0:
				return MonetizationStrat.None;
			case 1:
				return MonetizationStrat.Paywall;
			case 2:
				return MonetizationStrat.Ads;
			default:
				return MonetizationStrat.Paywall;
		}
	}

	public static string MonetizationStratStringFromInt(int monetizationTypeIndex)
	{
		switch (monetizationTypeIndex)
		{
			case 0:
				return "None";
			case 1:
				return "Paywall";
			case 2:
				return "Ads";
			default:
				return "NA";
		}
	}
}
