using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.PlatformSpecificInterfaces;
using SharedClasses;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Handlers;
#if !SubK
using Plugin.InAppBilling;
#endif
using System.Runtime.ExceptionServices;
using System.Diagnostics;
using Microsoft.Maui.Devices;
using Shared.Pages;
using System;
using Shared.Server;
using Shared.Pages.AppSpecific.Kanji;
using System.Collections.Generic;
using Shared.Helpers;
using Shared.Handlers;
using Microsoft.Maui.Controls;
#if AndroidBuild
using Android.Views;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Graphics;
using Android.Content;
using Android.OS;
using Android.Content.Res;
#endif

namespace Shared;

public class Global
{
	public static bool AutoRestorePurchases { get { return true; } }

	public static bool SyncData { get { return true; } }

	public static bool AllowAds { get { return false; } }

	public static bool ShowAdAnyway { get { return false; } }

	public static bool ShowSingleLevelPurchaseButton { get { return !IsKorean; } } //On Kanji, it could have the korean data mid test although I don't currently allow it to be removed, so they need a way to remove manually right now

	public static bool LogLessonCompletions { get { return false; } }

	public static bool LogAllPurchaseSteps { get { return false; } } // Logs too many steps, it's your browser trail as your app runs, this is pretty granular and should be reserved for debugging specific problems

	public static bool LogPurchaseCompleteOrFail { get { return true; } }

	public static bool LogFirstLoadToPurchPath { get { return true; } }

	public static bool LogIncorrectWritingViewStrokes { get { return true; } }

	public static bool UseLocalDB { get { return false; } } // local testing used to require 5001 + development secure url, now fixed so that this is no longer useful

	public static MonetizationStrat MonetizationStrat;

	public static List<W> AllWords { get; set; }

	public static KanjiWordHelper KanjiWordHelper = new KanjiWordHelper();

	public static Global Singleton;
	public static bool UseKataPronunciations = false; //!used to put and ignore ga for the as;
	public static bool UseColorfullDailyGoalScheme = false;

	private string lastStrokeErrorChar = "";

	private int strokeErrorCount;

	public event EventHandler StrokeReminderShouldBeShownEvent;

	public static event EventHandler<EventArgs> FontChanged;
	public static event EventHandler<EventArgs> ColorSchemeChanged;


	public Build Build;
	public AppType AppType;
	public static string AppId;
	public static string AppTypeString;
	public static string LastServerUpdateNumber = "NA";
	public IAudioPlayer AudioPlayerOnSingleton;
	public IRateMeWrapper AndroidRateMeWrapper;

	public static bool IsDebug;

	public static int ColorScheme; // 0 = Dark, 1 = Light

	public static List<JishoEntry> jishos = new List<JishoEntry>();

	public static List<JishoEntry> jishosWithFreq = new List<JishoEntry>();


	public static ActivityLogger ActivityLogger = new ActivityLogger();

	public static LessonSelectPageViewModel LessonSelectPageViewModel;

	private static LevelSelectPage levelSelectPage;

	private static zSpanVerbHelper.Conjer conjer;

	private static bool conjerLoaded;

	public Global(AppType appType, string dbPath)
	{
		if (Singleton == null)
		{
			Singleton = this;
		}

		AppType = appType;
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-US"); // fixes crash on Sub for release build that uses localization to determine where double is, in difficult to find part of db initialization

		AppType = appType;

		SetBuild();
		SetAppId();
		SetAppTypeString();

		DB.Initialize(dbPath);

		Mappings.Map();

		var settings = DB.GetSettings();

		if (settings != null)
		{
			JapaneseFontIndex = settings?.MAINFONT ?? 0;

			ColorScheme = settings?.COLORSCHEME ?? 0;

			MonetizationStrat = EnumHelper.MonetizationStratFromInt(settings.MONETIZATIONTYPEINDEX);

			if (IsAndroid && IsKorean)
			{
				MonetizationStrat = MonetizationStrat.None;
			}
		}

		if (appType == AppType.SpanVerbs)
		{
			InitSpanishVerbsConjer();
		}
	}

