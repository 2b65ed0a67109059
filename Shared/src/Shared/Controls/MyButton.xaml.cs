/*
 * Builds a text button out of three layers stacked in AbsoluteLayoutView: a MAUI Button that
 * supplies the coloured, rounded background, a centred Label that shows the text, and a Border on
 * top that takes taps and runs DoneCommand. Initialize throws the layers away and rebuilds them,
 * on the main thread, whenever the allocated size changes or one of the listed appearance
 * properties changes. The font size is FontSize when that is positive; otherwise
 * FontSizeHelper.MaxFont fits the text into a fraction of the control's box.
 */
using System.Windows.Input;
using Color = Microsoft.Maui.Graphics.Color;
using Rect = Microsoft.Maui.Graphics.Rect;
using Shared.Helpers;

namespace Shared.Controls;

public partial class MyButton : ContentView
{
    /// <summary>
    /// Last allocated size. Initialize lays every layer out over it, and OnSizeAllocated compares
    /// against it to skip rebuilds when the size is unchanged.
    /// </summary>
    double height;
    double width;

    /// <summary>
    /// The current layers, from bottom to top. They are kept so the next rebuild can remove them
    /// from AbsoluteLayoutView before adding new ones.
    /// </summary>
    Button backButton;

    Label label;
    Border topButton;

    /// <summary>
    /// Set on the first positive allocation; together with the stored size it decides whether
    /// OnSizeAllocated rebuilds.
    /// </summary>
    bool alreadyInitialized = false;

