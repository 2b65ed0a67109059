#if !SubK
using Shared.Model;
#endif

namespace Shared;

public class ActivityLogger
{
	private string currentPageSummary = "";
	private string currentQuizSummary = "";
	private string currentCommandSummary = "";

	public void LogPageSegue(string page, string details = "")
	{
		currentPageSummary = string.IsNullOrEmpty(details) ? page : $"{page} ({details})";
		currentQuizSummary = "";
		currentCommandSummary = "";
		OutputCurrentLog();
	}

	public void LogQuizLoad(string quiz, string details = "")
	{
		currentQuizSummary = string.IsNullOrEmpty(details) ? quiz : $"{quiz} ({details})";
		currentCommandSummary = "";
		OutputCurrentLog();
	}

	public void LogCommand(string command, string details = "")
	{
		currentCommandSummary = string.IsNullOrEmpty(details) ? command : $"{command} ({details})";
		OutputCurrentLog();
	}

	private void OutputCurrentLog()
	{
		Console.WriteLine("oooooooooooooooooooooooooooooooooooooooooooooooooooooo");
		Console.WriteLine("oooooooooooooooooooooooooooooooooooooooooooooooooooooo");
		Console.WriteLine(GetCurrentLogStatus());
		Console.WriteLine("oooooooooooooooooooooooooooooooooooooooooooooooooooooo");
		Console.WriteLine("oooooooooooooooooooooooooooooooooooooooooooooooooooooo");
	}

	public string GetCurrentLogStatus()
	{
		var connectingArrow1 = string.IsNullOrEmpty(currentQuizSummary) ? "" : " --> ";
		var connectingArrow2 = string.IsNullOrEmpty(currentCommandSummary) ? "" : " --> ";
		return $"{currentPageSummary}{connectingArrow1}{currentQuizSummary}{connectingArrow2}{currentCommandSummary}";
	}

	public string GetCurrentSettingsSummary()
	{
		var settings = Model.DB.GetSettings();

		var settingsSummary = "";

		if (Global.AppTypeString == "Korean")
		{
			settingsSummary += $"Audio: {settings.AUDIOSPEED}";
			settingsSummary += $"  Voice: {settings.VOICEGENDER}";
			settingsSummary += $"  EToK Format: {settings.HANGULETOKANSWERFORMAT}";
			settingsSummary += $"  KToE Format: {settings.HANGULKTOEANSWERFORMAT}";
			settingsSummary += $"  Hangul Questions: {settings.KANAQUESTIONCOUNT + 1}";
			settingsSummary += $"  Font: {settings.MAINFONT}";
		}

		return settingsSummary;
	}
}
