/*
 * Shows four answer buttons in a two-by-two grid and reports through one of two commands whether
 * the correct one was found without a miss. Bindable properties copy the four texts, the font and
 * the answer into plain properties. The first positive size allocation picks text-size ratios,
 * then builds and places the buttons once. A press compares the button's text with CorrectAnswer:
 * a wrong press disables that button and records the miss, and a right press dims the others and
 * runs DoneWrongCommand if a miss was recorded, otherwise DoneCorrectCommand.
 */
using Shared.Helpers;
using System.Windows.Input;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;

namespace Shared.Controls;

[DesignTimeVisible(true)]
public partial class KanaFourButtonPicker : ContentView {
	public KanaFourButtonPicker() {
		InitializeComponent();
	}

	/// <summary>
	/// Two-way bindable text for the first cell; its change callback copies each new value into the
	/// plain Button1Text property, which the layout code reads.
	/// </summary>
	public static readonly BindableProperty Button1TextProperty =
		BindableProperty.Create(nameof(Button1Text), typeof(string),
		typeof(KanaFourButtonPicker), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay,
		validateValue: null, propertyChanged: Button1TextPropertyChanged);

	/// <summary>
	/// Plain auto-property, not backed by GetValue, so setting it directly leaves the bindable
	/// value unchanged; it is read only when the buttons are built, so later changes do not reach
	/// the buttons.
	/// </summary>
	public string Button1Text {
		get;
		set;
	}

	private static void Button1TextPropertyChanged(BindableObject bindable,
		object oldValue, object newValue) {
		var control = (KanaFourButtonPicker)bindable;
		control.Button1Text = (string)newValue;
	}

	/// <summary>
	/// Button2Text through Button4Text repeat the same bindable-plus-copy pattern for the other
	/// three cells.
	/// </summary>
	public static readonly BindableProperty Button2TextProperty =
		BindableProperty.Create(nameof(Button2Text), typeof(string),
		typeof(KanaFourButtonPicker), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay,
		validateValue: null, propertyChanged: Button2TextPropertyChanged);

	public string Button2Text {
		get;
		set;
	}

	private static void Button2TextPropertyChanged(BindableObject bindable,
		object oldValue, object newValue) {
		var control = (KanaFourButtonPicker)bindable;
		control.Button2Text = (string)newValue;
	}

	public static readonly BindableProperty Button3TextProperty =
		BindableProperty.Create(nameof(Button3Text), typeof(string),
		typeof(KanaFourButtonPicker), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay,
		validateValue: null, propertyChanged: Button3TextPropertyChanged);

	public string Button3Text {
		get;
		set;
	}

	private static void Button3TextPropertyChanged(BindableObject bindable,
		object oldValue, object newValue) {
		var control = (KanaFourButtonPicker)bindable;
		control.Button3Text = (string)newValue;
	}

	public static readonly BindableProperty Button4TextProperty =
		BindableProperty.Create(nameof(Button4Text), typeof(string),
		typeof(KanaFourButtonPicker), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay,
		validateValue: null, propertyChanged: Button4TextPropertyChanged);

	public string Button4Text {
		get;
		set;
	}

	private static void Button4TextPropertyChanged(BindableObject bindable,
		object oldValue, object newValue) {
		var control = (KanaFourButtonPicker)bindable;
		control.Button4Text = (string)newValue;
	}

	/// <summary>
	/// Read by SetMaxSizePerApp and DrawView to choose ratios and the sample string, and applied to
	/// every button.
	/// </summary>
	public static readonly BindableProperty FontFamilyProperty =
		BindableProperty.Create(nameof(FontFamily), typeof(string),
		typeof(KanaFourButtonPicker), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay,
		validateValue: null, propertyChanged: FontFamilyPropertyChanged);

	public string FontFamily {
		get;
		set;
	}

	private static void FontFamilyPropertyChanged(BindableObject bindable,
		object oldValue, object newValue) {
		var control = (KanaFourButtonPicker)bindable;
		control.FontFamily = (string)newValue;
	}