	public void StrokeError(string drawingChar, string strokeError)
	{
		if (IsKorean == false)
		{
			return;
		}

		if (drawingChar != "나" && drawingChar != "사" && drawingChar != "가")
		{
			return;
		}
		if (drawingChar == lastStrokeErrorChar)
		{
			strokeErrorCount++;
		}
		else
		{
			lastStrokeErrorChar = drawingChar;
			strokeErrorCount = 1;
		}
		if (strokeErrorCount == 3)
		{
			StrokeReminderShouldBeShownEvent?.Invoke(this, EventArgs.Empty);
			strokeErrorCount = 0;
		}

		Console.WriteLine($"{drawingChar} : {strokeErrorCount}");
	}

	public static void InitSpanishVerbsConjer()
	{
		Task.Run(async () =>
		{
			// seems to be a bit of a wait required
			await Task.Delay(1000);
			conjer = new zSpanVerbHelper.Conjer();
			await conjer.Init();
			conjerLoaded = true;
		});
	}

	public static async Task<zSpanVerbHelper.Conjer> GetConjer()
	{

		while(conjerLoaded == false)
		{
			await Task.Delay(100);
		}

		return conjer;
	}

	public void SetInjectionClasses(IAudioPlayer audioPlayer, IRateMeWrapper rateMeWrapper)
	{
		this.AudioPlayerOnSingleton = audioPlayer;
		this.AndroidRateMeWrapper = rateMeWrapper;
	}

	public async Task ShowAndroidRateMe()
	{
		if (AndroidRateMeWrapper != null)
		{
			await AndroidRateMeWrapper.Show();
		}
	}

	public static void SetHandlers(IMauiHandlersCollection handlers)
	{

#if __ANDROID__
		Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("NoUnderline", (h, v) =>
		{
			h.PlatformView.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(global::Android.Graphics.Color.Transparent);
		});

		Microsoft.Maui.Handlers.EditorHandler.Mapper.AppendToMapping("NoUnderline", (h, v) =>
		{
			h.PlatformView.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(global::Android.Graphics.Color.Transparent);
		});
#endif

#if __ANDROID__
		handlers.AddHandler(typeof(Controls.WriteView), typeof(Shared.Platforms.Android.Renderers.WriteViewRenderer));
#endif
	}

	public Page GetStartPage()
	{
		if (AppType == AppType.SpanVerbs)
		{
			return new NavigationPage(new Pages.AppSpecific.SpanishVerbs.VerbListPage());
		}

		levelSelectPage = new LevelSelectPage();
		return new NavigationPage(levelSelectPage);
	}

	public static void CatchExceptions(object sender, FirstChanceExceptionEventArgs e)
	{
		var exceptionToString = e.Exception.ToString();

		bool shouldIgnore = false;

		if (exceptionToString.Contains("Restore Transactions Failed") || exceptionToString.Contains("ConnectException") || exceptionToString.Contains("Restore Transactions Failed") || exceptionToString.Contains("No parameterless constructor") || exceptionToString.Contains("System.MissingMethodException") || exceptionToString.Contains("SocketException") || exceptionToString.Contains("HttpRequestException") || exceptionToString.Contains("Http") || exceptionToString.Contains("http") || exceptionToString.Contains("Unable to resolve host")
			|| exceptionToString.Contains("System.InvalidOperationException") || exceptionToString.Contains("No destination with ID"))
		{
			shouldIgnore = true;
		}



		if (shouldIgnore == false)
		{
			Console.WriteLine("******************************************************************************************************");
			Console.WriteLine("******************************************************************************************************");
			Console.WriteLine("******************************************************************************************************");
			Console.WriteLine("********************************** First Chance EXCEPTION! (A) " + e.Exception.ToString());
			Console.WriteLine("******************************************************************************************************");
			Console.WriteLine("******************************************************************************************************");
			Console.WriteLine("******************************************************************************************************");

			ServerHelper.SendCommentFireAndForget("Exception (A)", $"{exceptionToString} - {e.Exception.InnerException} - {e.Exception.StackTrace}");
		}
	}


