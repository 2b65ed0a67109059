/*
 * Draws text inside a bounded box, sizing the font to fit the control's current width and height.
 * Bindable properties pass values into plain CLR properties through static change callbacks.
 * OnPropertyChanged watches the text sources and the size, and calls Draw once the control has a
 * laid-out size and something to show. Draw builds a fresh Label on a background task and picks
 * its font size from FontSizeHelper. It then chooses preformatted text, color markup or plain
 * text, and swaps the label into the XAML layout on the main thread. UpdateText and
 * UpdateFormattedTextMarkup set text and redraw directly.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared.Helpers;

namespace Shared.Controls;

[DesignTimeVisible(true)]
public partial class CustomLabel : ContentView
{
    private double width;
    private double height;
    /// <summary>
    /// Draw reads these auto-properties. Bindings reach them only through the static callbacks
    /// below, and assigning them in code raises no change notification, so code callers use
    /// UpdateText or UpdateFormattedTextMarkup to get a redraw.
    /// </summary>
    public string Text 
    { 
        get;
        set;
    } = "";
    
    public string Alignment
    {
        get;
        set;
    } = "Center";

    public string FontFamily
    {
        get;
        set;
    } = Global.EnglishFont;

    public FormattedString FormattedText
    {
        get;
        set;
    } = "";

    public string FormattedTextMarkup
    {
        get;
        set;
    } = "";

    /// <summary>
    /// Fraction of the control's height, with the width counterpart below, given to
    /// FontSizeHelper.MaxFont as the space the text must fit; at 0.85 a control 40 high offers 34
    /// units.
    /// </summary>
    public double TextSizeVerticalPercent
    {
        get;
        set;
    } = 0.85;

    public double TextSizeHorizontalPercent
    {
        get;
        set;
    } = 0.85;

    public Color TextColor
    {
        get;
        set;
    } = Colors.White;   

    /// <summary>
    /// Shifts the label's origin by a fraction of the control's size; the default of 0 leaves the
    /// label at the top-left corner.
    /// </summary>
    public double TextVerticalOffsetPercent
    {
        get;
        set;
    }

    public double TextHorizontalOffsetPercent
    {
        get;
        set;
    }

    /// <summary>
    /// Each change callback copies the new value into the matching CLR property; the name passed to
    /// Create is the name OnPropertyChanged receives when a binding sets the value.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(string), "", mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(TextPropertyChanged), null, null, null);
    public static readonly BindableProperty AlignmentProperty = BindableProperty.Create("Alignment", typeof(string), typeof(string), "Center", mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(AlignmentPropertyChanged), null, null, null);
    public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("Text", typeof(string), typeof(string), Global.EnglishFont, mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(FontFamilyPropertyChanged), null, null, null);
    public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create("FormattedText", typeof(FormattedString), typeof(FormattedString), new FormattedString(), mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(FormattedTextPropertyChanged), null, null, null);
    public static readonly BindableProperty FormattedTextMarkupProperty = BindableProperty.Create("FormattedTextMarkup", typeof(string), typeof(string), "", mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(FormattedTextMarkupPropertyChanged), null, null, null);
    public static readonly BindableProperty TextSizeVerticalPercentProperty = BindableProperty.Create("TextSizeVerticalPercent", typeof(double), typeof(double), 0.85, mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(TextSizeVerticalPercentPropertyChanged), null, null, null);
    public static readonly BindableProperty TextSizeHorizontalPercentProperty = BindableProperty.Create("TextSizeHorizontalPercent", typeof(double), typeof(double), 0.85, mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(TextSizeHorizontalPercentPropertyChanged), null, null, null);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Color), Colors.White, mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(TextColorPropertyChanged), null, null, null);   
    public static readonly BindableProperty TextVerticalOffsetPercentProperty = BindableProperty.Create("TextVerticalOffsetPercent", typeof(double), typeof(double), 0.00, mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(TextVerticalOffsetPercentPropertyChanged), null, null, null);
    public static readonly BindableProperty TextHorizontalOffsetPercentProperty = BindableProperty.Create("TextHorizontalOffsetPercent", typeof(double), typeof(double), 0.00, mode: BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(TextHorizontalOffsetPercentPropertyChanged), null, null, null);
    

    

    public CustomLabel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Redraws only when a text source or the size changes. MAUI reports Width and Height as -1
    /// before layout, so the size check waits for the first measure, and the text check skips an
    /// empty label. Color, alignment, font and offset changes take effect on the next redraw rather
    /// than starting one.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if(propertyName == "Text" || propertyName == "FormattedTextMarkup" || propertyName == "FormattedText" || propertyName == "Width" || propertyName == "Height")
        {
            if(Height > -1 &&  Width > -1)
            {
                if(!string.IsNullOrEmpty(Text) || !string.IsNullOrEmpty(FormattedTextMarkup) || !string.IsNullOrEmpty(FormattedText.ToString()))
                {
                    Draw();
                }
            }
        }
    }

    /// <summary>
    /// Sets the markup and redraws at once, without the size and empty-text checks that
    /// OnPropertyChanged applies.
    /// </summary>
    public void UpdateFormattedTextMarkup(string formattedTextMarkup)
    {
        FormattedTextMarkup = formattedTextMarkup;
        Draw();
    }

    /// <summary>
    /// Sets the plain text and redraws at once, also skipping the size and empty-text checks.
    /// </summary>
    public void UpdateText(string text)
    {
        Text = text;
        Draw();
    }

    /// <summary>
    /// Runs off the UI thread. Every call builds a complete new Label, and whichever task posts its
    /// main-thread callback last decides what is shown.
    /// </summary>
    private void Draw()
    {
        Task.Run(async () =>
        {

            try
            {

                CustomLabel l = this;

                // Markup takes precedence over Text for sizing, and its color markers are stripped
                // so the font is fitted to the visible characters only.
                bool draw = !string.IsNullOrEmpty(FormattedTextMarkup);
                string rawText = draw ? FormattedStringHelper.StringWithoutColorMarkers(FormattedTextMarkup) : Text;

                // Writes the fallback back to the property, so later redraws see the English font
                // as well.
                FontFamily = FontFamily == null ? Global.EnglishFont : FontFamily;

                Microsoft.Maui.Controls.Label mainLabel = new Microsoft.Maui.Controls.Label();

                mainLabel.FontFamily = FontFamily;
                mainLabel.TextColor = TextColor;
                // The fit box is the control size scaled by the size percents; for example, 200x50
                // at 0.85 gives 170x42.5.
                mainLabel.FontSize = FontSizeHelper.MaxFont(rawText, FontFamily, Width * TextSizeHorizontalPercent, Height * TextSizeVerticalPercent);

                // A non-empty FormattedText wins over markup, which wins over plain Text. The font
                // size is truncated to an int for the markup spans, so 17.8 becomes 17.
                if (!string.IsNullOrEmpty(FormattedText.ToString()))
                {
                    mainLabel.FormattedText = FormattedText;
                }
                else if (draw)
                {
                    mainLabel.FormattedText = FormattedStringHelper.GetFormattedString(FormattedTextMarkup, FontFamily, (int)mainLabel.FontSize, TextColor);
                }
                else
                {
                    mainLabel.Text = rawText;
                }

                mainLabel.VerticalTextAlignment = TextAlignment.Center;
                // Matches "Start" or "End" exactly and case-sensitively; any other value,
                // including null, centers the text.
                mainLabel.HorizontalTextAlignment = Alignment == "Start" ? TextAlignment.Start : Alignment == "End" ? TextAlignment.End : TextAlignment.Center;

                // The offsets move the origin while the rect keeps the full control size; an
                // offset of 0.1 on a control 200 wide starts the label at x = 20.
                double x = Width * TextHorizontalOffsetPercent;
                double y = Height * TextVerticalOffsetPercent;

                Rect r = new Rect(x, y, Width, Height);

                AbsoluteLayout.SetLayoutBounds(mainLabel, r);

                // Children may only be changed on the main thread, and clearing first keeps a
                // single label in the layout.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    l.LabelAbsoluteLayoutView.Children.Clear();
                    l.LabelAbsoluteLayoutView.Children.Add(mainLabel);

                });

            }
            catch (Exception ex)
            {
                // Only failures while building the label are logged here; the main-thread callback
                // runs later, outside this try.
                Global.Write("CustomLabel.Draw", ex.ToString());
            }

        });
    }

    /// <summary>
    /// Copies the bound value into the CLR property that Draw reads; every callback below follows
    /// the same pattern for its own property.
    /// </summary>
    private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).Text = (string)newValue;
    }

    private static void AlignmentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).Alignment = (string)newValue;
    }

    private static void FontFamilyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).FontFamily = (string)newValue;
    }

    private static void FormattedTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).FormattedText = (FormattedString)newValue;
    }

    private static void FormattedTextMarkupPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).FormattedTextMarkup = (string)newValue;
    }

    private static void TextSizeVerticalPercentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).TextSizeVerticalPercent = (double)newValue;
    }

    private static void TextSizeHorizontalPercentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).TextSizeHorizontalPercent = (double)newValue;
    }

    private static void TextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).TextColor = (Color)newValue;
    }    

    private static void TextVerticalOffsetPercentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).TextVerticalOffsetPercent = (double)newValue;
    }

    private static void TextHorizontalOffsetPercentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((CustomLabel)bindable).TextHorizontalOffsetPercent = (double)newValue;
    }
}
