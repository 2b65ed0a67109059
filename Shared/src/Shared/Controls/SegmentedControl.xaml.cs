/*
 * Draws a row or grid of text segments in an AbsoluteLayout, with a sliding highlight box behind
 * the selected one. When a watched property or the size changes, Draw rebuilds every child: the
 * background first, then the highlight box, then two stacked buttons per option, so later children
 * sit on top. A tap goes through ButtonHit, which animates the box, cross-fades the button pairs,
 * pushes the tapped text out through SelectedTextToSource and runs the command for that index.
 * Draw and the tap path share the cached cell size and CountPerRow, so any moves must come from
 * the same Draw as the children being moved.
 */
using System.Windows.Input;

namespace Shared.Controls;

public partial class SegmentedControl : ContentView
{
    /// <summary>
    /// Size of one segment cell, recomputed by each Draw and used for the highlight box and for
    /// every button's bounds.
    /// </summary>
    private double selectionBackgroundWidth;
    private double selectionBackgroundHeight;
    private BoxView selectionBoxView;
    /// <summary>
    /// CountPerRow is the number of columns; the position helpers derive the column and row of an
    /// option index from it.
    /// </summary>
    private int TotalCount;
    private int CountPerRow;

    /// <summary>
    /// Duration in milliseconds for both the fade and the slide animations; the margin below is the
    /// gap between cells and around the outer edge.
    /// </summary>
    private uint TransitionMS = 150;
    private int Selection_Background_Margin = 2;

    private List<string> options = new List<string>();
    /// <summary>
    /// Parallel lists in option order: whiteButtons hold the selected-color copies and blueButtons
    /// the normal-color copies, so SetButtonTextColors can pair them by index.
    /// </summary>
    private List<Button> whiteButtons = new List<Button>();
    private List<Button> blueButtons = new List<Button>();
    /// <summary>
    /// Layout origin of the current highlight box, used to turn absolute cell positions into
    /// translations; -1 marks that no origin has been recorded since the last DrawSelectionBox.
    /// </summary>
    private double InitialSelectionX = -1;
    private double InitialSelectionY = -1;

    public SegmentedControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// These CLR values are what Draw reads; the matching bindable property callbacks copy bound
    /// values into them. The default OptionsCSV yields three segments.
    /// </summary>
    public string OptionsCSV { get; set; } = "Option 1,Option 2,Option 3";
    public int Rows { get; set; } = 1;
    public string SelectedText { get; set; } = "";