	/// <summary>
	/// Matched by string equality against each button's Text in ButtonPressed, so every button
	/// whose text equals it counts as correct.
	/// </summary>
	public static readonly BindableProperty CorrectAnswerProperty =
		BindableProperty.Create(nameof(CorrectAnswer), typeof(string),
		typeof(KanaFourButtonPicker), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay,
		validateValue: null, propertyChanged: CorrectAnswerPropertyChanged);

	public string CorrectAnswer {
		get;
		set;
	}

	private static void CorrectAnswerPropertyChanged(BindableObject bindable,
		object oldValue, object newValue) {
		var control = (KanaFourButtonPicker)bindable;
		control.CorrectAnswer = (string)newValue;
	}

	/// <summary>
	/// Captured from the first positive allocation; DrawView derives all geometry from these.
	/// </summary>
	private double width;
	private double height;

	/// <summary>
	/// Width divided by this gives the grid height: a 300-wide control wants a grid about 258.6
	/// tall.
	/// </summary>
	static double Button_Width_To_Height_Ratio => 1.16;
	/// <summary>
	/// Subtracted once when splitting the width, and once the height, into two cells.
	/// </summary>
	static int Pixels_Between_Buttons => 20;
	static int Corner_Radius => 14;

	/// <summary>
	/// Fractions of a cell's width and height passed to MaxFont; they are static, so
	/// SetMaxSizePerApp on any instance changes them for all instances.
	/// </summary>
	static double Button_Text_Height_Ratio = 0.9;
	static double Button_Text_Width_Ratio = 0.9;

	/// <summary>
	/// Kept so ButtonPressed can compare and dim the other buttons; assigned on the background task
	/// in DrawView.
	/// </summary>
	MyButton button1;
	MyButton button2;
	MyButton button3;
	MyButton button4;

	/// <summary>
	/// Runs through Execute on a correct press with no earlier miss; its default is null, which
	/// Execute ignores.
	/// </summary>
	public static readonly BindableProperty DoneCorrectCommandProperty =
		BindableProperty.Create(nameof(DoneCorrectCommand), typeof(ICommand),
		typeof(Hint), defaultValue: default(string),
		defaultBindingMode: BindingMode.OneWay);

	public ICommand DoneCorrectCommand {
		get => (ICommand)GetValue(DoneCorrectCommandProperty);
		set => SetValue(DoneCorrectCommandProperty, value);
	}

	/// <summary>
	/// Runs instead of DoneCorrectCommand when the correct button is pressed after at least one
	/// wrong press.
	/// </summary>
	public static readonly BindableProperty DoneWrongCommandProperty =
		BindableProperty.Create(nameof(DoneWrongCommand), typeof(ICommand),
		typeof(Hint), defaultValue: default(string),
		defaultBindingMode: BindingMode.OneWay);

	public ICommand DoneWrongCommand {
		get => (ICommand)GetValue(DoneWrongCommandProperty);
		set => SetValue(DoneWrongCommandProperty, value);
	}

	/// <summary>
	/// Set by a wrong press and never cleared by the methods here, so after one miss every correct
	/// press reports through DoneWrongCommand.
	/// </summary>
	bool AnsweredIncorrectly = false;

	/// <summary>
	/// Guards OnSizeAllocated so the buttons are built only once; later size changes keep the first
	/// layout.
	/// </summary>
	bool drawn = false;
	protected override void OnSizeAllocated(double width, double height) {
		base.OnSizeAllocated(width, height);
		// Allocations with a zero or negative side are skipped.
		if(!drawn && width > 0 && height > 0) {
			drawn = true;
			this.width = width;
			this.height = height;

			SetMaxSizePerApp();

			this.DrawView();
		}
	}