	public static void CatchExceptions(object sender, UnhandledExceptionEventArgs e)
	{
		var exceptionToString = e.ExceptionObject.ToString() ?? "";

		Console.WriteLine("******************************************************************************************************");
		Console.WriteLine("******************************************************************************************************");
		Console.WriteLine("******************************************************************************************************");
		Console.WriteLine("********************************** First Chance EXCEPTION! (B) " + e.ExceptionObject.ToString());
		Console.WriteLine("******************************************************************************************************");
		Console.WriteLine("******************************************************************************************************");
		Console.WriteLine("******************************************************************************************************");

		if (exceptionToString.Contains("ConnectException") == false)
		{
			ServerHelper.SendCommentFireAndForget("Exception (B)", exceptionToString);
		}
	}

	public static async Task<bool> DisplayQuestion_RunOnMainThread(string title, string question, string yesText = "Yes", string noText = "No")
	{
		return await levelSelectPage.DisplayQuestion_RunOnMainThread(title, question, yesText, noText);
	}

	public static async Task DisplayAlert_RunOnMainThread(string title, string message)
	{
		await levelSelectPage.DisplayAlert_RunOnMainThread(title, message);
	}

	public static bool IsProgressRefreshLoopRunning;

	public void FontSelectionChanged()
	{
		Task.Run(async () =>
		{
			// task not guarnteed to run so avoid ax.invoke
			await Task.Delay(500);
			FontChanged?.Invoke(this, new EventArgs());
		});
	}

	public void ColorSchemeSelectionChanged()
	{
		Task.Run(async () =>
		{
			// task not guarnteed to run so avoid ax.invoke
			await Task.Delay(500);
			ColorSchemeChanged?.Invoke(this, new EventArgs());
		});
	}

	public static bool DeviceUsesSafeArea()
	{
		return
			(IsIOS && IsPhone) // iphone for sure
			&&
			PhoneHasSafeArea(); //iPhone SE and iPhone 8 reach into these functions under the assumption it is an ios phone
	}

	public static bool AdminMode
	{
		get
		{
			return DB.GetSettings().ADMINMODE == 1;
		}
	}

	public static bool IsForMe
	{
		get
		{
			return Singleton.AppType == AppType.ForMe;
		}
	}

	public static bool IsGram
	{
		get
		{
			return Singleton.AppType == AppType.Gram;
		}
	}

	public static bool IsKanji
	{
		get
		{
			return Singleton.AppType == AppType.Kanji;
		}
	}

	public static bool IsKorean
	{
		get
		{
			return Singleton.AppType == AppType.Korean;
		}
	}

	public static bool IsDarkMode
	{
		get
		{
			return ColorScheme == 0;
		}
	}

	public static bool IsLightMode
	{
		get
		{
			return ColorScheme == 1;
		}
	}

	public static string DeviceDescription
	{
		get
		{
			return DeviceInfo.Current.Model + " // " + DeviceInfo.Current.Name + " // " + DeviceInfo.Current.Manufacturer;
		}
	}

	// without voicegender override
	public static void Play(string fileName)
	{
		AudioPlayer.Play(fileName, DB.GetSettings().VOICEGENDER);
	}

	public static void PlayWithGenderOverride(string fileName, int voiceGenderInt)
	{
		AudioPlayer.Play(fileName, voiceGenderInt);
	}
	public static void Play(K k)
	{
		var fileName = IsKorean ? k.J : k.E;
		AudioPlayer.Play(fileName, DB.GetSettings().VOICEGENDER, k.J);
	}

