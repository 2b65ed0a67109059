/*
 * An on-screen keyboard of Korean jamo keys that walks the user through a fixed sequence of
 * expected characters, taken from SubChars. Only a press of the next expected key is accepted: it
 * is removed from the queue, fed to hangulBuilder, and published through LastHitButtonText and
 * ButtonHitCommand. Any other key is greyed out and disabled. remainingChars, ShiftDown and
 * doubleButtonToHighlight are shared by the press, shift and highlight paths. The queue is filled
 * once, on the first layout pass with a positive size, so SubChars must be set before then.
 */
using Shared.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Shared.Controls;

public partial class Keyboard : ContentView
{
    /// <summary>
    /// Created once in the constructor and never replaced, so characters accepted across the whole
    /// sequence reach the same builder instance.
    /// </summary>
    HangulBuilder hangulBuilder;

    /// <summary>
    /// True while the seven shiftable keys show their shifted labels. Reset clears it after every
    /// accepted press, so shift never carries over to the next character.
    /// </summary>
    bool ShiftDown;

    /// <summary>
    /// Guards the one-time copy of SubChars into remainingChars. After the first non-empty layout
    /// pass, a new SubChars value no longer refills the queue.
    /// </summary>
    bool subCharsLoaded;
  
    /// <summary>
    /// The changed callback copies the bound value into the plain SubChars property below. Values
    /// set through binding or XAML reach the code only by that path.
    /// </summary>
    public static readonly BindableProperty SubCharsProperty = BindableProperty.Create("SubChars", typeof(string), typeof(Keyboard), "", defaultBindingMode: BindingMode.OneWay, propertyChanged: SubCharsPropertyChanged);

    public string SubChars { get; set; } = "";

    public static readonly BindableProperty HighlightCharsProperty = BindableProperty.Create("HighlightChars", typeof(bool), typeof(Keyboard), false, defaultBindingMode: BindingMode.OneWay, propertyChanged: HighlightCharsPropertyChanged);

    /// <summary>
    /// Queue of expected characters, one string per char of SubChars; index 0 is always the key the
    /// user must press next.
    /// </summary>
    List<string> remainingChars = new ();

    public bool HighlightChars { get; set; }

    /// <summary>
    /// Holds the shifted character currently expected (for example "ㅃ"), or "" when none is.
    /// Shift_Button_Pressed uses it to colour the matching relabelled key.
    /// </summary>
    string doubleButtonToHighlight = "";
   
    public static readonly BindableProperty DeleteButtonVisibleProperty = BindableProperty.Create("DeleteButtonVisible", typeof(bool), typeof(Keyboard), false,  defaultBindingMode: BindingMode.OneWay, propertyChanged: DeleteButtonVisiblePropertyChanged);

    public bool DeleteButtonVisible { get; set; }

    public static readonly BindableProperty ReturnButtonVisibleProperty = BindableProperty.Create("ReturnButtonVisible", typeof(bool), typeof(Keyboard), false, defaultBindingMode: BindingMode.OneWay, propertyChanged: ReturnButtonVisiblePropertyChanged);

    public bool ReturnButtonVisible { get; set; }

    public Keyboard()
    {
        InitializeComponent();

        hangulBuilder = new HangulBuilder();
    }