    public Color BackgroundColor { set; get; } = new Color(226, 226, 228);
    public Color BackLabelTextColor { set; get; } = new Color(36, 49, 67);
    public Color SelectedLabelTextColor { set; get; } = new Color(226, 226, 228);
    public Color SelectionBackgroundColor { set; get; } = new Color(36, 49, 67);
    /// <summary>
    /// Triggers a full redraw for size changes and for the control's own bindable properties; any
    /// other property change is ignored.
    /// </summary>
    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == "Width" ||
            propertyName == "Height" || propertyName == "OptionsCSV" ||
            propertyName == "BackgroundColor" || propertyName == "Rows" ||
            propertyName == "SelectedText" || propertyName == "BackLabelTextColor" ||
            propertyName == "SelectedLabelTextColor" || propertyName == "SelectionBackgroundColor")
        {
            // MAUI reports Width and Height as -1 before the first layout pass, so no drawing
            // happens until the control has been measured.
            if (Height > -1 && Width > -1)
            {
                // Draw replaces visual children, which has to happen on the main thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Draw();
                });
            }
        }
    }

    /// <summary>
    /// Rebuilds everything from scratch; clearing the layout and both button lists first keeps
    /// repeated redraws from piling up views or leaving stale entries in the index-based lists.
    /// </summary>
    private void Draw()
    {
        LabelAbsoluteLayoutView.Children.Clear();
        whiteButtons.Clear();
        blueButtons.Clear();
        options.Clear();
        // Split keeps each piece as is: an empty OptionsCSV gives one empty segment, and spaces
        // after commas stay part of the text. Option text is also the selection key, so duplicate
        // texts resolve to the first match.
        options = OptionsCSV.Split(',').ToList();
        TotalCount = options.Count;
        // Columns are rounded up so every option fits; 5 options in 2 rows gives ceil(2.5) = 3
        // columns and one empty cell. Rows must be at least 1 because it is a divisor here and
        // below.
        CountPerRow = (int)Math.Ceiling(options.Count * 1.0 / Rows);

        //Make size of background = total width minus margins between views
        int xMargins = Selection_Background_Margin * (CountPerRow + 1);
        // Example: Width 300 with 3 columns leaves 300 - 2*4 = 292, so each cell is about 97.33
        // wide.
        double xSpace = this.Width - xMargins;
        selectionBackgroundWidth = xSpace / CountPerRow;

        double yMargins = Selection_Background_Margin * 2;
        double ySpace = this.Height - yMargins;
        // Only a top and a bottom margin are subtracted; with Height 40 and 1 row, a cell is 36
        // high.
        selectionBackgroundHeight = ySpace / Rows;

        //Draw background first
        DrawBackground();

        //Default selection position 0
        int selectedPosition = 0;
        // An empty or unmatched SelectedText falls back to the first option.
        int index = options.IndexOf(SelectedText);
        if (index > -1)
        {
            selectedPosition = index;
        }

        // The box is added before the buttons so the buttons lie above it and stay readable and
        // tappable.
        DrawSelectionBox(selectedPosition);
        DrawButtons(selectedPosition);
    }
    /// <summary>
    /// Places two buttons per option in the same cell. The selected-color copy is visible only at
    /// the selected index and the normal-color copy everywhere else, so a selection change is a
    /// cross-fade, not a recolor.
    /// </summary>
    private void DrawButtons(int selectedIndex)
    {
        int index = 0;
        options.ForEach(o =>
        {
            bool white = index == selectedIndex;

            DrawTapButton(index, o, true, white);
            DrawTapButton(index, o, false, !white);
            index++;
        });
    }
    /// <summary>
    /// The white flag chooses the text color and which list the button joins; visible sets its
    /// starting opacity.
    /// </summary>
    private void DrawTapButton(int index, string text, bool white, bool visible)
    {
        // Declared before creation so the command lambda can capture this exact instance and hand
        // it to ButtonHit.
        Button newButton = null;
        newButton = new()
        {
            Text = text,
            FontSize = 14,
            BackgroundColor = Colors.Transparent,
            TextColor = white ? SelectedLabelTextColor : BackLabelTextColor,
            Command = new Command(() => ButtonHit(newButton)),
            Opacity = visible ? 1 : 0,
            Padding = 0,
            Margin = 0
        };
        if (white)
        {
            whiteButtons.Add(newButton);
        }
        else
        {
            blueButtons.Add(newButton);
        }

        double x = GetXPositionForSelection(index);
        double y = GetYPositionForSelection(index);

        // Buttons use the same cell rectangles as the highlight box, so each pair lines up exactly
        // over its cell.
        var rect = new Rect(x, y, selectionBackgroundWidth, selectionBackgroundHeight);
        AbsoluteLayout.SetLayoutBounds(newButton, rect);
        LabelAbsoluteLayoutView.Children.Add(newButton);
    }
    /// <summary>
    /// Relies on both lists being in option order, as DrawButtons builds them. Each FadeTo is
    /// started without awaiting, so all fades run together.
    /// </summary>
    private void SetButtonTextColors(int selectedIndex)
    {
        int index = 0;
        whiteButtons.ForEach(o =>
        {
            int opacity = index == selectedIndex ? 1 : 0;
            o.FadeTo(opacity, TransitionMS);
            index++;
        });
        index = 0;
        blueButtons.ForEach(o =>
        {
            int opacity = index == selectedIndex ? 0 : 1;
            o.FadeTo(opacity, TransitionMS);
            index++;
        });
    }
    /// <summary>
    /// Runs for a tap on either copy of a button. The index comes from the text, so two options
    /// with the same text both act as the first of them.
    /// </summary>
    private void ButtonHit(Button button)
    {
        int selectedPosition = options.IndexOf(button.Text);
        MoveSelection(selectedPosition);
        // The tapped text leaves through the OneWayToSource property; SelectedText itself is not
        // written here.
        SelectedTextToSource = button.Text;

        // Commands exist only for indexes 0 to 10; a tap on a later option moves the box but runs
        // no command.
        switch (selectedPosition)
        {
            case 0: Execute(SelectedZerothCommand); break;
            case 1: Execute(SelectedFirstCommand); break;
            case 2: Execute(SelectedSecondCommand); break;
            case 3: Execute(SelectedThirdCommand); break;
            case 4: Execute(SelectedForthCommand); break;
            case 5: Execute(SelectedFifthCommand); break;
            case 6: Execute(SelectedSixthCommand); break;
            case 7: Execute(SelectedSeventhCommand); break;
            case 8: Execute(SelectedEighthCommand); break;
            case 9: Execute(SelectedNinthCommand); break;
            case 10: Execute(SelectedTenthCommand); break;
        }
    }
    /// <summary>
    /// Moves the box by translation and leaves its layout bounds alone, so TranslateTo offsets are
    /// measured from where DrawSelectionBox placed it.
    /// </summary>
    private void MoveSelection(int selectedPosition)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            SetButtonTextColors(selectedPosition);

            double x = GetRelativeXPositionForSelection(selectedPosition);
            double y = GetRelativeYPositionForSelection(selectedPosition);
            // Example: a box drawn at index 0 has origin x = 2; moving to index 2 at x ≈ 200.67
            // translates by about 198.67, and moving back to index 0 gives 0.
            selectionBoxView.TranslateTo(x, y, TransitionMS);
        });
    }
    /// <summary>
    /// The first call after the origin is reset returns the absolute position and stores it; later
    /// calls return the distance from that origin, which is what a translation needs.
    /// </summary>
    private double GetRelativeXPositionForSelection(int selectedPosition)
    {
        double absoluteX = GetXPositionForSelection(selectedPosition);
        if (InitialSelectionX == -1)
        {
            InitialSelectionX = absoluteX;
            return absoluteX;
        }
        else
        {
            //Make relative
            return absoluteX - InitialSelectionX;
        }
    }
    private double GetRelativeYPositionForSelection(int selectedPosition)
    {
        double absoluteY = GetYPositionForSelection(selectedPosition);
        if (InitialSelectionY == -1)
        {
            InitialSelectionY = absoluteY;
            return absoluteY;
        }
        else
        {
            //Make relative
            return absoluteY - InitialSelectionY;
        }
    }
    /// <summary>
    /// The column is the remainder by the column count; x adds one margin for each column up to and
    /// including this one, plus the widths of earlier cells. With 3 columns of 97.33 and margin 2,
    /// index 2 gives 3*2 + 2*97.33 ≈ 200.67 and ends at 298, leaving a 2 margin on the right.
    /// </summary>
    private double GetXPositionForSelection(int selectedPosition)
    {
        int remainder = selectedPosition % CountPerRow;
        //Make space
        double x = (remainder + 1) * Selection_Background_Margin + remainder * selectionBackgroundWidth;
        return x;
    }
    private double GetYPositionForSelection(int selectedPosition)
    {
        // The row is the integer quotient; with 3 columns, index 4 falls in row 1, column 1.
        double row = Math.Floor(selectedPosition * 1.0 / CountPerRow);

        //Make space
        double y = (row + 1) * Selection_Background_Margin + row * selectionBackgroundHeight;
        return y;
    }
    /// <summary>
    /// Replaces any earlier box and resets the origin so this box's layout position becomes the
    /// base for later translations; without the reset, the first relative call here would return an
    /// offset instead of an absolute position.
    /// </summary>
    private void DrawSelectionBox(int selectedPosition)
    {
        if (selectionBoxView != null)
        {
            LabelAbsoluteLayoutView.Children.Remove(selectionBoxView);
        }
        InitialSelectionX = -1;
        InitialSelectionY = -1;
        double x = GetRelativeXPositionForSelection(selectedPosition);
        double y = GetRelativeYPositionForSelection(selectedPosition);
        selectionBoxView = new()
        {
            Color = SelectionBackgroundColor,
            CornerRadius = 4
        };
        var rect = new Rect(x, y, selectionBackgroundWidth, selectionBackgroundHeight);
        AbsoluteLayout.SetLayoutBounds(selectionBoxView, rect);
        LabelAbsoluteLayoutView.Children.Add(selectionBoxView);
    }
    /// <summary>
    /// Spans the whole control at its current size and is added first, so it lies beneath
    /// everything else.
    /// </summary>
    private void DrawBackground()
    {
        BoxView background = new()
        {
            Color = BackgroundColor,
            CornerRadius = 5
        };
        var rect = new Rect(0, 0, Width, Height);
        AbsoluteLayout.SetLayoutBounds(background, rect);
        LabelAbsoluteLayoutView.Children.Add(background);
    }
    /// <summary>
    /// A null command is skipped, and one whose CanExecute returns false is not run; both calls
    /// pass a null parameter.
    /// </summary>
    public static void Execute(ICommand command)
    {
        if (command == null)
        {
            return;
        }
        else if (command.CanExecute(null))
        {
            command.Execute(null);
        }
    }
    #region Properties
    /// <summary>
    /// Each bindable property's changed callback copies the new value into the CLR property of the
    /// same name, which is what Draw and the tap path read.
    /// </summary>
    public static readonly BindableProperty OptionsCSVProperty = BindableProperty.Create("OptionsCSV",
    typeof(string), typeof(SegmentedControl), "Option 1,Option 2,Option 3",
    BindingMode.OneWay, propertyChanged: OptionsCSVPropertyChanged);
    private static void OptionsCSVPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var page = (SegmentedControl)bindable;
        page.OptionsCSV = (string)newValue;
    }

    public static readonly BindableProperty RowsProperty = BindableProperty.Create("Rows",
    typeof(int), typeof(SegmentedControl), 1,
    BindingMode.OneWay, propertyChanged: RowsPropertyChanged);
    private static void RowsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var page = (SegmentedControl)bindable;
        page.Rows = (int)newValue;

    }

    public static readonly BindableProperty SelectedTextProperty = BindableProperty.Create("SelectedText",
    typeof(string), typeof(SegmentedControl), "",
    BindingMode.TwoWay, propertyChanged: SelectedTextPropertyChanged);
    private static void SelectedTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var page = (SegmentedControl)bindable;
        page.SelectedText = (string)newValue;
    }

    /// <summary>
    /// OneWayToSource means the control writes this value out to the bound source rather than
    /// reading it in.
    /// </summary>
    public static readonly BindableProperty SelectedTextToSourceProperty = BindableProperty.Create("SelectedTextToSource",
    typeof(string), typeof(SegmentedControl), "",
    BindingMode.OneWayToSource, propertyChanged: SelectedTextToSourcePropertyChanged);
    private static void SelectedTextToSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var page = (SegmentedControl)bindable;
        page.SelectedTextToSource = (string)newValue;
    }
    public string SelectedTextToSource
    {
        set { SetValue(SelectedTextToSourceProperty, value); }
        get { return (string)GetValue(SelectedTextToSourceProperty); }
    }

    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor",
    typeof(Color), typeof(SegmentedControl), new Color(226, 226, 228),
    BindingMode.OneWay, propertyChanged: BackgroundColorPropertyChanged);
    private static void BackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var page = (SegmentedControl)bindable;
        page.BackgroundColor = (Color)newValue;
    }

    public static readonly BindableProperty BackLabelTextColorProperty = BindableProperty.Create("BackLabelTextColor",
    typeof(Color), typeof(SegmentedControl), new Color(36, 49, 67),
    BindingMode.OneWay, propertyChanged: BackLabelTextColorPropertyChanged);
    private static void BackLabelTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var page = (SegmentedControl)bindable;
        page.BackLabelTextColor = (Color)newValue;
    }

    public static readonly BindableProperty SelectLabelTextColorProperty = BindableProperty.Create("SelectedLabelTextColor",
    typeof(Color), typeof(SegmentedControl), new Color(226, 226, 228),
    BindingMode.OneWay, propertyChanged: SelectLabelTextColorPropertyChanged);
    /// <summary>
    /// Refers to the same BindableProperty object as SelectLabelTextColorProperty, so both field
    /// names denote one property registered as SelectedLabelTextColor.
    /// </summary>
    public static readonly BindableProperty SelectedLabelTextColorProperty = SelectLabelTextColorProperty;
    private static void SelectLabelTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var page = (SegmentedControl)bindable;
        page.SelectedLabelTextColor = (Color)newValue;
    }

    public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create("SelectionBackgroundColor",
    typeof(Color), typeof(SegmentedControl), new Color(36, 49, 67),
    BindingMode.OneWay, propertyChanged: SelectionBackgroundColorPropertyChanged);
    private static void SelectionBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var page = (SegmentedControl)bindable;
        page.SelectionBackgroundColor = (Color)newValue;
    }

    //Option Commands
    public static readonly BindableProperty SelectedZerothCommandProperty = BindableProperty.Create("SelectedZerothCommand",
   typeof(ICommand), typeof(SegmentedControl), null,
   BindingMode.OneWay);
    /// <summary>
    /// Commands 0 through 10 are chosen by the tapped index in ButtonHit; each defaults to null,
    /// which Execute skips.
    /// </summary>
    public ICommand SelectedZerothCommand
    {
        set { SetValue(SelectedZerothCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedZerothCommandProperty); }
    }
    public static readonly BindableProperty SelectedFirstCommandProperty = BindableProperty.Create("SelectedFirstCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedFirstCommand
    {
        set { SetValue(SelectedFirstCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedFirstCommandProperty); }
    }
    public static readonly BindableProperty SelectedSecondCommandProperty = BindableProperty.Create("SelectedSecondCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedSecondCommand
    {
        set { SetValue(SelectedSecondCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedSecondCommandProperty); }
    }
    public static readonly BindableProperty SelectedThirdCommandProperty = BindableProperty.Create("SelectedThirdCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedThirdCommand
    {
        set { SetValue(SelectedThirdCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedThirdCommandProperty); }
    }
    public static readonly BindableProperty SelectedForthCommandProperty = BindableProperty.Create("SelectedForthCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedForthCommand
    {
        set { SetValue(SelectedForthCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedForthCommandProperty); }
    }
    public static readonly BindableProperty SelectedFifthCommandProperty = BindableProperty.Create("SelectedFifthCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedFifthCommand
    {
        set { SetValue(SelectedFifthCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedFifthCommandProperty); }
    }
    public static readonly BindableProperty SelectedSixthCommandProperty = BindableProperty.Create("SelectedSixthCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedSixthCommand
    {
        set { SetValue(SelectedSixthCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedSixthCommandProperty); }
    }
    public static readonly BindableProperty SelectedSeventhCommandProperty = BindableProperty.Create("SelectedSeventhCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedSeventhCommand
    {
        set { SetValue(SelectedSeventhCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedSeventhCommandProperty); }
    }
    public static readonly BindableProperty SelectedEighthCommandProperty = BindableProperty.Create("SelectedEighthCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedEighthCommand
    {
        set { SetValue(SelectedEighthCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedEighthCommandProperty); }
    }
    public static readonly BindableProperty SelectedNinthCommandProperty = BindableProperty.Create("SelectedNinthCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedNinthCommand
    {
        set { SetValue(SelectedNinthCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedNinthCommandProperty); }
    }
    public static readonly BindableProperty SelectedTenthCommandProperty = BindableProperty.Create("SelectedTenthCommand",
    typeof(ICommand), typeof(SegmentedControl), null,
    BindingMode.OneWay);
    public ICommand SelectedTenthCommand
    {
        set { SetValue(SelectedTenthCommandProperty, value); }
        get { return (ICommand)GetValue(SelectedTenthCommandProperty); }
    }

    #endregion Properties

}