	public static void Play(W w)
	{
		var fileName = string.IsNullOrEmpty(w.AUDIOFILE) ? "w" + w.PK : w.AUDIOFILE;
		AudioPlayer.Play(fileName, DB.GetSettings().VOICEGENDER, w.K);
	}

	public static void PlayEnglish(string eng)
	{
		AudioPlayer.PlayEnglish(eng, DB.GetSettings().VOICEGENDER);
	}

	public static IAudioPlayer AudioPlayer => Singleton.AudioPlayerOnSingleton;

	public static void Vibrate()
	{
	}

	public static bool IsAndroid
	{
		get
		{
			return DeviceInfo.Current.Platform == DevicePlatform.Android;
		}
	}

	public static bool IsIOS
	{
		get
		{
			return DeviceInfo.Current.Platform == DevicePlatform.iOS;
		}
	}


	public static bool IsPhone
	{
		get
		{
			return DeviceInfo.Current.Idiom == DeviceIdiom.Phone;
		}
	}

	public static bool IsTablet
	{
		get
		{
			return DeviceInfo.Current.Idiom == DeviceIdiom.Tablet;
		}
	}

	public static bool IsSimulator
	{
		get
		{
			return IsDebug && DeviceInfo.Current.DeviceType == DeviceType.Virtual;
		}
	}

	public static int TopiOSSafeAreaMargin
	{
		get { return -60; }
	}

#pragma warning disable CA1822 // Mark members as static
	public static int BotiOSSafeAreaMargin
	{
		get { return -50; }
	}
#pragma warning restore CA1822 // Mark members as static

	public static bool AnyPurchasesMade()
	{
		var settings = DB.GetSettings();
		if (settings.PURCH1 == 1 || settings.PURCH2 == 1 || settings.PURCH3 == 1 || settings.PURCH4 == 1 || settings.PURCH5 == 1 || settings.PURCH6 == 1 || settings.PURCH7 == 1 || settings.PURCH8 == 1 || settings.PURCH9 == 1 || settings.PURCH10 == 1) { return true; }
		return false;
	}

	public static int JapaneseFontIndex;

	public static string KanjiFont
	{
		get
		{
			if (IsKorean && IsIOS && JapaneseFontIndex == 0)
			{
				return "NanumGothic";
			}
			if (IsKorean && IsAndroid && JapaneseFontIndex == 0)
			{
				return "NanumGothic-Regular.ttf#Nanum Gothic";
			}
			if (IsKorean && IsIOS && JapaneseFontIndex == 1)
			{
				return "AppleMyungjo";
			}
			if (IsKorean && IsAndroid && JapaneseFontIndex == 1)
			{
				return "AppleMyungjo.ttf#Regular";
			}
			if (IsKanji && IsIOS && JapaneseFontIndex == 0)
			{
				return "Hiragino Maru Gothic ProN";
			}
			if (IsKanji && IsAndroid && JapaneseFontIndex == 0)
			{
				return "hiramarupro.otf#Hiragino Maru Gothic ProN";
			}
			if (IsKanji && IsIOS && JapaneseFontIndex == 1)
			{
				return "DFKyoKaSho-W4";
			}
			if (IsKanji && IsAndroid && JapaneseFontIndex == 1)
			{
				return "kyoukasho.ttf#DFKyoKaSho-W4";
			}
			if (IsForMe)
			{
				return "kyoukasho.ttf#DFKyoKaSho-W4";
			}

			return "";
		}
	}

	public static string KanaFont
	{
		get
		{
			return GetKanaFont();
		}
	}
	public static string EnglishFont
	{
		get
		{
			if (!IsAndroid)
			{
				return "SFUILight";
			}
			return "SFUIText-Light.ttf#SF UI Text";
		}
	}
	public static string EnglishFont_Bold
	{
		get
		{
			return "SFUIText-Semibold";
		}
	}

