/*
 * Draws a rounded progress bar out of BoxViews in an AbsoluteLayout: a full-width track in
 * Theme.ButtonBackgroundColor with a fill in Theme.ProgBarColor on top, whose length follows
 * ProgressPercent. Each redraw clears all children and rebuilds them on the main thread. A redraw
 * is triggered by a ProgressPercent change through the bindable property, or by a change of Width
 * or Height.
 */
using Shared.Helpers;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;
using Rect = Microsoft.Maui.Graphics.Rect;

namespace Shared.Controls;

[System.ComponentModel.DesignTimeVisible(true)]
public partial class ProgBar : ContentView
{
    public static readonly BindableProperty ProgressPercentProperty = BindableProperty.Create(
        nameof(ProgressPercent),
        typeof(double),
        typeof(double),
        0.0,
        BindingMode.TwoWay,
        propertyChanged: ProgressIntPropertyChanged
    );

    public double ProgressPercent { get; set; }

    static void ProgressIntPropertyChanged(
        BindableObject bindable,
        object oldValue,
        object newValue
    )
    {
        // Copies the new bound value into the ProgressPercent property that Draw reads, then
        // queues a redraw.
        ProgBar control = (ProgBar)bindable;
        control.ProgressPercent = (double)newValue;
        control.UpdateProgressPercentage();
    }

    public ProgBar()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(
        [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null
    )
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == "Width" || propertyName == "Height")
        {
            // Width and Height are -1 before layout, so redraws wait until the size is measured.
            if (Height > -1 && Width > -1)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Draw();
                });
            }
        }
    }

    public void UpdateProgressPercentage()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Draw();
        });
    }

    private void Draw()
    {
        AbsoluteLayoutView.Children.Clear();

        var h = Height;
        var w = Width;

        // The track is an end cap of diameter h at x=0 and another at x=w-h, joined by a rectangle
        // that starts at the radius. For example, w=200 and h=20 give caps at 0-20 and 180-200 and
        // a rectangle from 10 to 190.
        var radius = h / 2.0;
        var bg = Theme.ButtonBackgroundColor;
        var primary = Theme.ProgBarColor;

        DrawCircle(radius, bg, 0);
        DrawCircle(radius, bg, w - h);
        DrawRectangle(bg, radius, w - h);

        // The fill reuses the same shapes, with w-h scaled by the percentage. At 50% barWidth is
        // 90, so the rectangle spans 10-100 and the right cap 90-110; at 0 no fill is drawn.
        if (ProgressPercent > 0)
        {
            var barWidth = (ProgressPercent / 100) * (w - h);
            DrawCircle(radius, primary, 0);
            DrawRectangle(primary, radius, barWidth);
            DrawCircle(radius, primary, barWidth);
        }
    }

    private void DrawCircle(double cornerRadius, Color color, double startX)
    {
        var box = new BoxView
        {
            CornerRadius = cornerRadius,
            Color = color,
        };

        // A square with side Height starting at startX; the corner radius of half the height
        // rounds it into a circle.
        var barRect = new Rect(startX, 0, Height, Height);
        AbsoluteLayout.SetLayoutBounds(box, barRect);
        AbsoluteLayoutView.Children.Add(box);
    }

    private void DrawRectangle(Color color, double radius, double barWidth)
    {
        var box = new BoxView
        {
            Color = color,
        };

        // Starts at the radius, which is the centre of the left cap; barWidth is the rectangle's
        // length, not its end.
        var barRect = new Rect(radius, 0, barWidth, Height);
        AbsoluteLayout.SetLayoutBounds(box, barRect);
        AbsoluteLayoutView.Children.Add(box);
    }
}
