/*
 * A round play button: the Pressed event of TopButton, declared in XAML, runs the bound ButtonHit
 * command, and PlayButtonDrawable paints a filled circle with a white right-pointing triangle
 * centred in the drawing area.
 */
using System.Windows.Input;
using Microsoft.Maui.Platform;

namespace Shared.Controls;

public partial class PlayButton : ContentView
{
    public static readonly BindableProperty ButtonHitProperty =
        BindableProperty.Create(nameof(ButtonHit), typeof(ICommand), typeof(PlayButton), null, BindingMode.TwoWay);

    public PlayButton()
    {
        InitializeComponent();

        TopButton.Pressed += TopButton_Pressed;
    }

    void TopButton_Pressed(object sender, EventArgs e)
    {
        Execute(ButtonHit);
    }

    public ICommand ButtonHit
    {
        get => (ICommand)GetValue(ButtonHitProperty);
        set => SetValue(ButtonHitProperty, value);
    }

    /// <summary>
    /// A null command, or CanExecute(null) returning false, does nothing; otherwise the command
    /// runs with a null parameter.
    /// </summary>
    public static void Execute(ICommand command)
    {
        if (command == null)
            return;

        if (command.CanExecute(null))
            command.Execute(null);
    }
}

public class PlayButtonDrawable : IDrawable
{
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // The circle's diameter d is the shorter side, and the triangle sits in a d-by-d square
        // centred by xDiff and yDiff. For example, a 64x32 area gives d=32, xDiff=16 and yDiff=0,
        // with triangle points (26.5,8), (42,16) and (26.5,24).
        var d = dirtyRect.Width < dirtyRect.Height ? dirtyRect.Width : dirtyRect.Height;
        var xDiff = (dirtyRect.Width - d) / 2;
        var yDiff = (dirtyRect.Height - d) / 2;

        canvas.FillColor = Theme.PlayButtonColor;
        canvas.FillCircle(dirtyRect.Width / 2, dirtyRect.Height / 2, d / 2);

        var path = new PathF();
        path.MoveTo(xDiff + 10.5f * d / 32, yDiff + 4 * d / 16);
        path.LineTo(xDiff + 26f * d / 32, yDiff + 1f * d / 2);
        path.LineTo(xDiff + 10.5f * d / 32, yDiff + 12f * d / 16);

        canvas.FillColor = Colors.White;
        canvas.FillPath(path);
    }
}
