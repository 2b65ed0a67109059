/*
 * Hosts a square drawing area centred in the page, forwards touch movement and release to the view
 * model, and places 10-pixel dot buttons for points whose coordinates scale so that 1000 equals
 * the square's side. OnPropertyChanged sets the square side and centring offsets, and the init and
 * point-update methods wait until that side is known. Changes to the layout children are queued on
 * the main thread.
 */
using Microsoft.Maui.ApplicationModel;
using Shared.Controls;
using Shared.EventArguments;

namespace Shared.Pages.UtilityPages;

public partial class CordEditor : ContentPage
{
    double size;
    double xOffset;
    double yOffset;
    WriteView writeView;
    WriteViewDrawable writeViewDrawable;
    CordEditorViewModel viewModel;

    List<CordInputPointData> points = new();

    public CordEditor()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        viewModel = new CordEditorViewModel(Navigation, this);
        BindingContext = viewModel;
    }

    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        Console.WriteLine($"{propertyName} {Width} - {Height} - {X}");
        // The square is only recalculated once both dimensions exceed 40, so size stays zero until
        // then.
        if (propertyName == "Width" || propertyName == "Height")
        {
            if (Height > 40D && Width > 40D)
            {
                // Example: width 400 and height 600 give size 400, xOffset 0 and yOffset 100.
                size = Width < Height ? Width : Height;
                xOffset = Width > Height ? (Width - Height) / 2 : 0;
                yOffset = Height > Width ? (Height - Width) / 2 : 0;
            }
        }
    }

    public async Task InitOrResetTouchInputView()
    {
        // Polls every 10 ms until the first usable size arrives.
        while (size == 0)
        {
            await Task.Delay(10);
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            DotAbsoluteLayoutView.Children.Clear();
        });

        // Dots are cleared on every call, but the drawing and touch views are built only once.
        if (writeView is not null)
        {
            return;
        }

        GraphicsView graphicsView = new GraphicsView();
        writeViewDrawable = new WriteViewDrawable();
        graphicsView.Drawable = writeViewDrawable;
        Microsoft.Maui.Graphics.Rect rect = new Microsoft.Maui.Graphics.Rect(xOffset, 0, size, size);
        AbsoluteLayout.SetLayoutBounds(graphicsView, rect);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            TouchesAbsoluteLayoutView.Children.Add(graphicsView);
        });

        // The touch view is layered above the graphics view with the same bounds, and it gets the
        // offsets for its own use.
        writeView = new WriteView(graphicsView, writeViewDrawable);
        writeView.TouchMoved += TouchMoved;
        writeView.TouchReleased += TouchReleased;
        writeView.XOffSet = xOffset;
        writeView.YOffSet = yOffset;

        AbsoluteLayout.SetLayoutBounds(writeView, rect);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            TouchesAbsoluteLayoutView.Children.Add(writeView);
        });
    }

    private void TouchMoved(object sender, TouchMovedEventArgs args)
    {
        viewModel.TouchMoved(args.Cord);
    }

    private void TouchReleased(object sender, EventArgs args)
    {
        viewModel.TouchReleased();
    }

    public void UpdatePointFireAndForget(CordInputPointData point)
    {
        // Runs on the thread pool, so the caller does not wait for the dot to be placed.
        Task.Run(async () =>
        {
            await UpdatePoint(point);
        });
    }

    async Task UpdatePoint(CordInputPointData point)
    {
        while (size == 0)
        {
            await Task.Delay(10);
        }

        // Subtracting 5 centres the 10x10 button on the point: with size 400 and X 500, x is 200 -
        // 5 = 195.
        double x = ConvertCordToPixelLocation(point.X) - 5;
        double y = ConvertCordToPixelLocation(point.Y) - 5;

        Microsoft.Maui.Graphics.Rect rect = new Microsoft.Maui.Graphics.Rect(x, y, 10, 10);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Removing before adding means the button appears once with its new bounds, whether or
            // not it was already shown.
            DotAbsoluteLayoutView.Children.Remove(point.Button);
            AbsoluteLayout.SetLayoutBounds(point.Button, rect);
            DotAbsoluteLayoutView.Children.Add(point.Button);
            Console.WriteLine($"drawn at: {ConvertCordToPixelLocation(point.X) - 5} {ConvertCordToPixelLocation(point.Y) - 5}");
        });
        
    }
    private double ConvertCordToPixelLocation(double cordVal)
    {
        // Example: a value of 250 with size 400 gives 100.
        return cordVal * size / 1000d;
    }
}