    /// <summary>
    /// These bindable properties have no change callbacks. Changes reach the layout through
    /// OnPropertyChanged, which matches every property here except DoneCommand by name.
    /// </summary>
    public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(MyButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty ButtonColorProperty =
        BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(MyButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(MyButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty FormattedTextProperty =
        BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(MyButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty FontFamilyProperty =
        BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(MyButton), null, BindingMode.TwoWay);

    /// <summary>
    /// FontSize and TextHeightPercent act as switches in Initialize: a value above zero selects
    /// that way of sizing the font.
    /// </summary>
    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(double), typeof(MyButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(MyButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty TextHeightPercentProperty =
        BindableProperty.Create(nameof(TextHeightPercent), typeof(double), typeof(MyButton), null, BindingMode.TwoWay);

    /// <summary>
    /// Read only when the top layer is tapped, so rebinding it needs no rebuild.
    /// </summary>
    public static readonly BindableProperty DoneCommandProperty =
        BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(MyButton), null, BindingMode.TwoWay);

    public int CornerRadius
    {
        get => (int)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
    public Color ButtonColor
    {
        get => (Color)GetValue(ButtonColorProperty);
        set => SetValue(ButtonColorProperty, value);
    }
    public string Text
    {
        get => GetValue(TextProperty) as string;
        set => SetValue(TextProperty, value);
    }
    public FormattedString FormattedText
    {
        get => GetValue(FormattedTextProperty) as FormattedString;
        set => SetValue(FormattedTextProperty, value);
    }
    public string FontFamily
    {
        get => (string)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }
    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }
    public Color TextColor
    {
        get => GetValue(TextColorProperty) as Color;
        set => SetValue(TextColorProperty, value);
    }
    public double TextHeightPercent
    {
        get => (double)GetValue(TextHeightPercentProperty);
        set => SetValue(TextHeightPercentProperty, value);
    }
    public ICommand DoneCommand
    {
        get => (ICommand)GetValue(DoneCommandProperty);
        set => SetValue(DoneCommandProperty, value);
    }

    public MyButton()
    {
        InitializeComponent();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Zero or negative sizes are ignored. A rebuild happens only on the first real allocation
        // or when the size really changes; for example, 200x50 arriving twice in a row rebuilds
        // once.
        if (width is > 0 && height is > 0)
        {
            if (!alreadyInitialized || this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;
                alreadyInitialized = true;
                Initialize();
            }
        }
    }

    protected override void OnPropertyChanged(
        [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null
    )
    {
        base.OnPropertyChanged(propertyName);

        // Any of these names, including Opacity from the base view, triggers a full rebuild.
        // Initialize itself returns early until the size, text and font family are all set.
        if (
            propertyName == "LabelText"
            || propertyName == "FontFamily"
            || propertyName == "FontSize"
            || propertyName == "TextColor"
            || propertyName == "ButtonColor"
            || propertyName == "TextHeightPercent"
            || propertyName == "CornerRadius"
            || propertyName == "Opacity"
            || propertyName == "Text"
            || propertyName == "FormattedText"
        )
        {
            Initialize();
        }
    }

    void Initialize()
    {
        // The rebuild is skipped unless the control is at least 1x1, not fully transparent, has
        // Text or FormattedText, and has a FontFamily. FontFamily is required even when
        // FormattedText is shown. When skipped, any previous layers stay in place.
        if (
            width < 1
            || height < 1
            || this.Opacity == 0
            || (string.IsNullOrEmpty(Text) && FormattedText == null)
            || string.IsNullOrEmpty(FontFamily)
        )
        {
            return;
        }

        // Old layers are removed right away. The posted block below removes whatever the fields
        // hold when it runs, so queued rebuilds each clear the layers the previous one added.
        if (backButton is not null)
        {
            AbsoluteLayoutView.Children.Remove(backButton);
        }
        if (label is not null)
        {
            AbsoluteLayoutView.Children.Remove(label);
        }
        if (topButton is not null)
        {
            AbsoluteLayoutView.Children.Remove(topButton);
        }
        // Layer construction is posted to the main thread from a thread-pool task. It therefore
        // runs after this call returns and reads the property values current at that moment.
        Task.Run(() =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (backButton is not null) AbsoluteLayoutView.Children.Remove(backButton);
                if (label is not null) AbsoluteLayoutView.Children.Remove(label);
                if (topButton is not null) AbsoluteLayoutView.Children.Remove(topButton);
                // Bottom layer: a Button used for its background colour and corner radius, sized
                // to the whole control.
                backButton = new Button();
                backButton.Background = ButtonColor;
                backButton.CornerRadius = CornerRadius;
                var backButtonRect = new Rect(0, 0, width, height);
                AbsoluteLayout.SetLayoutBounds(backButton, backButtonRect);
                AbsoluteLayoutView.Children.Add(backButton);

                label = new Label();

                // FormattedText is shown when it is set and its string form is not empty;
                // otherwise plain Text is shown.
                if (FormattedText is not null && !string.IsNullOrEmpty(FormattedText.ToString()))
                {
                    label.FormattedText = FormattedText;

                    double fontSize = 15;
                    // Explicit FontSize comes first. Next, the text is fitted to the full width
                    // and TextHeightPercent of the height; for example, height 50 at 40 percent
                    // gives a 20-unit-high box. Otherwise it is fitted to 90% of the width and 65%
                    // of the height.
                    if (FontSize > 0)
                    {
                        fontSize = FontSize;
                    }
                    else if (TextHeightPercent > 0)
                    {
                        fontSize = FontSizeHelper.MaxFont(
                            FormattedText.ToString(),
                            FontFamily,
                            width,
                            height * (TextHeightPercent / 100)
                        );
                    }
                    else
                    {
                        fontSize = FontSizeHelper.MaxFont(
                            FormattedText.ToString(),
                            FontFamily,
                            width * 0.9,
                            height * 0.65
                        );
                    }
                    // The computed size is applied to each span. The label's own TextColor,
                    // FontFamily and FontSize are not set in this branch.
                    foreach (Span span in label.FormattedText.Spans)
                    {
                        System.Console.WriteLine(
                            $"=======================> {FormattedText.ToString()}  font size: {fontSize}"
                        );
                        span.FontSize = fontSize;
                    }
                }
                else
                {
                    label.Text = Text;
                    label.TextColor = TextColor;
                    label.FontFamily = FontFamily;
                    // Same three-way choice as for formatted text, but the default box is 85% of
                    // the width; for example, 200x50 fits into 170x32.5.
                    if (FontSize > 0)
                    {
                        label.FontSize = FontSize;
                    }
                    else if (TextHeightPercent > 0)
                    {
                        label.FontSize = FontSizeHelper.MaxFont(
                            Text,
                            FontFamily,
                            width,
                            height * (TextHeightPercent / 100)
                        );
                    }
                    else
                    {
                        label.FontSize = FontSizeHelper.MaxFont(
                            Text,
                            FontFamily,
                            width * 0.85,
                            height * 0.65
                        );
                    }
                }
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.VerticalTextAlignment = TextAlignment.Center;
                // Per-font vertical nudge of the label. AppleMyungjo moves down by 10% of the font
                // size and the Hiragino font moves up by 10%, so size 20 shifts by 2 units; any
                // other font gets no shift. In the formatted branch the label's default FontSize
                // is used here.
                var diff =
                    FontFamily == "AppleMyungjo" ? label.FontSize * 0.1
                    : FontFamily == "hiramarupro.otf#Hiragino Maru Gothic ProN" ? label.FontSize * -0.10
                    : 0;
                var rect = new Rect(0, diff, width, height);
                AbsoluteLayout.SetLayoutBounds(label, rect);
                AbsoluteLayoutView.Children.Add(label);

                // Top layer: a Border covering the whole control. It sits above the Button and
                // Label and carries the only gesture recognizer added here.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (object s, TappedEventArgs e) =>
                {
                    ButtonHit();
                };

                topButton = new Border();
                topButton.GestureRecognizers.Add(tapGestureRecognizer);
                topButton.Background = Color.FromRgba(0, 0, 1, 1);
                backButton.CornerRadius = CornerRadius;
                backButtonRect = new Rect(0, 0, width, height);
                AbsoluteLayout.SetLayoutBounds(topButton, backButtonRect);
                AbsoluteLayoutView.Children.Add(topButton);
            });
        });
    }

    /// <summary>
    /// Tap handler for the top layer; passes the currently bound DoneCommand to Execute.
    /// </summary>
    void ButtonHit()
    {
        Execute(DoneCommand);
    }

    /// <summary>
    /// Runs the command with a null parameter when CanExecute(null) allows it. A null command or a
    /// refusal does nothing.
    /// </summary>
    public static void Execute(ICommand command)
    {
        if (command == null)
            return;

        if (command.CanExecute(null))
            command.Execute(null);
    }
}
