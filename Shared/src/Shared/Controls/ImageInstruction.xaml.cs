/*
 * Shows an instruction overlay: a translucent black layer over the whole view, a light rounded
 * panel sized from the view, and inside the panel an image, a coloured sentence and, after four
 * seconds, an OK button that runs DoneCommand. Whenever width, height or visibility changes and
 * the view is visible with a known size, the overlay is rebuilt from scratch. Each rebuild
 * computes the panel size before its position, because the position steps read the size. A
 * generation counter, shared by redraws and the delayed button task, stops an outdated task from
 * adding a button.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;

namespace Shared.Controls;

    [DesignTimeVisible(true)]
public partial class ImageInstruction : ContentView
{
    /// <summary>
    /// Backs DoneCommand, binds two-way by default and starts as null, so OK does nothing until a
    /// command is set.
    /// </summary>
    public static readonly BindableProperty DoneCommandProperty = BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(Hint), null, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>
    /// Panel geometry written by the Calc methods in Draw and read by every drawing step.
    /// </summary>
    double widthOfBackground;
    double heightOfBackground;
    double startXOfBackground;
    double startYOfBackground;

    /// <summary>
    /// Fractions of the view size that cap the panel; 0.3 places 30% of the leftover vertical space
    /// above the panel.
    /// </summary>
    double MAX_WIDTH_PERCENT = 0.9;
    double MAX_HEIGHT_PERCENT = 0.97;
    double PERCENT_Y_ABOVE_BACKGROUND = 0.3;

    double cornerRadius;

    /// <summary>
    /// Bumped on every Draw so the delayed OK button can tell whether its draw is still current.
    /// </summary>
    int drawGeneration;

    double BACKGROUND_CORNER_RADIUS = 12;


    public ImageInstruction()
    {
        InitializeComponent();
    }

    public ICommand DoneCommand
    {
        get => (ICommand)GetValue(DoneCommandProperty);
        set => SetValue(DoneCommandProperty, value);
    }


    /// <summary>
    /// Width and Height are -1 before layout, so drawing waits for a real size; Draw is posted to
    /// the main thread because it changes the children.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(Width) || propertyName == nameof(Height) || propertyName == nameof(IsVisible))
        {
            if (Height > -1 && Width > -1 && IsVisible)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Draw();
                });

            }
        }

    }

    private void Draw()
    {
        // Clearing first keeps repeated size changes from stacking overlays, and the bump
        // invalidates any pending button.
        AbsoluteLayoutView.Children.Clear();
        drawGeneration++;

        cornerRadius = BACKGROUND_CORNER_RADIUS;


        CalcWidthOfBackground();
        CalcHeightOfBackground();

        CalcStartXOfBackground();
        CalcStartYOfBackground();

        DrawDarkBackground();
        DrawBackground();
        DrawContent();
    }

    /// <summary>
    /// Width is the smaller of 300 and 90% of the view: a 320 wide view gives max 288, so 288; a
    /// 400 wide view gives 360, so 300.
    /// </summary>
    private void CalcWidthOfBackground()
    {
        double totalWidth = this.Width;
        var required = 300;
        var max = totalWidth * MAX_WIDTH_PERCENT;

        widthOfBackground = required > max ? max : required;

        if (Global.IsDebug)
        {
            Console.WriteLine($"**** Hint Background: {widthOfBackground}  (dev: {totalWidth} req: {required}, max: {max})");
        }
    }

    /// <summary>
    /// Height is the smaller of 400 and 97% of the view height.
    /// </summary>
    private void CalcHeightOfBackground()
    {
        double totalHeight = this.Height;
        var required = 400; // temp
        var max =  totalHeight * MAX_HEIGHT_PERCENT;

        heightOfBackground = required > max ? max : required;

        if (Global.IsDebug)
        {
            Console.WriteLine($"**** Hint Background: {totalHeight}  (dev: {totalHeight} req: {required}, max: {max})");
        }
    }

    /// <summary>
    /// Centres the panel, rounded to one decimal: view 400 and panel 300 give 50.
    /// </summary>
    private void CalcStartXOfBackground()
    {
        startXOfBackground = Math.Round((this.Width - widthOfBackground) / 2.0, 1);
    }

    /// <summary>
    /// View 800 tall and panel 400 leave 400 spare; 30% of it puts the panel top at 120.
    /// </summary>
    private void CalcStartYOfBackground()
    {
        startYOfBackground = Math.Round((this.Height - heightOfBackground) * PERCENT_Y_ABOVE_BACKGROUND, 1);
    }


    private void DrawDarkBackground()
    {
        var panel = new BoxView()
        {
            Color = Colors.Black,
            Opacity = 0.6
        };

        // Extends 100 above and below the view so the dim layer covers past both edges.
        var rect = new Rect(0, -100, this.Width, this.Height + 200);

        AbsoluteLayout.SetLayoutBounds(panel, rect);
        this.AbsoluteLayoutView.Children.Add(panel);
    }

    private void DrawBackground()
    {
        var panel = new BoxView()
        {
            Color = Microsoft.Maui.Graphics.Color.FromArgb("#ecf0f1"),
            CornerRadius = cornerRadius
        };

        var rect = new Rect(startXOfBackground, startYOfBackground, widthOfBackground, heightOfBackground);

        AbsoluteLayout.SetLayoutBounds(panel, rect);
        this.AbsoluteLayoutView.Children.Add(panel);
    }

    /// <summary>
    /// Stacks image, label and button down from the panel top with 20 gaps: image at +20, label at
    /// +240, button at +340, ending at +380 in a 400 panel; these fixed sizes do not shrink when
    /// the panel height is capped lower.
    /// </summary>
    void DrawContent()
    {
        var rect = new Rect();

        var pad = 20;

        var imageWidth = 200;
        var imageHeight = 200;

        
        var horizPadding = 20;

        var textWidth = widthOfBackground - 2.0 * horizPadding;

        var textHeight = 80;

        // Offset within the panel; the panel's X is added when the bounds are set.
        var xStartOfImage = (widthOfBackground - imageWidth) / 2;


        var buttonHeight = 40;

        var yStartOfImage = startYOfBackground + pad;
        var yStartOfLabel = yStartOfImage + imageHeight + pad;
        var yStartOfButton = yStartOfLabel + textHeight + pad;

        var image = new Image
        {
            Source = "i1a_writinglessons.png"
        };

        rect = new Rect(startXOfBackground + xStartOfImage, yStartOfImage, imageWidth, imageHeight);
        AbsoluteLayout.SetLayoutBounds(image, rect);
        this.AbsoluteLayoutView.Children.Add(image);


        // Only the words green and red take theme colours; the rest is black.
        var formattedString = new FormattedString
        {
            Spans =
                {
                        new Span
                        {
                            Text = "Remember to draw each stroke from the ",
                            TextColor= Colors.Black
                        },
                        new Span
                        {
                            Text = "green ",
                            TextColor = Theme.FlatGreenDarker,
                        },
                        new Span
                        {
                            Text = "to the ",
                            TextColor= Colors.Black
                        },
                        new Span
                        {
                            Text = "red",
                            TextColor = Theme.FlatRed,
                        },
                        new Span
                        {
                            Text = " dot.",
                            TextColor= Colors.Black
                        },
                 }
        };

        var label = new Label()
        {
            FormattedText = formattedString,
            FontSize = 22,
            MaxLines = 5
        };

        rect = new Rect(startXOfBackground + horizPadding, yStartOfLabel, textWidth, textHeight);

        AbsoluteLayout.SetLayoutBounds(label, rect);
        this.AbsoluteLayoutView.Children.Add(label);

        

        // Captured now, because a later Draw within the delay would change drawGeneration and the
        // check below would then drop this button.
        var generation = drawGeneration;
        Task.Run(async () =>
        {
            // show ok button after 4 secs
            await Task.Delay(4 * 1000);
            // The delay runs off the main thread, so adding the button is posted back to it.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (generation != drawGeneration)
                    return;

                var button = new Button
                {
                    Text = "OK",
                    FontSize = 28,
                    CornerRadius = 8,
                    BackgroundColor = Theme.FlatGreen,
                    TextColor = Colors.White,
                    Command = new Command(() => OKButtonHit())
                };


                
                rect = new Rect(startXOfBackground + horizPadding, yStartOfButton, textWidth, buttonHeight);
                AbsoluteLayout.SetLayoutBounds(button, rect);
                this.AbsoluteLayoutView.Children.Add(button);

                

            });
        });

    }


    private void OKButtonHit()
    {
        Execute(DoneCommand);
    }

    /// <summary>
    /// Ignores a null command and runs a command only when CanExecute(null) is true, always passing
    /// null.
    /// </summary>
    public static void Execute(ICommand command)
    {
        if (command is null)
            return;

        if(command.CanExecute(null))
            command.Execute(null);
    }

}

/// <summary>
/// Plain Label subclass; the shown code adds no behaviour.
/// </summary>
public class JustifiedLabel : Label
{
    public JustifiedLabel()
    {
        
    }
}