	public static string KoreanFontForCharts()
	{
		if (IsIOS)
		{
			return "NanumGothic";
		}
		else
		{
			return "NanumGothic-Regular.ttf#Nanum Gothic";
		}
	}

	private static string GetKanaFont()
	{
		if (IsKorean)
		{
			if (IsIOS)
			{
				if (JapaneseFontIndex == 0)
				{
					return "NanumGothic";
				}
				return "AppleMyungjo";
			}
			if (JapaneseFontIndex == 0)
			{
				return "NanumGothic-Regular.ttf#Nanum Gothic";
			}
			return "AppleMyungjo.ttf#Regular";
		}
		if (IsIOS)
		{
			if (JapaneseFontIndex == 0)
			{
				return "Hiragino Maru Gothic ProN";
			}
			return "HiraMinProN-W3";
		}
		if (JapaneseFontIndex == 0)
		{
			return "hiramarupro.otf#Hiragino Maru Gothic ProN";
		}
		return "kyoukasho.ttf#DFKyoKaSho-W4";
	}

	private void SetBuild()
	{
		Build = (IsIOS && AppType == AppType.Gram) ? Build.GramIOS :
			(IsIOS && AppType == AppType.Kanji) ? Build.KanjiIOS :
			(IsIOS && AppType == AppType.Korean) ? Build.KoreanIOS :
			(IsIOS && AppType == AppType.ForMe) ? Build.ForMeIOS :
			(IsAndroid && AppType == AppType.Gram) ? Build.GramAndroid :
			(IsAndroid && AppType == AppType.Kanji) ? Build.KanjiAndroid :
			(IsAndroid && AppType == AppType.Korean) ? Build.KoreanAndroid :
			(IsAndroid && AppType == AppType.ForMe) ? Build.ForMeAndroid :
			Build.NA;
	}

	private void SetAppId()
	{
		AppId = Build == Build.GramIOS ? "GramIOS" :
		Build == Build.GramAndroid ? "GramAndroid" :
		Build == Build.KanjiIOS ? "KanjiIOS" :
		Build == Build.KanjiAndroid ? "KanjiAndroid" :
		Build == Build.KoreanIOS ? "KoreanIOS" :
		Build == Build.KoreanAndroid ? "KoreanAndroid" :
		Build == Build.ForMeIOS ? "ForMeIOS" :
		Build == Build.ForMeAndroid ? "ForMeAndroid" :
		"APPIDNOTSET!!";
	}

	private void SetAppTypeString()
	{
		AppTypeString = AppType == AppType.Gram ? "Gram" :
		AppType == AppType.Kanji ? "Kanji" :
		AppType == AppType.Korean ? "Korean" :
		AppType == AppType.ForMe ? "ForMe" :
		"APPTYPENOTSET!!";
	}

	public static void Write(string FromString, string Message)
	{
		Console.WriteLine(FromString + " - " + Message);
	}

	public bool IsJ3LegacyData()
	{
		return AppType == AppType.Gram && DB.GetSettings().InstalledVersion == "j3";
	}

	private static bool PhoneHasSafeArea()
	{
		var phoneModel = DeviceInfo.Current.Name;

		if (phoneModel.StartsWith("iPhone SE") ||
			phoneModel.StartsWith("iPhone 8") ||
			phoneModel.StartsWith("iPhone 7") ||
			phoneModel.StartsWith("iPhone 6"))
		{
			return false;
		}
		return true;
	}

	public static void LessonListLoaded(LessonSelectPageViewModel lessonSelectPageViewModel)
	{
		LessonSelectPageViewModel = lessonSelectPageViewModel;
	}

	public static void LessonListExited()
	{
		LessonSelectPageViewModel = null;
	}

	public static void DataReseted()
	{
		if (LessonSelectPageViewModel != null)
		{
			LessonSelectPageViewModel.CheckReviewStatusFireAndForget();
			LessonSelectPageViewModel.UpdateGroupProgress();
		}
	}
}
