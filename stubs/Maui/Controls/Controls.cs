// Stand-in for Microsoft.Maui.Controls views (not served here): Label, Span, Button, ImageButton, Image, inputs, CheckBox, BoxView, GraphicsView, pickers.
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    internal static class TextMetrics
    {
        /// <summary>
        /// Sizes are estimated from character counts, unlike MAUI, which measures with the
        /// platform's fonts. Each character is 0.6 of the font size wide and each line is 1.3 of it
        /// tall, and a size that is not positive counts as 14. For "abc" at size 10 this gives 18
        /// by 13.
        /// </summary>
        public static Size Measure(string text, double fontSize, double widthConstraint, int maxLines = -1)
        {
            var fs = fontSize > 0 ? fontSize : 14;
            var lineHeight = fs * 1.3;
            var lines = (text ?? "").Split('\n');
            double width = 0, count = 0;
            foreach (var line in lines)
            {
                var w = line.Length * fs * 0.6;
                // A line wider than a finite, positive constraint wraps into ceiling(width /
                // constraint) rows, so a 100-wide line under a 40 constraint counts as 3. With an
                // infinite constraint nothing wraps.
                var n = !double.IsInfinity(widthConstraint) && widthConstraint > 0 && w > widthConstraint ? Math.Ceiling(w / widthConstraint) : 1;
                width = Math.Max(width, Math.Min(w, double.IsInfinity(widthConstraint) ? w : widthConstraint));
                count += n;
            }
            if (maxLines > 0)
            {
                count = Math.Min(count, maxLines);
            }
            return new Size(width, count * lineHeight);
        }
    }

    [ContentProperty(nameof(Text))]
    public class Label : View, ITextStyle
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null).Layout();
        public static readonly BindableProperty FormattedTextProperty = BindableProperty.Create(nameof(FormattedText), typeof(FormattedString), typeof(Label), null,
            propertyChanged: (b, o, n) => SetInheritedBindingContext(n as BindableObject, b.BindingContext)).Layout();
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14.0).Layout();
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Label), null);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Label), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Label), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap).Layout();
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(Label), -1).Layout();
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label), default(Thickness)).Layout();

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal override IEnumerable<BindableObject> BindingChildren()
        {
            var list = base.BindingChildren().ToList();
            if (FormattedText != null)
            {
                list.Add(FormattedText);
            }
            return list;
        }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var p = Padding;
            var text = FormattedText != null ? FormattedText.ToString() : Text;
            // All the spans are measured at the largest positive span font size, or at the label's
            // own size when there is none, rather than span by span.
            var size = FormattedText?.Spans.Select(s => s.FontSize).Where(f => f > 0).DefaultIfEmpty(FontSize).Max() ?? FontSize;
            var s = TextMetrics.Measure(text, size, LayoutPass.Deflate(widthConstraint, p.HorizontalThickness), MaxLines);
            return new Size(s.Width + p.HorizontalThickness, s.Height + p.VerticalThickness);
        }
    }

    [ContentProperty(nameof(Text))]
    public class Span : Element, ITextStyle
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span), "").Layout();
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Span), null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Span), 14.0).Layout();
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Span), null);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(Span), FontAttributes.None);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        readonly ObservableCollection<Span> spans = new ObservableCollection<Span>();

        public FormattedString()
        {
            spans.CollectionChanged += (s, e) =>
            {
                foreach (Span span in e.OldItems ?? Array.Empty<Span>())
                {
                    RemoveLogicalChild(span);
                }
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    ClearLogicalChildren();
                }
                foreach (Span span in e.NewItems ?? Array.Empty<Span>())
                {
                    AddLogicalChild(span);
                }
                OnPropertyChanged(nameof(Spans));
            };
        }

        public IList<Span> Spans => spans;

        public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };

        public override string ToString() => string.Concat(spans.Select(s => s.Text));
    }

    // What Button and ImageButton share: the touch events and the command a tap runs.
    public abstract class ButtonElement : View
    {
        public abstract ICommand Command { get; set; }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        public void SendClicked()
        {
            if (!IsEnabled)
            {
                return;
            }
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
        }

        public void SendPressed()
        {
            if (IsEnabled)
            {
                Pressed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SendReleased()
        {
            if (IsEnabled)
            {
                Released?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class Button : ButtonElement, ITextStyle
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null).Layout();
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), 14.0).Layout();
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Button), null);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Button), null);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(Button), -1.0);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button), default(Thickness)).Layout();
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public override ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        /// <summary>
        /// The size comes from the estimate with no wrapping rather than from the platform button.
        /// An unset padding counts as 16 across and 10 down, and the height is at least 44.
        /// </summary>
        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var p = Padding == default ? new Thickness(16, 10) : Padding;
            var s = TextMetrics.Measure(Text, FontSize, double.PositiveInfinity);
            return new Size(s.Width + p.HorizontalThickness, Math.Max(44, s.Height + p.VerticalThickness));
        }
    }

    public class ImageButton : ButtonElement
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ImageButton), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ImageButton), default(Thickness)).Layout();

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public override ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        /// <summary>
        /// The size is always 40 by 40 plus padding whatever the source, where MAUI sizes from the
        /// loaded image.
        /// </summary>
        internal override Size MeasureContent(double widthConstraint, double heightConstraint) => new Size(40 + Padding.HorizontalThickness, 40 + Padding.VerticalThickness);
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image), null);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        /// <summary>
        /// The size is always 40 by 40 whatever the source, where MAUI sizes from the loaded image.
        /// </summary>
        internal override Size MeasureContent(double widthConstraint, double heightConstraint) => new Size(40, 40);
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static implicit operator ImageSource(string source) => source == null ? null : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString() => File;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue)
        {
            OldTextValue = oldTextValue;
            NewTextValue = newTextValue;
        }

        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public abstract class InputView : View, ITextStyle
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(InputView), null);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(InputView), 14.0).Layout();
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(InputView), null);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView), null);
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(InputView), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            // Measures the placeholder when the text is null or empty and adds 8 on each side,
            // with at least 100 of width and 44 of height, instead of asking the platform control.
            var s = TextMetrics.Measure(string.IsNullOrEmpty(Text) ? Placeholder : Text, FontSize, double.PositiveInfinity);
            return new Size(Math.Max(s.Width + 16, 100), Math.Max(44, s.Height + 16));
        }
    }

    public class Entry : InputView, IEntry
    {
        public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(Entry), null);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(Entry), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Entry), TextAlignment.Center);

        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

        public event EventHandler Completed;

        public void SendCompleted()
        {
            if (!IsEnabled)
            {
                return;
            }
            Completed?.Invoke(this, EventArgs.Empty);
            if (ReturnCommand?.CanExecute(null) == true)
            {
                ReturnCommand.Execute(null);
            }
        }
    }

    public class Editor : InputView, IEditor
    {
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create(nameof(VerticalTextAlignment), typeof(TextAlignment), typeof(Editor), TextAlignment.Start);

        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

        public event EventHandler Completed;

        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Carries only the shared input properties, without the search command and the
    /// SearchButtonPressed event that MAUI's SearchBar has.
    /// </summary>
    public class SearchBar : InputView
    {
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CheckBox), null);

        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        public void Toggle()
        {
            if (IsEnabled)
            {
                IsChecked = !IsChecked;
            }
        }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint) => new Size(40, 40);
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView), null);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(BoxView), default(CornerRadius));

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint) => new Size(40, 40);
    }

    public class GraphicsView : View
    {
        public static readonly BindableProperty DrawableProperty = BindableProperty.Create(nameof(Drawable), typeof(IDrawable), typeof(GraphicsView), null);

        public IDrawable Drawable { get => (IDrawable)GetValue(DrawableProperty); set => SetValue(DrawableProperty, value); }



        /// <summary>
        /// Does nothing here, where MAUI redraws the view through its Drawable.
        /// </summary>
        public void Invalidate()
        {
        }
    }

    /// <summary>
    /// Carries only TextColor, without the items, selection and SelectedIndexChanged event of
    /// MAUI's Picker. DatePicker, TimePicker and RadioButton below are cut down the same way.
    /// </summary>
    public class Picker : View, ITextStyle
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Picker), null);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    public class DatePicker : View, ITextStyle
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(DatePicker), null);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    public class TimePicker : View, ITextStyle
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TimePicker), null);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }

    public class RadioButton : View, ITextStyle
    {
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RadioButton), null);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    }
}
