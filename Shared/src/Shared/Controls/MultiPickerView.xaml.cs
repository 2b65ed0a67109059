/*
 * Runs a picking quiz: the hidden answer string is laid out as a row of slots across the top, and
 * a 3x3 grid of character buttons built from Trickies fills the bottom. Runs of kana in
 * CorrectString are shown up front as fixed grey buttons, while every other character must be
 * tapped in order. The first time Width and Height are both positive, Draw sizes the grid, and
 * Initialize lays out the slot row, the optional note and the grid. Button_Clicked then tracks
 * progress through correctStringIndex, slides right picks into their recorded slot positions, dims
 * wrong ones, and runs DoneCommand once every slot is filled.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Shared.Helpers;
using Image = Microsoft.Maui.Controls.Image;

namespace Shared.Controls;

public partial class MultiPickerView : ContentView
{
    public static readonly BindableProperty CorrectStringProperty = BindableProperty.Create(
        nameof(CorrectString), typeof(string), typeof(MultiPickerView),
        defaultValue: default(string),
        defaultBindingMode: BindingMode.OneWay);

    public string CorrectString
    {
        get => (string)GetValue(CorrectStringProperty);
        set { SetValue(CorrectStringProperty, value); }
    }

	
    public static readonly BindableProperty TrickiesProperty = BindableProperty.Create(
        nameof(Trickies), typeof(string), typeof(MultiPickerView),
        defaultValue: default(string),
        defaultBindingMode: BindingMode.OneWay);

    public string Trickies
    {
        get => (string)GetValue(TrickiesProperty);
        set { SetValue(TrickiesProperty, value); }
    }


    public static readonly BindableProperty SpecialTypeProperty = BindableProperty.Create(
        nameof(SpecialType), typeof(string), typeof(MultiPickerView),
        defaultValue: default(string),
        defaultBindingMode: BindingMode.OneWay);

    public string SpecialType
    {
        get => (string)GetValue(SpecialTypeProperty);
        set { SetValue(SpecialTypeProperty, value); }
    }

    /// <summary>
    /// Defaults to true, is reset to true on each Initialize and is set false by the first wrong
    /// pick; OneWayToSource pushes that result out to the bound source.
    /// </summary>
    public static readonly BindableProperty CorrectFirstTimeProperty = BindableProperty.Create(
        nameof(CorrectFirstTime), typeof(bool), typeof(MultiPickerView),
        defaultValue: true,
        defaultBindingMode: BindingMode.OneWayToSource);

    public bool CorrectFirstTime
    {
        get => (bool)GetValue(CorrectFirstTimeProperty);
        set { SetValue(CorrectFirstTimeProperty, value); }
    }

    public static readonly BindableProperty DoneCommandProperty = BindableProperty.Create(
        nameof(DoneCommand), typeof(ICommand), typeof(MultiPickerView),
        defaultValue: default(ICommand),
        defaultBindingMode: BindingMode.OneWay);

    public ICommand DoneCommand
    {
        get => (ICommand)GetValue(DoneCommandProperty);
        set { SetValue(DoneCommandProperty, value); }
    }
	
    const int ButtonMoveMilliseconds = 200;
    const int PixelsBetweenCorrectAnswers = 6;
    const double MaxButtonFontSizeOverride = .95;

    /// <summary>
    /// One entry of the answer row: a run of one or more consecutive kana (IsKana true), or a
    /// single non-kana character.
    /// </summary>
    class CorrectButtonData
    {
        public string Text;
        public bool IsKana;

        public CorrectButtonData(string text, bool isKana)
        {
            Text = text;
            IsKana = isKana;
        }
    }

    double size;
    double buttonAreaSize;
    double buttonSize;
    double spacerSize;
    double correctButtonSpacerSize;
    double correctButtonSize;
    /// <summary>
    /// buttons holds the tappable grey buttons and greenButtons their green partners; AddButton
    /// fills both in the same cell order, so index i in one list matches index i in the other.
    /// </summary>
    List<MyButton> buttons = new List<MyButton>();
    List<MyButton> greenButtons = new List<MyButton>();
    double buttonToSpacerRatio = 8;
    /// <summary>
    /// One x position per non-kana character of CorrectString, in order; Button_Clicked uses
    /// correctStringIndex to pick the slide target from this list.
    /// </summary>
    List<double> correctButtonXLocations = new List<double>();
    int correctStringIndex = 0;
    string correctlyPickedAlready = "";
    string correctStringWithoutKana = "";
	MyButton specialTypeButton;
    
    public MultiPickerView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Draws only on the first change where both sizes are positive; alreadyDrawn blocks later
    /// redraws, so the layout keeps that first size. CorrectString and Trickies must be set by
    /// then, because Initialize reads them straight away.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        Console.WriteLine($"MultiPicker property: {propertyName}  Width: {Width} Height: {Height}");
        base.OnPropertyChanged(propertyName);
        
        if (propertyName == "Width" || propertyName == "Height")
        {
            if (Width > 0 && Height > 0)
            {
                if (alreadyDrawn == false)
                {
                    alreadyDrawn = true;
                    Draw();
                }
            }
        }

        
    }
    bool alreadyDrawn = false;
	

    private void Draw()
    {
        buttons.ForEach(o =>
        {
            Layout.Children.Remove(o);
        });

        buttons.Clear();

        greenButtons.ForEach(o =>
        {
            Layout.Children.Remove(o);
        });

        greenButtons.Clear();

        // The grid is square and takes the smaller of the width and 65% of the height: Width 400
        // and Height 600 give min(400, 390) = 390.
        var pickerHeightOfGridArea = Height * .65;

        size = Width < pickerHeightOfGridArea ? Width : pickerHeightOfGridArea;
        buttonAreaSize = size;

        Initialize();
    }
        
    void Initialize()
    {
        // Three buttons and two spacers span the area, with each button 8 units wide and each
        // spacer 1 unit, so 26 units in all. An area of 260 gives a unit of 10, buttons of 80 and
        // spacers of 10, and the answer row gets spacers of 5.
        var unit = buttonAreaSize / (buttonToSpacerRatio + 1 + buttonToSpacerRatio + 1 + buttonToSpacerRatio);
        buttonSize = unit * buttonToSpacerRatio;
        spacerSize = unit;
        correctButtonSpacerSize = spacerSize / 2;

        CorrectFirstTime = true;
        AddGreyedOutMultiPickerCorrectButtons();
        AddSpecialNote();
        AddButtons();
    }

    /// <summary>
    /// Puts SpecialType on a centred pill two thirds as wide as the grid and a quarter of a button
    /// tall. Its bottom edge sits 1.5 spacers above the top of the grid.
    /// </summary>
    void AddSpecialNote()
    {
	    if(specialTypeButton != null)
			Layout.Children.Remove(specialTypeButton);

        if (string.IsNullOrEmpty(SpecialType))
		    return;

        var topAreaHeight = Height - buttonAreaSize;
        var buttonWidth = buttonAreaSize* 2.0 / 3.0;
        
        var buttonHeight = buttonSize / 4;
        var xLocation = (Width - buttonWidth) / 2.0;
        var yLocation = topAreaHeight  - spacerSize*1.5 - buttonHeight;
        
        specialTypeButton = new MyButton();
        specialTypeButton.ButtonColor = Theme.PlayButtonColor;
        specialTypeButton.Text = SpecialType;
        specialTypeButton.CornerRadius = (int)(buttonHeight / 4.0);
        specialTypeButton.FontFamily = Global.EnglishFont;
        specialTypeButton.TextColor = Colors.White;
        
        AbsoluteLayout.SetLayoutBounds(specialTypeButton, new Rect(xLocation, yLocation, buttonWidth, buttonHeight));
        Layout.Children.Add(specialTypeButton);
    }
    
    void AddButtons()
    {
        correctStringWithoutKana = KanaHelper.StringWithoutKanas(CorrectString);
            
        // Rows start at Height - buttonAreaSize, so the grid sits at the bottom of the view; the
        // columns are centred horizontally.
        var columnOne = (Width - buttonAreaSize) / 2; 
        var columnTwo = columnOne + buttonSize + spacerSize;
        var columnThree = columnTwo + buttonSize + spacerSize;
        
        var rowOne = Height - buttonAreaSize;
        var rowTwo = rowOne + buttonSize + spacerSize;
        var rowThree = rowTwo + buttonSize + spacerSize;
        
        // Trickies needs at least nine characters, one per cell. Each cell gets its green button
        // first and its grey, tappable button second, and both lists keep that order.
        AddButton(columnOne, rowOne, buttonSize, Trickies[0].ToString(), true);
        AddButton(columnOne, rowOne, buttonSize, Trickies[0].ToString(), false);
        
        AddButton(columnTwo, rowOne, buttonSize, Trickies[1].ToString(), true);
        AddButton(columnTwo, rowOne, buttonSize, Trickies[1].ToString(), false);
        
        AddButton(columnThree, rowOne, buttonSize, Trickies[2].ToString(), true);
        AddButton(columnThree, rowOne, buttonSize, Trickies[2].ToString(), false);
        
        AddButton(columnOne, rowTwo, buttonSize, Trickies[3].ToString(), true);
        AddButton(columnOne, rowTwo, buttonSize, Trickies[3].ToString(), false);
        
        AddButton(columnTwo, rowTwo, buttonSize, Trickies[4].ToString(), true);
        AddButton(columnTwo, rowTwo, buttonSize, Trickies[4].ToString(), false);
        
        AddButton(columnThree, rowTwo, buttonSize, Trickies[5].ToString(), true);
        AddButton(columnThree, rowTwo, buttonSize, Trickies[5].ToString(), false);
        
        AddButton(columnOne, rowThree, buttonSize, Trickies[6].ToString(), true);
        AddButton(columnOne, rowThree, buttonSize, Trickies[6].ToString(), false);
        
        AddButton(columnTwo, rowThree, buttonSize, Trickies[7].ToString(), true);
        AddButton(columnTwo, rowThree, buttonSize, Trickies[7].ToString(), false);
        
        AddButton(columnThree, rowThree, buttonSize, Trickies[8].ToString(), true);
        AddButton(columnThree, rowThree, buttonSize, Trickies[8].ToString(), false);
    }

    void AddButton(double x, double y, double size, string text, bool green)
    {
        MyButton button = new MyButton();
        button.ButtonColor = green ? Theme.AffirmativeButtonColor : Theme.ButtonBackgroundColor;
        button.Opacity = green ? 1 : 1;
        button.Text = text;
        button.FontFamily = Global.KanjiFont;
        // The cast applies to size before the division, so this is integer division: a size of
        // 80.7 gives 80 / 8 = 10.
        button.CornerRadius = (int)size / 8;
        button.TextColor = Colors.White;
        
        // The green button sits 2 px in from each edge and is 4 px smaller, inside the footprint
        // of the grey button that is added over it.
        int border = green ? 2 : 0;
        var effectiveSize = green ? size - 4 : size;
        AbsoluteLayout.SetLayoutBounds(button, new Rect(x + border, y + border, effectiveSize, effectiveSize));
        Layout.Children.Add(button);


        if (green)
        {
            greenButtons.Add(button);
        }
        else
        {
            // Only grey buttons respond to taps; each one passes itself to Button_Clicked, which
            // finds its green partner by index.
            button.DoneCommand = new Command(() => Button_Clicked(button));
            buttons.Add(button);
        }
    }

    void AddGreyedOutMultiPickerCorrectButtons()
    {
        List<CorrectButtonData> buttonDatas = new List<CorrectButtonData>();
        var kanaBuilderString = "";
        var characters = CorrectString.ToCharArray().ToList();
        // Groups consecutive kana into one entry and makes each other character its own entry.
        // With X and Y kana, "AXYB" becomes A, XY, B, and a trailing kana run is flushed after the
        // loop.
        characters.ForEach(o =>
        {
            if (KanaHelper.IsKana(o))
            {
                kanaBuilderString += o;
                return;
            }

            if (kanaBuilderString != "")
            {
                buttonDatas.Add(new CorrectButtonData(kanaBuilderString, true));
                kanaBuilderString = "";
            }

            buttonDatas.Add(new CorrectButtonData(o.ToString(), false));
        });
        
        if (kanaBuilderString != "")
        {
            buttonDatas.Add(new CorrectButtonData(kanaBuilderString, true));
        }
            


        double totalWidth = 100000;
        double squareButtonWidth = buttonSize;
        var first = true;
        // Starts with the grid button size and shrinks it by 10% per pass until the whole row fits
        // within size. Spacers stay fixed. Example: buttonSize 80, size 260, spacer 5, four single
        // characters: 335, then 303, then 274.2, then 248.28, which fits at 58.32.
        while (totalWidth > size)
        {
            totalWidth = 0;

            if (first == false)
                squareButtonWidth = squareButtonWidth * .9;

            buttonDatas.ForEach(o =>
            {
                if (o.IsKana)
                {
                    totalWidth += EstimateWidthOfMultiCharButton(squareButtonWidth, o.Text);
                }
                else
                {
                    totalWidth += squareButtonWidth;
                }

            });
            totalWidth += ((buttonDatas.Count - 1) * correctButtonSpacerSize);

            first = false;
        }
        
        correctButtonSize = squareButtonWidth;

        
        // These casts assume Layout sits directly in this view, which sits in a Grid inside
        // another Grid; any other hierarchy throws InvalidCastException. Only the view width is
        // used below.
        var multiPickerMAUI = (MultiPickerView)Layout.Parent;
        var touchRelativeWrapper = (Grid)multiPickerMAUI.Parent;
        var touchAbsoluteWrapper = (Grid)touchRelativeWrapper.Parent;
        var leftEdge =  multiPickerMAUI.X;
        var leftEdgeOfTouchAbsolute = touchRelativeWrapper.X;
        var leftEdgeAbsoluteTouchOfContainingGrid = touchAbsoluteWrapper.X;
        var multiPickerMAUIWidth = multiPickerMAUI.Width;
        var multiPickerMAUIAbsoluteWrapperWidth = touchRelativeWrapper.Width;
        var multiPickerContainingGridWidth = touchAbsoluteWrapper.Width;
        
        // Centres the row in the view width. Kana groups become grey buttons at y 0. Each non-kana
        // character only records its slot x, where a picked grid button will later land.
        var startLocation = (multiPickerMAUIWidth - totalWidth) / 2;
        var currentLocation = startLocation;
        buttonDatas.ForEach(o =>
        {
            if (o.IsKana)
            {
                MyButton button = new MyButton();
                button.ButtonColor = Theme.ButtonBackgroundColor;
                button.Text = o.Text;
                button.FontFamily = Global.KanjiFont;
                button.CornerRadius = (int)correctButtonSize / 8;
                button.TextColor = Colors.White;

                double width = EstimateWidthOfMultiCharButton(correctButtonSize, o.Text);
                AbsoluteLayout.SetLayoutBounds(button, new Rect(currentLocation, 0, width, correctButtonSize));
                Layout.Children.Add(button);
                currentLocation = currentLocation + width;
            }
            else
            {
                correctButtonXLocations.Add(currentLocation);
                currentLocation = currentLocation + correctButtonSize;
            }
            currentLocation = currentLocation + correctButtonSpacerSize;
        });
    }

    /// <summary>
    /// Estimates a kana group's width from a square button width w. Each character is 2/3 w, each
    /// gap between characters is w/10, and w/3 is added once. With w = 60 and two characters, that
    /// is 80 + 6 + 20 = 106.
    /// </summary>
    private double EstimateWidthOfMultiCharButton(double squareButtonWidth, string charString)
    {
        var characterWidth = squareButtonWidth * (2.0 / 3.0);
        var ticWidth = squareButtonWidth * (1.0 / 3.0);
        var spacerWidth = squareButtonWidth / 10;
        
        var totalWidth = (charString.Count()*characterWidth) + (charString.Count()-1)*spacerWidth + ticWidth;
        
        return totalWidth;
    }
    
    private void Button_Clicked(MyButton sender)
    {
        var button = sender;
        var greenButton = greenButtons[buttons.IndexOf(button)];
        string buttonString = button.Text;

        // Once every non-kana character has been placed, further taps do nothing.
        if (correctStringIndex >= correctStringWithoutKana.Length)
            return;

        if (correctStringIndex < correctStringWithoutKana.Length)
        {
            // Compares against the answer with its kana removed. For "AXYB" the expected picks are
            // A, then B.
            if (buttonString == correctStringWithoutKana[correctStringIndex].ToString())
            {
                var x = correctButtonXLocations[correctStringIndex];
                correctlyPickedAlready += buttonString;
                // The grey button fades out as it moves, and the green one stays visible in the
                // slot.
                MoveButton(button, x, 0, true);
                MoveButton(greenButton, x, 0, false);
                correctStringIndex++;
                
                if (correctStringIndex == correctStringWithoutKana.Length)
                {
                    // Completion: every grey button is hidden, the note is faded and DoneCommand
                    // runs.
                    buttons.ForEach(o =>
                    {
                        HideButton(o, 0);
                    });
					
	                if(specialTypeButton != null)
    		        	MainThread.BeginInvokeOnMainThread(async () =>
		                {
							specialTypeButton.Opacity = 0;
		                });
					
                    Execute(DoneCommand);
                }
                else
                {
                    // Restores the grid buttons that a wrong tap had dimmed, except those whose
                    // text has already been picked.
                    ShowAllButtonsExceptCorrectlyPicked();
                }

                return;
            }
        }
		
		// A wrong tap marks the attempt as not first-time, vibrates, and dims the button to 0.2
		// while its green partner goes to 0.
		CorrectFirstTime = false;
		Global.Vibrate();
        HideButton(button, .2);
    }

    MyButton GetGreenButtonWithButton(MyButton button)
    {
        var index = buttons.IndexOf(button);
        var greenButton = greenButtons[index];
        return greenButton;
    }
    
    /// <summary>
    /// Does nothing when the button already has this opacity. Otherwise both opacity changes are
    /// queued on the main thread.
    /// </summary>
    void HideButton(MyButton button, double opacity)
    {
        if (button.Opacity == opacity)
            return;
        
        var greenButton = GetGreenButtonWithButton(button);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            button.Opacity = opacity;
            greenButton.Opacity = 0;
        });
    }

    void ShowAllButtonsExceptCorrectlyPicked()
    {
        buttons.ForEach(o =>
        {
            // This is a substring test on the picked text, so every button whose character was
            // picked before stays hidden.
            if (correctlyPickedAlready.Contains(o.Text) == false)
            {
                o.Opacity = 1;
                var greenButton = GetGreenButtonWithButton(o);
                greenButton.Opacity = 1;
            }
        });
    }
	
    void MoveButton(MyButton button, double x, double y, bool hide)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var b = button;

            // The moving grey button goes under everything else, while the green one (hide false)
            // is raised to ZIndex 1000 so it draws on top in the slot.
            b.ZIndex = -1;
            double xDiff = x - button.X;
            double yDiff = y - button.Y;

            if (hide == false)
                b.ZIndex = 1000;

            double opacity = hide ? 0.0 : 1.0;

            // ScaleTo scales around the centre, so after shrinking, the left edge is offset by
            // half the size difference. With width 80 and slot 60 the scale is 0.75 and the offset
            // is 10, so the translation subtracts 10 to align the left edge with the slot x.
            // Because the button is square, the same offset applies to y.
            var newWidthIncrease = (b.Width - correctButtonSize) / 2;
            
            var animationList = new List<Task<bool>>();
            animationList.Add( b.FadeTo(opacity, ButtonMoveMilliseconds) );
            animationList.Add( b.ScaleTo(correctButtonSize / b.Width, ButtonMoveMilliseconds));
            animationList.Add( b.TranslateTo(xDiff - newWidthIncrease, yDiff - newWidthIncrease, ButtonMoveMilliseconds));
				
            // WhenAny waits only for the first animation to finish; the other two keep running on
            // their own.
            await Task.WhenAny( animationList ).ConfigureAwait(false);
        });
    }

    /// <summary>
    /// Centres CorrectString.Length slots with a fixed 6 px gap and returns the left edge of slot
    /// correctStringIndex. For index i that is left + i × (correctButtonSize + 6).
    /// </summary>
    double GetNextCorrectHorizontalLocation()
    {
        var width = CorrectString.Length * correctButtonSize + (CorrectString.Length - 1) * PixelsBetweenCorrectAnswers;
        var left = (Width - width) / 2;
        if (correctStringIndex == 0)
            return left;

        return left + (correctStringIndex * (correctButtonSize + PixelsBetweenCorrectAnswers));
    }

    /// <summary>
    /// Builds a shuffled copy by repeatedly taking a random remaining character until none are
    /// left; an empty input gives an empty string.
    /// </summary>
    string randomizeString(string inString)
    {
        var inChars = inString.ToCharArray().ToList();

        string returnString = "";
        List<string> inStringList = new List<string>();
        inChars.ForEach(o => { inStringList.Add(o.ToString()); });

        Random rnd = new Random();
        while (inStringList.Count() > 0)
        {
            var r = rnd.Next(inStringList.Count());
            returnString += inStringList[r];
            inStringList.RemoveAt(r);
        }

        return returnString;
    }
    
    /// <summary>
    /// Does nothing for a null command and runs the command with a null parameter only when
    /// CanExecute(null) is true.
    /// </summary>
    public static void Execute(ICommand command)
    {
        if (command == null)
            return;

        if (command.CanExecute(null))
            command.Execute(null);
    }
}