	/// <summary>
	/// The SFUILight, AppleMyungjo and SF UI Text cases give 0.75 height on tablets and 0.9
	/// otherwise; the Gulim cases and every other combination, including non-Korean, use 0.6 for
	/// both.
	/// </summary>
	private void SetMaxSizePerApp() {
		if(Global.IsIOS && Global.IsKorean && FontFamily == "SFUILight") {
			Button_Text_Height_Ratio = Global.IsTablet ? 0.75 : 0.9;
			Button_Text_Width_Ratio = 0.9;
		} else if(Global.IsIOS && Global.IsKorean && FontFamily == "AppleMyungjo") {
			Button_Text_Height_Ratio = Global.IsTablet ? 0.75 : 0.9;
			Button_Text_Width_Ratio = 0.9;
		} else if(Global.IsIOS && Global.IsKorean && FontFamily == "Gulim") {
			Button_Text_Height_Ratio = 0.6;
			Button_Text_Width_Ratio = 0.6;
		} else if(Global.IsAndroid && Global.IsKorean && FontFamily == "SFUIText-Light.ttf#SF UI Text") {
			Button_Text_Height_Ratio = Global.IsTablet ? 0.75 : 0.9;
			Button_Text_Width_Ratio = 0.9;
		} else if(Global.IsAndroid && Global.IsKorean && FontFamily == "gulim.ttc#Gulim") {
			Button_Text_Height_Ratio = 0.6;
			Button_Text_Width_Ratio = 0.6;
		} else {
			Button_Text_Height_Ratio = 0.6;
			Button_Text_Width_Ratio = 0.6;
		}
	}

	private void DrawView() {
		// Cleared on the calling thread before the task starts; DrawButton adds the new buttons
		// back on the main thread.
		AbsoluteLayoutView.Children.Clear();

		Task.Run(() => {
			// With width 300 and height 400: buttonHeight is about 258.6, so startY is about 141.4
			// and the grid sits at the bottom; each cell is (300-20)/2 = 140 wide and (258.6-20)/2
			// ≈ 119.3 tall.
			var buttonHeight = width / Button_Width_To_Height_Ratio;
			var startX = 0;
			// If the ratio makes the grid taller than the control, the grid starts at the top and
			// takes the full height.
			var startY = buttonHeight > height ? 0 : height - buttonHeight;
			var buttonHeight2 = buttonHeight > height ? height : buttonHeight;
			var buttonWidth2 = (width - Pixels_Between_Buttons) / 2;
			var buttonCenterHeight2 = (buttonHeight2 - Pixels_Between_Buttons) / 2;

			// A fixed sample string caps the size even for short texts: only iOS Korean with Gulim
			// uses one character, every other case two.
			var fontSize3 = FontSizeHelper.MaxFont(Global.IsKorean && FontFamily == Global.EnglishFont ? "XX"
				: Global.IsKorean && Global.IsAndroid && FontFamily == Global.KanaFont ? "XX"
				: Global.IsKorean && Global.IsIOS && FontFamily == "Gulim" ? "X"
				: Global.IsKorean && Global.IsIOS && FontFamily == "AppleMyungjo" ? "XX"
				: "XX", FontFamily, buttonWidth2 * Button_Text_Width_Ratio, buttonCenterHeight2 * Button_Text_Height_Ratio);
			var fontSize4 = FontSizeHelper.MaxFont(Button1Text, FontFamily, buttonWidth2 * Button_Text_Width_Ratio, buttonCenterHeight2 * Button_Text_Height_Ratio);
			var fontSize5 = FontSizeHelper.MaxFont(Button2Text, FontFamily, buttonWidth2 * Button_Text_Width_Ratio, buttonCenterHeight2 * Button_Text_Height_Ratio);
			var fontSize6 = FontSizeHelper.MaxFont(Button3Text, FontFamily, buttonWidth2 * Button_Text_Width_Ratio, buttonCenterHeight2 * Button_Text_Height_Ratio);
			var fontSize7 = FontSizeHelper.MaxFont(Button4Text, FontFamily, buttonWidth2 * Button_Text_Width_Ratio, buttonCenterHeight2 * Button_Text_Height_Ratio);

			// The smallest of the five fits is used for all four buttons, so they share one font
			// size.
			var minimumFontSize = new double[] { fontSize3, fontSize4, fontSize5, fontSize6, fontSize7 }.Min();
			// Buttons 1 and 2 form the left column and 3 and 4 the right; the right column and
			// lower row add 15 to the cell size, so in the example they start at 155 and about
			// 275.7.
			button1 = DrawButton(startX, startY, Button1Text, buttonWidth2, buttonCenterHeight2, 1, minimumFontSize);
			button2 = DrawButton(startX, startY + buttonCenterHeight2 + 15, Button2Text, buttonWidth2, buttonCenterHeight2, 2, minimumFontSize);
			button3 = DrawButton(buttonWidth2 + 15, startY, Button3Text, buttonWidth2, buttonCenterHeight2, 3, minimumFontSize);
			button4 = DrawButton(buttonWidth2 + 15, startY + buttonCenterHeight2 + 15, Button4Text, buttonWidth2, buttonCenterHeight2, 4, minimumFontSize);
		});
	}

