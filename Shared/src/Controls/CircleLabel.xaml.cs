/*
 * Draws a filled circle with centered, auto-fitted white text by stacking a round Button and an
 * AutoSizeLabel in an absolute layout. Each of the four bindable properties copies its new value
 * into a matching CLR auto-property. OnPropertyChanged rebuilds both children whenever one of
 * those properties, or the view's Width or Height, changes. Each rebuild removes the button and
 * label it last created before making new ones.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;
using Shared.Extensions;
using Microsoft.Maui.Platform;
using static Android.Graphics.Paint;
using Microsoft.Maui.ApplicationModel;

namespace Shared.Controls;

public partial class CircleLabel : ContentView
{
    public static readonly BindableProperty CircleSizeProperty = BindableProperty.Create(
        propertyName: nameof(CircleSize),
        returnType: typeof(double),
        declaringType: typeof(CircleLabel),
        defaultValue: null,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: CircleSizePropertyChanged);
    /// <summary>
    /// This is a plain auto-property, separate from the bindable value. Its change callback copies
    /// each new bound value into it so that Initialize can read it.
    /// </summary>
    public double CircleSize
    {
        get;
        set;
    }
    private static void CircleSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (CircleLabel)bindable;
        control.CircleSize = (double)newValue;
    }


    public static readonly BindableProperty CircleColorProperty = BindableProperty.Create(
        propertyName: nameof(CircleColor),
        returnType: typeof(Microsoft.Maui.Graphics.Color),
        declaringType: typeof(CircleLabel),
        defaultValue: Colors.Gray,
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: CircleColorPropertyChanged);
    public Microsoft.Maui.Graphics.Color CircleColor
    {
        get;
        set;
    } = Colors.Gray;
    private static void CircleColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (CircleLabel)bindable;
        control.CircleColor = (Microsoft.Maui.Graphics.Color)newValue;
    }

    public static readonly BindableProperty CircleTextProperty = BindableProperty.Create(
        propertyName: nameof(CircleText),
        returnType: typeof(string),
        declaringType: typeof(CircleLabel),
        defaultValue: default(string),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: CircleTextPropertyChanged);
    public string CircleText
    {
        get;
        set;
    }
    private static void CircleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (CircleLabel)bindable;
        control.CircleText = (string)newValue;
    }

    public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
       propertyName: nameof(FontFamily),
       returnType: typeof(string),
       declaringType: typeof(CircleLabel),
       defaultValue: default(string),
       defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: FontFamilyPropertyChanged);
    public string FontFamily
    {
        get;
        set;
    }
    private static void FontFamilyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (CircleLabel)bindable;
        control.FontFamily = (string)newValue;
    }

    /// <summary>
    /// These hold the last button and label created, so the next rebuild can remove them from the
    /// layout.
    /// </summary>
    AutoSizeLabel autoSizeLabel;
    Button button;


    public CircleLabel()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Height and Width are included so the circle is redrawn when layout gives the view its
        // size.
        if (propertyName == "CircleSize" ||
            propertyName == "CircleColor" ||
            propertyName == "CircleText" ||
            propertyName == "FontFamily" ||
            propertyName == "Height" ||
            propertyName == "Width")
        {
            Initialize();
        }
    }
    void Initialize()
    {
        // Drawing needs a usable size, meaning both dimensions over 1 or an explicit CircleSize
        // over 1. It also needs non-empty text and a color. Otherwise nothing is drawn or removed.
        if (!((Width > 1 && Height > 1) || CircleSize > 1) || String.IsNullOrEmpty(CircleText) || CircleColor == null)
        {
            return;
        }

        if (autoSizeLabel != null)
        {
            AbsoluteLayoutView.Children.Remove(autoSizeLabel);
        }

        if (button != null)
        {
            AbsoluteLayoutView.Children.Remove(button);
        }

        // An explicit CircleSize over 1 wins; otherwise the smaller side is used so the circle
        // fits. Example: Width 200, Height 120 and CircleSize 0 give diameter 120, xPos 40 and
        // yPos 0, which centers the circle.
        double diameter = CircleSize > 1 ? CircleSize : Width < Height ? Width : Height;

        Rect rect = default(Rect);

        double xPos = (Width - diameter) / 2;
        double yPos = (Height - diameter) / 2;

        button = new Button();
        button.BackgroundColor = CircleColor;
        // A corner radius of half the diameter makes the square button render as a circle.
        button.CornerRadius = (int)(diameter / 2);

        rect = new Rect(xPos, yPos, diameter, diameter);
        AbsoluteLayout.SetLayoutBounds(button, rect);

        autoSizeLabel = new AutoSizeLabel();
        autoSizeLabel.LabelText = CircleText;
        autoSizeLabel.FontFamily = FontFamily;
        autoSizeLabel.TextColor = Colors.White;
        // The text is fitted into 70% of the circle's height and 68% of its width, which leaves
        // room inside the round edge.
        autoSizeLabel.FontHeightPercent = 70;
        autoSizeLabel.FontWidthPercent = 68;

        rect = new Rect(xPos, yPos, diameter, diameter);
        AbsoluteLayout.SetLayoutBounds(autoSizeLabel, rect);

        // Adding is queued onto the main thread while the removal above happens at once, so the
        // new children may be added after this method returns.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            AbsoluteLayoutView.Children.Add(button);
            AbsoluteLayoutView.Children.Add(autoSizeLabel);
        });
    }
}