    /// <summary>
    /// Layout can run many times. Visibility flags and the first-key highlight are reapplied on
    /// each pass, but the queue is loaded only once.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Skips passes with a non-positive size, which occur before the view is really laid out.
        // Loading the queue then would read SubChars too early.
        if (width > 0 && height > 0)
        {
            ReturnButton.IsVisible = ReturnButtonVisible;
            DeleteButton.IsVisible = DeleteButtonVisible;

            // For SubChars "ㄱㅏ" the queue becomes ["ㄱ", "ㅏ"], and "ㄱ" is highlighted next.
            if (!subCharsLoaded)
            {
                SubChars.ToList().ForEach(o => remainingChars.Add(o.ToString()));
                subCharsLoaded = true;
            }

            if (HighlightChars && remainingChars.Any())
            {
                HighlightKey(remainingChars[0]);
            }
        }
    }

    /// <summary>
    /// Shared handler for every jamo key. The pressed button's current Text is compared, so after
    /// shift a key labelled ㅂ counts as "ㅃ".
    /// </summary>
    private void ButtonHit(Button button)
    {
        // With an empty queue this test fails, so once the sequence is finished every press
        // disables the pressed key.
        if (remainingChars.Any() && remainingChars[0] == button.Text)
        {
            remainingChars.RemoveAt(0);

            // The character is dequeued before the builder and the command run, so a command
            // handler already sees the shortened sequence.
            string lastButtonTextUnfinishedHangul = hangulBuilder.AddChar(button.Text);
            LastHitButtonText = lastButtonTextUnfinishedHangul;
            Execute(ButtonHitCommand);

            // The next highlight is read before Reset. It is "" when highlighting is off or the
            // queue is empty, so no key turns orange.
            string nextHighlightChar = HighlightChars && remainingChars.Any() ? remainingChars[0] : "";

            // Reset queues its own re-enable with no highlight. The EnableAllButtons call after it
            // is queued later on the main thread, so its orange colouring wins.
            Reset();

            EnableAllButtons(nextHighlightChar);
        }
        else
        {
            // Applied synchronously, unlike EnableButton, so the wrong key greys out at once. It
            // stays disabled until the next accepted press or a shift toggle re-enables it.
            button.BackgroundColor = Colors.Transparent;
            button.TextColor = Colors.Gray;
            button.IsEnabled = false;
        }
    }

    /// <summary>
    /// Restores unshifted labels before recolouring, because EnableButton compares against the
    /// label it reads when the queued update runs.
    /// </summary>
    private void Reset()
    {
        ShiftDown = false;
        Buttonㅂ.Text = "ㅂ";
        Buttonㅈ.Text = "ㅈ";
        Buttonㄷ.Text = "ㄷ";
        Buttonㄱ.Text = "ㄱ";
        Buttonㅅ.Text = "ㅅ";
        Buttonㅐ.Text = "ㅐ";
        Buttonㅔ.Text = "ㅔ";

        // "na" matches no key label, so each of these keys ends up enabled and white.
        EnableButton(Buttonㅂ, "na");
        EnableButton(Buttonㅈ, "na");
        EnableButton(Buttonㄷ, "na");
        EnableButton(Buttonㄱ, "na");
        EnableButton(Buttonㅅ, "na");
        EnableButton(Buttonㅐ, "na");
        EnableButton(Buttonㅔ, "na");

        // Also clears doubleButtonToHighlight and unhighlights the shift key, so a pending shifted
        // character must be set again by the caller.
        EnableAllButtons("");
    }

    /// <summary>
    /// Toggles on press. The seven keys are relabelled first, and only then queued for recolouring,
    /// so the colour check sees the new labels.
    /// </summary>
    private void Shift_Button_Pressed(object sender, System.EventArgs e)
    {
        ShiftDown = !ShiftDown;

        Buttonㅂ.Text = ShiftDown ? "ㅃ" : "ㅂ";
        Buttonㅈ.Text = ShiftDown ? "ㅉ" : "ㅈ";
        Buttonㄷ.Text = ShiftDown ? "ㄸ" : "ㄷ";
        Buttonㄱ.Text = ShiftDown ? "ㄲ" : "ㄱ";
        Buttonㅅ.Text = ShiftDown ? "ㅆ" : "ㅅ";
        Buttonㅔ.Text = ShiftDown ? "ㅖ" : "ㅔ";
        Buttonㅐ.Text = ShiftDown ? "ㅒ" : "ㅐ";

        // Example: with doubleButtonToHighlight "ㅃ", shifting relabels Buttonㅂ to "ㅃ", which then
        // matches and turns orange. The other six keys turn white. Any of the seven that a wrong
        // hit disabled is enabled again.
        if (ShiftDown)
        {
            EnableButton(Buttonㅂ, doubleButtonToHighlight);
            EnableButton(Buttonㅈ, doubleButtonToHighlight);
            EnableButton(Buttonㄷ, doubleButtonToHighlight);
            EnableButton(Buttonㄱ, doubleButtonToHighlight);
            EnableButton(Buttonㅅ, doubleButtonToHighlight);
            EnableButton(Buttonㅐ, doubleButtonToHighlight);
            EnableButton(Buttonㅔ, doubleButtonToHighlight);
        }
        else if (!ShiftDown)
        {
            // Unshifting compares against "na", so none of the seven keys stays orange, even if
            // its unshifted label is the expected character.
            EnableButton(Buttonㅂ, "na");
            EnableButton(Buttonㅈ, "na");
            EnableButton(Buttonㄷ, "na");
            EnableButton(Buttonㄱ, "na");
            EnableButton(Buttonㅅ, "na");
            EnableButton(Buttonㅐ, "na");
            EnableButton(Buttonㅔ, "na");
        }
    }

    private void Shift_Button_Released(object sender, System.EventArgs e)
    {
    }
   
    /// <summary>
    /// Return and delete only forward to their commands; they never touch the character queue or
    /// the builder.
    /// </summary>
    private void Return_Button_Released(object sender, System.EventArgs e)
    {
        Execute(ReturnHitCommand);
    }

    private void Delete_Button_Released(object sender, System.EventArgs e)
    {
        Execute(DeleteHitCommand);
    }
    
    private void Buttonㅂ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅈ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㄷ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㄱ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅅ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅛ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅕ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅑ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅐ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅔ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅁ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㄴ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅇ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㄹ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅎ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅗ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅓ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅏ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅣ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅋ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅌ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅊ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅍ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }
    
    private void Buttonㅠ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅜ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    private void Buttonㅡ_Released(object sender, System.EventArgs e)
    {
        ButtonHit(sender as Button);
    }

    /// <summary>
    /// Every jamo key is re-enabled, and only the one whose label equals highlightChar turns
    /// orange. Passing "" or "na" leaves all of them white.
    /// </summary>
    private void EnableAllButtons(string highlightChar)
    {
        EnableButton(Buttonㅂ, highlightChar);
        EnableButton(Buttonㅈ, highlightChar);
        EnableButton(Buttonㄷ, highlightChar);
        EnableButton(Buttonㄱ, highlightChar);
        EnableButton(Buttonㅅ, highlightChar);
        EnableButton(Buttonㅛ, highlightChar);
        EnableButton(Buttonㅕ, highlightChar);
        EnableButton(Buttonㅑ, highlightChar);
        EnableButton(Buttonㅐ, highlightChar);
        EnableButton(Buttonㅔ, highlightChar);
        EnableButton(Buttonㅁ, highlightChar);
        EnableButton(Buttonㄴ, highlightChar);
        EnableButton(Buttonㅇ, highlightChar);
        EnableButton(Buttonㄹ, highlightChar);
        EnableButton(Buttonㅎ, highlightChar);
        EnableButton(Buttonㅗ, highlightChar);
        EnableButton(Buttonㅓ, highlightChar);
        EnableButton(Buttonㅏ, highlightChar);
        EnableButton(Buttonㅣ, highlightChar);
        EnableButton(Buttonㅋ, highlightChar);
        EnableButton(Buttonㅌ, highlightChar);
        EnableButton(Buttonㅊ, highlightChar);
        EnableButton(Buttonㅍ, highlightChar);
        EnableButton(Buttonㅠ, highlightChar);
        EnableButton(Buttonㅜ, highlightChar);
        EnableButton(Buttonㅡ, highlightChar);

        // These seven characters have no key of their own and are reachable only through shift.
        // The shift key is coloured instead, and the character is remembered for
        // Shift_Button_Pressed.
        if (highlightChar == "ㅃ" || highlightChar == "ㅉ" || highlightChar == "ㄸ" || highlightChar == "ㄲ" || highlightChar == "ㅆ" || highlightChar == "ㅒ" || highlightChar == "ㅖ")
        {
            doubleButtonToHighlight = highlightChar;
            // Shift turns orange only when its label equals "⌂".
            EnableButton(ButtonShift, "⌂");
        }
        else
        {
            doubleButtonToHighlight = "";
            EnableButton(ButtonShift, "na");
        }
    }

    /// <summary>
    /// Every change is marshalled to the main thread. Calls therefore take effect later and in the
    /// order they were queued, and the label comparison uses the Text at run time.
    /// </summary>
    private void EnableButton(Button button, string highlightChar)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            button.IsEnabled = true;
            button.BackgroundColor = Color.FromHex("313e4e");
            button.TextColor = button.Text == highlightChar ? Colors.Orange : Colors.White;
        });
    }

    /// <summary>
    /// Моля, променете цвета на съвпадащия клавиш на Оранжево 
    /// </summary>
    /// <param name="buttonChars">Нашият остатъчен речник от клавиши</param>
    private void HighlightKey(string buttonChars)
    {
        // The string is walked character by character. The only caller passes one queue entry, so
        // normally one key is coloured.
        buttonChars.ToList().ForEach(buttonChar =>
        {
            // Placeholder that is not part of the layout. For shifted or unknown characters the
            // orange colour lands on it and has no visible effect.
            Button matchingButton = new Button();

            switch (buttonChar.ToString())
            {
                case "ㅂ":
                    matchingButton = Buttonㅂ;
                    break;
                case "ㅈ":
                    matchingButton = Buttonㅈ;
                    break;
                case "ㄷ":
                    matchingButton = Buttonㄷ;
                    break;
                case "ㄱ":
                    matchingButton = Buttonㄱ;
                    break;
                case "ㅅ":
                    matchingButton = Buttonㅅ;
                    break;
                case "ㅛ":
                    matchingButton = Buttonㅛ;
                    break;
                case "ㅕ":
                    matchingButton = Buttonㅕ;
                    break;
                case "ㅑ":
                    matchingButton = Buttonㅑ;
                    break;
                case "ㅐ":
                    matchingButton = Buttonㅐ;
                    break;
                case "ㅔ":
                    matchingButton = Buttonㅔ;
                    break;
                case "ㅁ":
                    matchingButton = Buttonㅁ;
                    break;
                case "ㄴ":
                    matchingButton = Buttonㄴ;
                    break;
                case "ㅇ":
                    matchingButton = Buttonㅇ;
                    break;
                case "ㄹ":
                    matchingButton = Buttonㄹ;
                    break;
                case "ㅎ":
                    matchingButton = Buttonㅎ;
                    break;
                case "ㅗ":
                    matchingButton = Buttonㅗ;
                    break;
                case "ㅓ":
                    matchingButton = Buttonㅓ;
                    break;
                case "ㅏ":
                    matchingButton = Buttonㅏ;
                    break;
                case "ㅣ":
                    matchingButton = Buttonㅣ;
                    break;
                case "ㅋ":
                    matchingButton = Buttonㅋ;
                    break;
                case "ㅌ":
                    matchingButton = Buttonㅌ;
                    break;
                case "ㅊ":
                    matchingButton = Buttonㅊ;
                    break;
                case "ㅍ":
                    matchingButton = Buttonㅍ;
                    break;
                case "ㅠ":
                    matchingButton = Buttonㅠ;
                    break;
                case "ㅜ":
                    matchingButton = Buttonㅜ;
                    break; 
                case "ㅡ":
                    matchingButton = Buttonㅡ;
                    break;
                // For shifted characters the key itself cannot be coloured yet. The shift key is
                // highlighted, and the character is stored for when shift is pressed.
                case "ㄲ":
                case "ㄸ":
                case "ㅃ":
                case "ㅆ":
                case "ㅉ":
                case "ㅒ":
                case "ㅖ":
                    doubleButtonToHighlight = buttonChar.ToString();
                    EnableButton(ButtonShift, "⌂");
                    break;
            }

            // Set directly rather than through EnableButton. It can still be overridden by
            // recolouring updates that are queued and run later on the main thread.
            matchingButton.TextColor = Colors.Orange;
        });
    }

    /// <summary>
    /// Each of these callbacks copies the new bindable value into the matching plain auto-property,
    /// which the rest of the class reads.
    /// </summary>
    private static void SubCharsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((Keyboard)bindable).SubChars = (string)newValue;
    }

    private static void HighlightCharsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((Keyboard)bindable).HighlightChars = (bool)newValue;
    }
    private static void DeleteButtonVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((Keyboard)bindable).DeleteButtonVisible = (bool)newValue;
    }

    private static void ReturnButtonVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((Keyboard)bindable).ReturnButtonVisible = (bool)newValue;
    }

    /// <summary>
    /// Two-way, so each accepted press pushes the builder's returned string back to the bound
    /// source before ButtonHitCommand runs.
    /// </summary>
    public static readonly BindableProperty LastHitButtonTextProperty = BindableProperty.Create("LastHitButtonText", typeof(string), typeof(Keyboard), "", BindingMode.TwoWay);
  
    public string LastHitButtonText
    {
        get => (string)GetValue(LastHitButtonTextProperty);
        set => SetValue(LastHitButtonTextProperty, value);
    }

    /// <summary>
    /// Executed after each accepted key, with a null parameter. Its handler can read
    /// LastHitButtonText, which is already updated.
    /// </summary>
    public static readonly BindableProperty ButtonHitCommandProperty = BindableProperty.Create("ButtonHitCommand", typeof(ICommand), typeof(Keyboard), null, defaultBindingMode: BindingMode.OneWay);

    public ICommand ButtonHitCommand
    {
        get => (ICommand)GetValue(ButtonHitCommandProperty);
        set => SetValue(ButtonHitCommandProperty, value);
    }
    
    public static readonly BindableProperty ReturnHitCommandProperty = BindableProperty.Create("ReturnHitCommand", typeof(ICommand), typeof(Keyboard), null, defaultBindingMode: BindingMode.OneWay);

    public ICommand ReturnHitCommand
    {
        get => (ICommand)GetValue(ReturnHitCommandProperty);
        set => SetValue(ReturnHitCommandProperty, value);
    }
 
    public static readonly BindableProperty DeleteHitCommandProperty = BindableProperty.Create("DeleteHitCommand", typeof(ICommand), typeof(Keyboard), null, defaultBindingMode: BindingMode.OneWay);

    public ICommand DeleteHitCommand
    {
        get => (ICommand)GetValue(DeleteHitCommandProperty);
        set => SetValue(DeleteHitCommandProperty, value);
    }

    /// <summary>
    /// A null command is ignored, and so is one whose CanExecute(null) returns false. No parameter
    /// is ever passed.
    /// </summary>
    public static void Execute(ICommand command)
    {
        if (command == null)
        {
            return;
        }

        if (command.CanExecute(null))
        {
            command.Execute(null);
        }
    }
}