	/// <summary>
	/// Builds the button off the main thread and queues its placement on the main thread, so the
	/// returned button may not yet be in the layout.
	/// </summary>
	private MyButton DrawButton(double startX, double startY,
		string text, double buttonWidth, double buttonHeight,
		int buttonNum, double fontSize)
	{
		System.Console.WriteLine($"{startX} {startY} {text} {buttonWidth} {buttonHeight} {buttonNum} {fontSize}");
		MyButton button = new MyButton();
		button.TextColor = Colors.White;
		button.Text = text;
		button.FontFamily = FontFamily;
		button.FontSize = fontSize;
		button.ButtonColor = Theme.ButtonBackgroundColor;
		button.CornerRadius = Corner_Radius;
		// Any number other than 1 to 4 leaves DoneCommand unset.
		switch(buttonNum) {
			case 1: button.DoneCommand = Button1Pressed; break;
			case 2: button.DoneCommand = Button2Pressed; break;
			case 3: button.DoneCommand = Button3Pressed; break;
			case 4: button.DoneCommand = Button4Pressed; break;
			default: break;
		}

		MainThread.BeginInvokeOnMainThread(() => {
			Rect bounds = new Rect(startX, startY, buttonWidth, buttonHeight);
			AbsoluteLayout.SetLayoutBounds(button, bounds);
			AbsoluteLayoutView.Children.Add(button);
		});

		return button;
	}

	/// <summary>
	/// Each read returns a new Command whose lambda reads the button1 field only when invoked, so
	/// it reaches the button stored once DrawView's task finishes.
	/// </summary>
	public ICommand Button1Pressed
	{
		get => new Command(() => ButtonPressed(button1));
	}

	public ICommand Button2Pressed
	{
		get => new Command(() => ButtonPressed(button2));
	}

	public ICommand Button3Pressed
	{
		get => new Command(() => ButtonPressed(button3));
	}

	public ICommand Button4Pressed
	{
		get => new Command(() => ButtonPressed(button4));
	}

	/// <summary>
	/// A correct press dims every non-matching button to 0.15 without vibrating or recording a
	/// miss, while the matching button stays enabled; a wrong press dims only the pressed button to
	/// 0.3, vibrates and records the miss.
	/// </summary>
	void ButtonPressed(MyButton button) {		
		if(button.Text == CorrectAnswer) {
			if(button1.Text != CorrectAnswer) GreyOutButton(button1, 0.15, false, false);
			if(button2.Text != CorrectAnswer) GreyOutButton(button2, 0.15, false, false);
			if(button3.Text != CorrectAnswer) GreyOutButton(button3, 0.15, false, false);
			if(button4.Text != CorrectAnswer) GreyOutButton(button4, 0.15, false, false);
			// The result command depends on whether any wrong press came first.
			if(AnsweredIncorrectly) {
				Execute(DoneWrongCommand);
			} else {
				Execute(DoneCorrectCommand);
			}
		} else {
			GreyOutButton(button, 0.3, true, true);
		}
	}

	/// <summary>
	/// Disabling stops further presses on the button; setWrong is the only path by which
	/// AnsweredIncorrectly becomes true.
	/// </summary>
	private void GreyOutButton(MyButton button, double opacity, bool setWrong, bool vibrate) {
		if(vibrate) Global.Vibrate();

		button.Opacity = opacity;
		button.IsEnabled = false;

		if(setWrong) AnsweredIncorrectly = true;
	}

	/// <summary>
	/// Ignores a null command and runs it only if CanExecute accepts a null parameter, which is
	/// also what Execute receives.
	/// </summary>
	public static void Execute(ICommand command)
	{
		if(command == null)
			return;

		if(command.CanExecute(null))
			command.Execute(null);
	}
}
