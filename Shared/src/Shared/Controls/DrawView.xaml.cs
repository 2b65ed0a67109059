/*
 * Turns the control into a square tracing area for one character, drawn on three stacked layouts:
 * a background box and hint label on HintAbsoluteLayoutView, the stroke-drawing views on
 * StrokeAbsoluteLayoutView, and start/end dot buttons on DotAbsoluteLayoutView. OnPropertyChanged
 * waits until the size and all four string properties are usable, then Initialize computes the
 * square and builds every layer once. From then on, WriteView events drive the control.
 * LineComplete moves the model to the next stroke or finishes the character. Reset clears the
 * lines and shows either the hint or the dots. IncorrectStroke publishes an error message. The
 * model, the drawable, the square size and the offsets are shared by every handler, so none of
 * them can run before Initialize.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Shared.Helpers;

namespace Shared.Controls;

[DesignTimeVisible(true)]
public partial class DrawView : ContentView
{
    /// <summary>
    /// Created in Initialize from HintChar and Cords and tracks which stroke the user must draw
    /// next; it stays null until Initialize has run.
    /// </summary>
    private DrawViewModel model;
    /// <summary>
    /// Only one write view is kept; ShowWriteView returns early while this is set, so Initialize
    /// clears it first to allow a fresh one.
    /// </summary>
    private WriteView writeView;
    private WriteViewDrawable writeViewDrawable;

    /// <summary>
    /// Side length of the largest centred square, and the offsets that centre it. For example,
    /// Width 400 and Height 300 give size 300, xOffset 50 and yOffset 0.
    /// </summary>
    private double size;
    private double xOffset;
    private double yOffset;

    private BoxView backgroundBox;
    private CustomLabel hintLabel;

    /// <summary>
    /// Holds every dot button DrawDot has created, so ClearDots can take them off the dot layout.
    /// </summary>
    private List<View> dotViews = new List<View>();
    /// <summary>
    /// Set before Initialize is called, so later changes to size or text do not build the layers a
    /// second time.
    /// </summary>
    private bool initialized;

    public DrawView()
    {
        InitializeComponent();
    }

    public static readonly BindableProperty CordsProperty =
        BindableProperty.Create(nameof(Cords), typeof(string), typeof(DrawView));

    public static readonly BindableProperty RelsProperty =
        BindableProperty.Create(nameof(Rels), typeof(string), typeof(DrawView));

    /// <summary>
    /// OneWayToSource pushes this flag out to the bound source; Initialize sets it to true, and any
    /// reset of the drawing sets it to false.
    /// </summary>
    public static readonly BindableProperty CorrectFirstTimeProperty =
        BindableProperty.Create(nameof(CorrectFirstTime), typeof(bool), typeof(DrawView), true, BindingMode.OneWayToSource);

    #region commands

    public static readonly BindableProperty FullyDoneCommandProperty =
        BindableProperty.Create(
            nameof(FullyDoneCommand),
            typeof(ICommand),
            typeof(DrawView));

    public ICommand FullyDoneCommand
    {
        get => (ICommand)GetValue(FullyDoneCommandProperty);
        set => SetValue(FullyDoneCommandProperty, value);
    }

    public static readonly BindableProperty DoneCommandProperty =
        BindableProperty.Create(
            nameof(DoneCommand),
            typeof(ICommand),
            typeof(DrawView));

    public ICommand DoneCommand
    {
        get => (ICommand)GetValue(DoneCommandProperty);
        set => SetValue(DoneCommandProperty, value);
    }
    public static readonly BindableProperty HideHintCommandProperty =
        BindableProperty.Create(
            nameof(HideHintCommand),
            typeof(ICommand),
            typeof(DrawView));

    public ICommand HideHintCommand
    {
        get => (ICommand)GetValue(HideHintCommandProperty);
        set => SetValue(HideHintCommandProperty, value);
    }
    #endregion

    /// <summary>
    /// The new value itself is never read. Any change, true to false or false to true, calls
    /// ResetForKjDetails, so callers request a reset by toggling it.
    /// </summary>
    public static readonly BindableProperty ResetDrawingFlipFlopProperty =
        BindableProperty.Create(nameof(ResetDrawingFlipFlop), typeof(bool), typeof(DrawView), null, BindingMode.OneWay,
            propertyChanged: (drwView, oldValue, newValue) => { ((DrawView)drwView).ResetForKjDetails(); });

    public bool ResetDrawingFlipFlop
    {
        get => (bool)GetValue(ResetDrawingFlipFlopProperty);
        set => SetValue(ResetDrawingFlipFlopProperty, value);
    }

    public static readonly BindableProperty IsKanaProperty =
        BindableProperty.Create(nameof(IsKana), typeof(bool), typeof(DrawView), false, BindingMode.OneWay);

    public static readonly BindableProperty DrwViewBackgroundColorProperty =
        BindableProperty.Create(nameof(DrwViewBackgroundColor), typeof(Microsoft.Maui.Graphics.Color), typeof(DrawView),
            Colors.Transparent, BindingMode.OneWay);

    public static readonly BindableProperty FontFamilyProperty =
        BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(DrawView), null, BindingMode.OneWay);

    public static readonly BindableProperty HintCharProperty =
        BindableProperty.Create(nameof(HintChar), typeof(string), typeof(DrawView), null, BindingMode.OneWay);

    /// <summary>
    /// Two-way, so the bound source sees each stroke error; it is emptied when the character is
    /// finished.
    /// </summary>
    public static readonly BindableProperty IncorrectStrokeMessageProperty =
        BindableProperty.Create(nameof(IncorrectStrokeMessage), typeof(string), typeof(DrawView), null,
            BindingMode.TwoWay);

    public string IncorrectStrokeMessage
    {
        get => (string)GetValue(IncorrectStrokeMessageProperty);
        set => SetValue(IncorrectStrokeMessageProperty, value);
    }
    public string HintChar
    {
        get => (string)GetValue(HintCharProperty);
        set => SetValue(HintCharProperty, value);
    }

    /// <summary>
    /// The hint is rebuilt only when opacity rises, for example from 0 to 0.10 after a reset.
    /// Lowering the opacity does not touch the label that already exists.
    /// </summary>
    public static readonly BindableProperty HintCharOpacityProperty =
        BindableProperty.Create(nameof(HintCharOpacity), typeof(double), typeof(DrawView), 1.0, BindingMode.TwoWay,
            propertyChanged: (drwView, oldValue, newValue) =>
            {
                if ((double)newValue > (double)oldValue)
                {
                    ((DrawView)drwView).ShowHint();
                }
            });

    public double HintCharOpacity
    {
        get => (double)GetValue(HintCharOpacityProperty);
        set => SetValue(HintCharOpacityProperty, value);
    }

    public static readonly BindableProperty HintCharTextColorProperty =
        BindableProperty.Create(nameof(HintCharTextColor), typeof(Microsoft.Maui.Graphics.Color), typeof(DrawView), Colors.White,
            BindingMode.OneWay);

    /// <summary>
    /// Dots are redrawn only on a false-to-true change; setting this to false does not remove dots
    /// already shown.
    /// </summary>
    public static readonly BindableProperty DotsVisibleProperty =
    BindableProperty.Create(nameof(DotsVisible), typeof(bool), typeof(DrawView), true, BindingMode.TwoWay,
    propertyChanged: (drwView, oldValue, newValue) =>
    {
        if (!(bool)oldValue && ((bool)newValue))
        {
            ((DrawView)drwView).AddDotsForLine();
        }
    });

    public Microsoft.Maui.Graphics.Color HintCharTextColor
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(HintCharTextColorProperty);
        set => SetValue(HintCharTextColorProperty, value);
    }

    public Microsoft.Maui.Graphics.Color DrwViewBackgroundColor
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(DrwViewBackgroundColorProperty);
        set => SetValue(DrwViewBackgroundColorProperty, value);
    }

    public bool IsKana
    {
        get => (bool)GetValue(IsKanaProperty);
        set => SetValue(IsKanaProperty, value);
    }

    public string FontFamily
    {
        get => (string)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    public string Cords
    {
        get => (string)GetValue(CordsProperty);
        set => SetValue(CordsProperty, value);
    }

    public string Rels
    {
        get => (string)GetValue(RelsProperty);
        set => SetValue(RelsProperty, value);
    }

    public bool CorrectFirstTime
    {
        get => (bool)GetValue(CorrectFirstTimeProperty);
        set => SetValue(CorrectFirstTimeProperty, value);
    }

    public bool DotsVisible
    {
        get => (bool)GetValue(DotsVisibleProperty);
        set => SetValue(DotsVisibleProperty, value);
    }

    /// <summary>
    /// Fades the pressed element out over 100 ms; Handle_Released fades it back in over 200 ms.
    /// </summary>
    private void Handle_Pressed(object sender, EventArgs e)
    {
        (sender as VisualElement).FadeTo(0, 100);
    }

    private void Handle_Released(object sender, EventArgs e)
    {
        (sender as VisualElement).FadeTo(1, 200);
    }

    /// <summary>
    /// Layout children are changed through the main thread, because UI children may only be changed
    /// there and some callers run inside posted work.
    /// </summary>
    private void RemoveViewOnMainThread(AbsoluteLayout absoluteLayout, View view)
    {
        MainThread.BeginInvokeOnMainThread(() => {
            absoluteLayout.Children.Remove(view);
        });
    }

    private void AddViewOnMainThread(AbsoluteLayout absoluteLayout, View view)
    {
        MainThread.BeginInvokeOnMainThread(() => {
            absoluteLayout.Children.Add(view);
        });
    }

    /// <summary>
    /// Every property change is logged. Readiness is checked again whenever one of the inputs below
    /// changes, since they can arrive in any order.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        
        System.Console.WriteLine($"DrawView.xaml.cs: {propertyName} Height: {this.Height} Width: {this.Width} X: {X} FontFamily: {FontFamily} HintChar: {HintChar} Cords: {Cords} Rels: {Rels}");

        if (propertyName == nameof(this.Width) || propertyName == nameof(this.Height) ||
            propertyName == nameof(this.FontFamily) || propertyName == nameof(this.HintChar) ||
            propertyName == nameof(this.Cords) || propertyName == nameof(this.Rels) || propertyName == nameof(this.X))
        {
            // Initialization needs both sides larger than 40, X above -1 and all four strings
            // non-empty. After the first success, later changes such as a resize do not recompute
            // the square.
            if (this.initialized == false && this.Height > 40 && this.Width > 40 && this.X > -1 &&
                !string.IsNullOrEmpty(this.FontFamily) && !string.IsNullOrEmpty(this.HintChar) &&
                !string.IsNullOrEmpty(this.Cords) && !string.IsNullOrEmpty(this.Rels))
            {
                this.initialized = true;
                Initialize();
            }
        }
    }

    private void Initialize()
    {
        // Geometry and the model are set up on the main thread. The nested Task.Run then posts the
        // view building back to the main thread as a separate step.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.size = this.Width < this.Height ? this.Width : this.Height;
            this.xOffset = this.Width > this.Height ? (this.Width - this.Height) / 2 : 0;
            this.yOffset = this.Height > this.Width ? (this.Height - this.Width) / 2 : 0;
            this.model = new DrawViewModel(this.HintChar, this.Cords);
            this.CorrectFirstTime = true;

            Task.Run(async () =>
            {
                MainThread.BeginInvokeOnMainThread(() => {
                    // Removes any earlier write view so that ShowWriteView, which skips when one
                    // exists, creates a new one.
                    if (this.writeView != null)
                    {
                        RemoveViewOnMainThread(StrokeAbsoluteLayoutView, this.writeView);
                        this.writeView = null;
                    }

                    // Nothing is drawn without stroke data; the model has already been built
                    // either way.
                    if (!string.IsNullOrEmpty(Cords))
                    {
                        this.DrawBackground();
                        this.ShowHint();
                        this.ShowWriteView();
                        this.AddDotsForLine();
                    }

                    this.initialized = true;
                });
            });
        });
    }

    /// <summary>
    /// Replaces any earlier box with a square of the theme button colour at the centred square's
    /// bounds, behind the hint label on the same layout.
    /// </summary>
    private void DrawBackground()
    {
        if (this.backgroundBox != null)
        {
            RemoveViewOnMainThread(HintAbsoluteLayoutView, this.backgroundBox);
        }

        this.backgroundBox = new BoxView();
        this.backgroundBox.BackgroundColor = Theme.ButtonBackgroundColor;
        var xOffset = this.xOffset;
        Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(this.backgroundBox,
            new Microsoft.Maui.Graphics.Rect(xOffset, this.yOffset, this.size, this.size));
        AddViewOnMainThread(HintAbsoluteLayoutView, this.backgroundBox);
    }

    /// <summary>
    /// Skipped while the whole control is fully transparent. This checks the control's own Opacity,
    /// not HintCharOpacity.
    /// </summary>
    private void ShowHint()
    {
        if (this.Opacity == 0)
        {
            return;
        }

        if (this.hintLabel != null)
        {
            RemoveViewOnMainThread(HintAbsoluteLayoutView, this.hintLabel);
        }

        this.hintLabel = new CustomLabel();
        this.hintLabel.TextColor = this.HintCharTextColor;
        this.hintLabel.Opacity = this.HintCharOpacity;
        this.hintLabel.Text = this.HintChar;
        this.hintLabel.FontFamily = FontFamily;

        // Text scale depends on platform and script. For example, iOS with Korean gives 0.965 and
        // Android with Kanji gives 0.9; every other combination gives 1.
        var textSizePercent = Global.IsIOS && Global.IsKorean ? 0.965 :
            Global.IsIOS && Global.IsKanji ? 0.9 :
            Global.IsAndroid && Global.IsKorean ? 0.915 :
            Global.IsAndroid && Global.IsKanji ? 0.9 :
            1;

        this.hintLabel.TextSizeHorizontalPercent = textSizePercent;
        this.hintLabel.TextSizeVerticalPercent = textSizePercent;

        // Android Korean is nudged down by 0.025 of the size, or up by 0.0425 on Android API 33 or
        // later. iOS Korean uses -0.017 instead.
        var androidKoreanVerticalOffset = 0.025;
        if (Global.IsKorean && System.OperatingSystem.IsAndroidVersionAtLeast(33))
        {
            androidKoreanVerticalOffset = -0.0425;
        }

        var verticalOffset = Global.IsIOS && Global.IsKorean ? -0.017 :
            Global.IsAndroid && Global.IsKorean ? androidKoreanVerticalOffset :
            0;

        this.hintLabel.TextVerticalOffsetPercent = verticalOffset;

        // The label square is scaled and shifted so it stays centred. With ratio 0.95 and size
        // 300, calculatedSize is 285 and calculatedOffset is -7.5, so the label starts 7.5 inside
        // each edge. verticalOffsetPx is 0 because the extra offset is 0.
        var sizeRatioForDeviceAndApp = GetSizeRatioForDeviceAndApp();
        var xYRatio = (sizeRatioForDeviceAndApp - 1) / 2;
        var calculatedSize = this.size * sizeRatioForDeviceAndApp;
        var calculatedOffset = xYRatio * this.size;
        var verticalOffsetPx = calculatedSize * GetExtraVerticalOffsetForDeviceAndApp();
        var drawBackgroundSize = new Microsoft.Maui.Graphics.Rect(xOffset - calculatedOffset, yOffset - calculatedOffset + verticalOffsetPx, calculatedSize, calculatedSize);
        Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(this.hintLabel, drawBackgroundSize);

        AddViewOnMainThread(HintAbsoluteLayoutView, this.hintLabel);
    }

    /// <summary>
    /// Only iOS with Korean shrinks the hint square, to 95 %; every other case keeps full size.
    /// </summary>
    private double GetSizeRatioForDeviceAndApp()
    {
        if (Global.IsIOS && Global.IsKorean)
        {
            return 0.95;
        }

        return 1;
    }

    private double GetExtraVerticalOffsetForDeviceAndApp()
    {
        return 0;
    }

    /// <summary>
    /// A GraphicsView renders strokes through the shared WriteViewDrawable. The WriteView gets the
    /// same bounds on the same layer, receives Rels and the offsets, and its three events drive the
    /// rest of the control.
    /// </summary>
    private void ShowWriteView()
    {
        if (this.writeView != null)
        {
            return;
        }

        var graphicsView = new GraphicsView();
        this.writeViewDrawable = new WriteViewDrawable();
        graphicsView.Drawable = this.writeViewDrawable;
        var rect = new Microsoft.Maui.Graphics.Rect(this.xOffset, this.yOffset, this.size, this.size);
        Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(graphicsView, rect);
        AddViewOnMainThread(StrokeAbsoluteLayoutView, graphicsView);
        this.writeView = new WriteView(this.Rels, graphicsView, this.writeViewDrawable);
        this.writeView.Reset += WriteViewReset;
        this.writeView.LineComplete += WriteViewLineDone;
        this.writeView.IncorrectStroke += WriteViewIncorrectStroke;
        this.writeView.XOffSet = xOffset;
        this.writeView.YOffSet = yOffset;
        Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(this.writeView, rect);
        AddViewOnMainThread(StrokeAbsoluteLayoutView, this.writeView);
    }

    /// <summary>
    /// A reset by the writing view counts as a mistake, so it vibrates, clears CorrectFirstTime and
    /// removes the drawn lines and dots.
    /// </summary>
    private void WriteViewReset(object sender, EventArgs args)
    {
        Global.Vibrate();
        this.CorrectFirstTime = false;

        this.writeViewDrawable.ResetLines();

        ClearDots();

        // If the hint is hidden, raising its opacity to 0.10 redraws it through the property
        // callback. Otherwise the dots are switched on and HideHintCommand runs.
        if (this.HintCharOpacity == 0)
        {
            this.HintCharOpacity = 0.10;
        }
        else
        {
            this.DotsVisible = true;
            Execute(this.HideHintCommand);
        }

        // The model goes back to the first stroke before the dots are redrawn, so the dots mark
        // that first stroke.
        this.model.Reset(this.Cords);
        this.writeViewDrawable.ResetLines();

        AddDotsForLine();
    }

    /// <summary>
    /// Does nothing while dots are hidden. Otherwise it replaces the dots with a start and an end
    /// dot for the model's current stroke; a null stroke leaves no dots.
    /// </summary>
    private void AddDotsForLine()
    {
        if (this.DotsVisible)
        {
            this.ClearDots();

            var stroke = this.model.GetCurrentStroke();
            if (stroke == null)
            {
                return;
            }
            DrawDot(stroke.StartCord, CordType.Start);
            DrawDot(stroke.EndCord, CordType.End);
        }
    }

    /// <summary>
    /// Cords are in a 0–1000 space and a dot is 40 units wide, centred on the point. With size 300
    /// the button is 12 wide; cord (500, 250) with xOffset 50 and yOffset 0 lands at left 194 and
    /// top 69.
    /// </summary>
    private void DrawDot(Cord cord, CordType cordType)
    {
        var buttonSize = CordToPixelLocation(40);
        var button = new Button { CornerRadius = (int)(buttonSize / 2) };
        button.BackgroundColor =
            cordType == CordType.Start ? Theme.StrokeStartColor :
            cordType == CordType.End ? Theme.StrokeEndColor :
            Microsoft.Maui.Graphics.Colors.Transparent;

        var rect = new Microsoft.Maui.Graphics.Rect(CordToPixelLocation(cord.x) + this.xOffset - (buttonSize / 2), CordToPixelLocation(cord.y) + this.yOffset - (buttonSize / 2), buttonSize, buttonSize);
        Microsoft.Maui.Controls.AbsoluteLayout.SetLayoutBounds(button, rect);
        AddViewOnMainThread(DotAbsoluteLayoutView, button);
        this.dotViews.Add(button);
    }

    private void ClearDots()
    {
        this.dotViews.ForEach(o =>
        {
            RemoveViewOnMainThread(DotAbsoluteLayoutView, o);
        });
    }

    /// <summary>
    /// The cast to double keeps the division from being integer division, where 500 / 1000 would
    /// give 0 instead of 0.5.
    /// </summary>
    private double CordToPixelLocation(int cordLocation)
    {
        return (((double)cordLocation / 1000) * this.size);
    }

    /// <summary>
    /// Advances the model after a completed line. Once every stroke is done, it clears the dots,
    /// shows a faint hint, clears the message, runs both done commands and disables the stroke
    /// layer so no more input is taken. Otherwise it shows the next stroke's dots.
    /// </summary>
    private void WriteViewLineDone(object sender, EventArgs args)
    {
        this.model.LineDone();

        if (this.model.Done)
        {
            ClearDots();
            this.HintCharOpacity = 0.10;
            this.IncorrectStrokeMessage = string.Empty;
            Execute(DoneCommand);
            Execute(FullyDoneCommand);
            this.StrokeAbsoluteLayoutView.IsEnabled = false;
        }
        else
        {
            AddDotsForLine();
        }
    }

    /// <summary>
    /// The message is logged, published through IncorrectStrokeMessage and reported to
    /// Global.Singleton. It is sent to the server only when LogIncorrectWritingViewStrokes is set.
    /// </summary>
    private void WriteViewIncorrectStroke(object sender, Shared.EventArguments.WriteViewIncorrectStrokeEventArgs args)
    {
        System.Console.WriteLine(args.ErrorMessage);
        this.IncorrectStrokeMessage = args.ErrorMessage;
        Global.Singleton.StrokeError(this.HintChar, args.ErrorMessage);
        if (Global.LogIncorrectWritingViewStrokes)
        {
            Shared.Server.ServerHelper.SendCommentFireAndForget(
                "Incorrect Stroke", "5: Incorrect Stroke " + this.HintChar + ": " + args.ErrorMessage);
        }
    }

    /// <summary>
    /// Uses writeView, writeViewDrawable and model, so it must only run after Initialize has
    /// created them. The steps match WriteViewReset without the vibration, the hint handling and
    /// the change to CorrectFirstTime.
    /// </summary>
    public void ResetForKjDetails()
    {
        MainThread.BeginInvokeOnMainThread(() => {
            writeView.ResetLines();
            writeViewDrawable.ResetLines();

            ClearDots();

            model.Reset(Cords);
            writeViewDrawable.ResetLines();

            AddDotsForLine();
            this.StrokeAbsoluteLayoutView.IsEnabled = true; // a finished kanji disabled it (WriteViewLineDone): practise again
        });
    }

    /// <summary>
    /// Allows a null command and runs it with a null parameter only when CanExecute(null) agrees.
    /// </summary>
    public static void Execute(ICommand command)
    {
        if (command == null)
            return;
        if (command.CanExecute(null))
        {
            command.Execute(null);
        }
    }
}
