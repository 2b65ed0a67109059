/*
 * Shows one piece of text in an absolute layout at the largest font that fits the view, or at a
 * fixed FontSize when one is set. OnPropertyChanged rebuilds the inner Label when the text, font
 * settings, color or the view's size changes, provided the text is non-empty. Initialize asks
 * FontSizeHelper for the font size, the text's expected width and height, and a font-specific
 * margin and padding, then centers the label by hand. A counter bounds how many rebuilds in a row
 * size changes alone can trigger.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;
using Shared.Helpers;

namespace Shared.Controls;

public partial class AutoSizeLabel : ContentView
{
    Label label;
    /// <summary>
    /// This counts Initialize calls since the last property change other than Width or Height.
    /// </summary>
    int countSinceRecent;

    public static readonly BindableProperty LabelTextProperty =
       BindableProperty.Create(nameof(LabelText), typeof(string), typeof(AutoSizeLabel), default(string), BindingMode.TwoWay);
    public string LabelText
    {
        get { return base.GetValue(LabelTextProperty) as string; }
        set
        {
            SetValue(LabelTextProperty, value);
        }
    }


    public static readonly BindableProperty FontFamilyProperty =
       BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(AutoSizeLabel), default(string), BindingMode.TwoWay);
    public string FontFamily
    {
        get { return base.GetValue(FontFamilyProperty) as string; }
        set
        {
            SetValue(FontFamilyProperty, value);
        }
    }

    public static readonly BindableProperty FontSizeProperty =
          BindableProperty.Create(nameof(FontSize), typeof(double), typeof(MyButton), null, BindingMode.TwoWay);
    public double FontSize
    {
        get { return (double)(GetValue(FontSizeProperty)); }
        set
        {
            SetValue(FontSizeProperty, value);
        }
    }

    public static readonly BindableProperty FontHeightPercentProperty =
          BindableProperty.Create(nameof(FontHeightPercent), typeof(double), typeof(MyButton), null, BindingMode.TwoWay);
    public double FontHeightPercent
    {
        get { return (double)(GetValue(FontHeightPercentProperty)); }
        set
        {
            SetValue(FontHeightPercentProperty, value);
        }
    }

    public static readonly BindableProperty FontWidthPercentProperty =
          BindableProperty.Create(nameof(FontWidthPercent), typeof(double), typeof(MyButton), null, BindingMode.TwoWay);
    public double FontWidthPercent
    {
        get { return (double)(GetValue(FontWidthPercentProperty)); }
        set
        {
            SetValue(FontWidthPercentProperty, value);
        }
    }

    public static readonly BindableProperty TextColorProperty =
      BindableProperty.Create(nameof(TextColor), typeof(Microsoft.Maui.Graphics.Color), typeof(MyButton), Microsoft.Maui.Graphics.Colors.White, BindingMode.TwoWay);
    public Microsoft.Maui.Graphics.Color TextColor
    {
        get { return base.GetValue(TextColorProperty) as Microsoft.Maui.Graphics.Color; }
        set
        {
            SetValue(TextColorProperty, value);
        }
    }

    public AutoSizeLabel()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == "LabelText" ||
            propertyName == "FontFamily" ||
            propertyName == "FontSize" ||
            propertyName == "Width" ||
            propertyName == "Height" ||
            propertyName == "TextColor" ||
            propertyName == "FontHeightPercent" ||
            propertyName == "FontWidthPercent")
        {
            // Only changes other than Width and Height reset the counter, so a run of pure size
            // changes is limited by the check in Initialize.
            if (propertyName != "Width" && propertyName != "Height")
            {
                countSinceRecent = 0;
            }

            if (!String.IsNullOrEmpty(LabelText))
            {
                Console.WriteLine("maxFont: LabelText: " + LabelText + " " + propertyName);

                Initialize();
            }
        }
    }

    void Initialize()
    {     
        // The counter rises even when the guard below returns early. Calls 1 to 30 after a reset
        // go on. Call 31 returns without drawing and sets the counter back to 0, so call 32 counts
        // as 1 again.
        countSinceRecent++;

        if (countSinceRecent > 30)
        {
            countSinceRecent = 0;
            return;
        }

        // Without a laid-out size, non-zero opacity, text and a font family, there is nothing to
        // measure, so the previous label is left in place.
        if (Width < 1 || Height < 1 || Opacity == 0 || String.IsNullOrEmpty(LabelText) || String.IsNullOrEmpty(FontFamily))
        {
            return;
        }

        if (label != null)
        {
            AbsoluteLayoutView.Children.Remove(label);
        }

        label = new Label();
        label.Text = LabelText;
        label.FontFamily = FontFamily;
        label.HorizontalTextAlignment = TextAlignment.Center;
        label.VerticalTextAlignment = TextAlignment.Center;

        // Percentages over 0.1 are divided by 100, and anything else uses the full dimension.
        // Example: Width 120, Height 120, FontWidthPercent 68 and FontHeightPercent 70 give a
        // fitting box of 81.6 by 84.
        double heightPercent = FontHeightPercent > 0.1 ? FontHeightPercent / 100 : 1;
        double widthPercent = FontWidthPercent > 0.1 ? FontWidthPercent / 100 : 1;

        // A positive FontSize skips fitting entirely; otherwise MaxFont gets the text, the font
        // and that reduced box.
        double maxSize = FontSize > 0 ? FontSize : FontSizeHelper.MaxFont(LabelText, FontFamily, Width * widthPercent, Height * heightPercent);
        label.FontSize = maxSize;

        Console.WriteLine($"{LabelText} maxSize: {maxSize} - {Width} - {Height}");
        double expectedWidth = FontSizeHelper.ExpectedWidthFor(FontFamily, LabelText, maxSize) * 1;
        // The label is centered horizontally using the measured text width rather than the view's
        // width.
        double xPos = (Width - expectedWidth) / 2;
        double expectedHeight = FontSizeHelper.ExpectedHeightFor(FontFamily, maxSize);
        double yPos = (Height - expectedHeight) / 2;

        label.TextColor = TextColor;

        var margin = FontSizeHelper.GetMarginForAutolabelFont(FontFamily, maxSize);
        xPos += margin.Left;
        yPos += margin.Top;
        // A negative top margin moves the label up, so its height grows by the same amount. This
        // keeps the bottom edge where it was.
        if (margin.Top < 0)
        {
            expectedHeight -= margin.Top;
        }

        label.Padding = FontSizeHelper.GetPaddingForAutolabelFont(FontFamily, maxSize);
        label.VerticalTextAlignment = TextAlignment.Center;

        Console.WriteLine($"{LabelText} drawn:  fontsize: {maxSize} - width: {expectedWidth} - height: {Height} =========================");
        
        // The computed vertical offset is applied only on Android; elsewhere the label starts at
        // the top.
        double yToUse = Global.IsAndroid ? yPos : 0;
        Rect rect = new Rect(xPos, yToUse, expectedWidth, expectedHeight);
        AbsoluteLayout.SetLayoutBounds(label, rect);

        // Unlike in CircleLabel, the label is added right away on the calling thread.
        AbsoluteLayoutView.Children.Add(label);
    }
}
