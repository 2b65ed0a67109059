/*
 * Draws a line of text in which bracketed segments get small reading text placed over their base
 * characters. It does this by clearing and rebuilding Label children inside an absolute layout.
 * The bindable property callbacks copy each new value into a plain CLR property, and the text and
 * visibility callbacks also redraw at once. OnPropertyChanged throttles redraws and queues them on
 * the main thread. Draw either fits the whole string into one label, or calls ShowFuriganaLabel,
 * which sizes and vertically centres the base line and then walks the parsed segments left to
 * right, placing each reading over its span. DrawLabel creates and positions every child.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

using Shared.Helpers;

namespace Shared.Controls
{
    [System.ComponentModel.DesignTimeVisible(true)]
    public partial class FuriganaLabel : ContentView
    {
        #region BindableProperties
        /// <summary>
        /// The bindable default is a fixed font name, while the CLR property starts from
        /// Global.KanjiFont; layout and drawing read only the CLR property.
        /// </summary>
        public static readonly BindableProperty KanjiFontNameProperty = BindableProperty.Create(nameof(KanjiFontName), typeof(string), typeof(FuriganaLabel), "DFKyoKaSho-W4", propertyChanged: KanjiFontNamePropertyChanged);
        private static void KanjiFontNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.KanjiFontName = (string)newValue;
        }
        public string KanjiFontName { get; set; } = Global.KanjiFont;

        /// <summary>
        /// Besides the immediate ForceRedraw here, a change to this property also reaches
        /// OnPropertyChanged under the name LabelText and can schedule a second, throttled draw.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(FuriganaLabel), "", propertyChanged: LabelTextPropertyChanged);
        private static void LabelTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.LabelText = (string)newValue;
            fLabel.ForceRedraw();
        }
        public string LabelText { get; set; } = "";

        public static readonly BindableProperty KanjiColorProperty = BindableProperty.Create(nameof(KanjiColor), typeof(Color), typeof(FuriganaLabel), Colors.DarkGray, propertyChanged: KanjiColorPropertyChanged);
        private static void KanjiColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.KanjiColor = (Color)newValue;
        }
        public Microsoft.Maui.Graphics.Color KanjiColor { get; set; } = Colors.DarkGray;

        public static readonly BindableProperty FuriganaColorProperty = BindableProperty.Create(nameof(FuriganaColor), typeof(Color), typeof(FuriganaLabel), Colors.DarkGray, propertyChanged: FuriganaColorPropertyChanged);
        private static void FuriganaColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.FuriganaColor = (Color)newValue;
        }
        public Microsoft.Maui.Graphics.Color FuriganaColor { get; set; } = Colors.DarkGray;

        /// <summary>
        /// Percentage of Height kept for the reading row; 25 leaves 0.75 of Height for the base
        /// text whenever ShowFuriganaLabel has to refit it.
        /// </summary>
        public static readonly BindableProperty FuriganaHeightPercentProperty = BindableProperty.Create(nameof(FuriganaHeightPercent), typeof(int), typeof(FuriganaLabel), 25, propertyChanged: FuriganaHeightPercentPropertyChanged);
        private static void FuriganaHeightPercentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.FuriganaHeightPercent = (int)newValue;
        }
        public int FuriganaHeightPercent { get; set; } = 25;

        public static readonly BindableProperty IsFuriganaVisibleProperty = BindableProperty.Create(nameof(IsFuriganaVisible), typeof(bool), typeof(FuriganaLabel), true, propertyChanged: IsFuriganaVisiblePropertyChanged);
        private static void IsFuriganaVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.IsFuriganaVisible = (bool)newValue;
            fLabel.ForceRedraw();
        }
        public bool IsFuriganaVisible { get; set; } = true;

        /// <summary>
        /// Used only for the first reading-height estimate in ShowFuriganaLabel, where -1 yields a
        /// size of -1; each drawn reading is sized by FuriganaFontSize instead.
        /// </summary>
        public static readonly BindableProperty FuriganaFontSizePercentProperty = BindableProperty.Create(nameof(FuriganaFontSizePercent), typeof(int), typeof(FuriganaLabel), 30, propertyChanged: FuriganaFontSizePercentPropertyChanged);
        private static void FuriganaFontSizePercentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.FuriganaFontSizePercent = (int)newValue;
        }
        public int FuriganaFontSizePercent { get; set; } = 30;

        public static readonly BindableProperty HardcodedFontSizeProperty = BindableProperty.Create(nameof(HardcodedFontSize), typeof(int), typeof(FuriganaLabel), -1, propertyChanged: HardcodedFontSizePropertyChanged);
        private static void HardcodedFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.HardcodedFontSize = (int)newValue;
        }
        public int HardcodedFontSize { get; set; } = -1;

        public static readonly BindableProperty NonFuriganaFontSizeMaxPercentProperty = BindableProperty.Create(nameof(NonFuriganaFontSizeMaxPercent), typeof(double), typeof(FuriganaLabel), 0.9, propertyChanged: NonFuriganaFontSizeMaxPercentPropertyChanged);
        private static void NonFuriganaFontSizeMaxPercentPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.NonFuriganaFontSizeMaxPercent = (double)newValue;
        }

        public double NonFuriganaFontSizeMaxPercent { get; set; } = 0.9;

        /// <summary>
        /// Copied onto every child label, and in ShowFuriganaLabel Start also indents by 5% of
        /// Width and centres each reading by hand.
        /// </summary>
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(FuriganaLabel), TextAlignment.Center, propertyChanged: HorizontalTextAlignmentPropertyPropertyChanged);
        private static void HorizontalTextAlignmentPropertyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fLabel = ((FuriganaLabel)bindable);
            fLabel.HorizontalTextAlignment = (TextAlignment)newValue;
        }
        public TextAlignment HorizontalTextAlignment { get; set; } = TextAlignment.Center;
        #endregion

        /// <summary>
        /// Starts one minute in the past so that the first qualifying change passes the 50 ms
        /// throttle.
        /// </summary>
        DateTime lastDrawn = DateTime.Now.AddMinutes(-1);
        public FuriganaLabel()
        {
            this.InitializeComponent();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only these five names can trigger a redraw here, so colour or percentage changes
            // show up only when one of them changes next.
            if (propertyName == nameof(this.LabelText) 
                || propertyName == nameof(this.Width) 
                || propertyName == nameof(this.Height)
                || propertyName == nameof(this.KanjiFontName)
                || propertyName == nameof(this.IsFuriganaVisible))
            {
                Console.WriteLine($"$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$ {propertyName}   [{LabelText}]   LabelText: {LabelText}, Width: {this.Width}, Height: {this.Height}, IsFuriVisible: {this.IsFuriganaVisible}");
                // Width and Height read -1 before layout, so nothing is drawn until the control
                // has been measured; a size of zero still passes.
                if(!string.IsNullOrEmpty(LabelText) && this.Width > -1 && this.Height > -1)
                {
                    // A change arriving within 50 ms of the last scheduled draw is dropped rather
                    // than deferred. The queued draw reads Width and Height when it runs, so a
                    // Height change 10 ms after a Width change is still picked up if it lands
                    // before that draw.
                    if ((DateTime.Now - lastDrawn).TotalMilliseconds > 50)
                    {
                        lastDrawn = DateTime.Now;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Assigning the CLR property raises no change notification, so this
                            // does not loop; it turns <>, 「」 and () into square brackets, e.g.
                            // "漢字(かんじ)" becomes "漢字[かんじ]".
                            LabelText = LabelText.Replace("<", "[").Replace(">", "]").Replace("「", "[").Replace("」", "]").Replace("(", "[").Replace(")", "]");
                            Console.WriteLine($"$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$ --- Drawing --> : LabelText: {LabelText}, Width: {this.Width}, Height: {this.Height}, IsFuriVisible: {this.IsFuriganaVisible}");
                            Draw();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Unlike OnPropertyChanged, this skips the throttle and the dispatch and draws on the
        /// caller's thread.
        /// </summary>
        public void ForceRedraw()
        {
            if (!string.IsNullOrEmpty(LabelText) && this.Width > -1 && this.Height > -1)
            {
                Draw();
            }
        }

        void Draw()
        {
            if (string.IsNullOrEmpty(LabelText))
            {
                return;
            }
            if (this.KanjiFontName == null)
                this.KanjiFontName = Global.KanjiFont;
            // Both layouts are emptied, but every label built here goes into
            // LabelAbsoluteLayoutView.
            this.LabelAbsoluteLayoutView.Children.Clear();
            this.OverlineAbsoluteLayoutView.Children.Clear();
            try
            {
                // Any "[" switches to the reading layout; without one the text fills 90% of the
                // width and the full height in one vertically centred label.
                if (this.LabelText.IndexOf("[") > -1)
                {
                    ShowFuriganaLabel();
                }
                else
                {
                    // Use the whole thing as kanji
                    var maxFont = FontSizeHelper.MaxFont(LabelText, this.KanjiFontName, Width * 0.9, Height);
                    DrawLabel(LabelText, 0, 0, Width, Height, 0, (float)maxFont, KanjiColor, TextAlignment.Center, Colors.Transparent);
                }
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Estimates a character's advance as slightly under the font size for sizes below 100 by
        /// pulling toward 100: 20 gives 20 - 80×0.008 = 19.36 and 50 gives 49.5. Sizes between 20
        /// and 30, sizes of 40 to 99, and sizes of zero or below all use the 0.01 factor.
        /// </summary>
        float ScaledWidthForFontSize(float fontSize)
        {
            if (fontSize >= 100)
                return fontSize;

            var widthDiff = fontSize - 100;
            if (fontSize > 0 && fontSize <= 10)
                return fontSize + (widthDiff * 0.005f);
            if (fontSize > 10 && fontSize <= 20)
                return fontSize + (widthDiff * 0.008f);
            if (fontSize >= 30 && fontSize < 40)
                return fontSize + (widthDiff * 0.013f);
            return fontSize + (widthDiff * 0.01f);
        }

        void ShowFuriganaLabel()
        {
            // If text ends with 。 pad with 　
            string labelText = LabelText.EndsWith("。")
                ? "　" + LabelText
                : LabelText;
            // Periods are stripped from the working copy only; LabelText keeps them.
            labelText = labelText.Replace(".", "");

            // Converting before parsing means the base text and the readings are both converted.
            if (Global.UseKataPronunciations)
            {
                labelText = KanaHelper.ConvertHiraToKata(labelText);
            }

            var furiganaData = FuriganaHelper.GetFuriganaData(labelText, this.KanjiColor);
            var kanjiString = FuriganaHelper.KanjiFromFuriganaString(labelText);
            // If the helper finds no base text, the brackets are simply removed and everything is
            // drawn as base text.
            if (string.IsNullOrEmpty(kanjiString))
            {
                kanjiString = labelText.Replace("[", "").Replace("]", "");
            }
            // Colour markers are removed so that they don't count toward the length used for
            // width.
            var scaleWidthString = FormattedStringHelper.StringWithoutColorMarkers(kanjiString);

            var percentageOfHightForKanji = 1 - ((double)FuriganaHeightPercent / 100);
            // First fit to 90% of Width and the full Height; if that size's expected height isn't
            // below the base share (e.g. 80 ≥ 75 with Height 100 and 25%), refit to the full Width
            // and that share.
            var kanjiFontSize = (float)FontSizeHelper.MaxFont(scaleWidthString, KanjiFontName, Width * 0.9, Height);
            bool noScaling = FontSizeHelper.ExpectedHeightFor(KanjiFontName, kanjiFontSize) < Height * percentageOfHightForKanji;
            if (!noScaling)
            {
                kanjiFontSize = (float)FontSizeHelper.MaxFont(scaleWidthString, KanjiFontName, Width, Height * percentageOfHightForKanji);
            }

            float widthOfChar = ScaledWidthForFontSize(kanjiFontSize);
            double startX = HorizontalTextAlignment == TextAlignment.Start
                ? Width * 0.05
                : 0;
            // Total width of the base line, capped at Width; e.g. 5 characters at 19.36 give 96.8,
            // so centring in 200 starts the cursor at 51.6.
            double width = Math.Min((double)(widthOfChar * scaleWidthString.Length), Width);
            double currentX = HorizontalTextAlignment == TextAlignment.Start
                ? startX
                : (Width - width) / 2;

            var heightForKanji = FontSizeHelper.ExpectedHeightFor(KanjiFontName, kanjiFontSize);
            var furiganaFontSize = FuriganaFontSizePercent == -1 ? -1 : kanjiFontSize * (FuriganaFontSizePercent / 100.0f);
            // The reading row's height is taken from the width of one wide glyph at the reading
            // size.
            var heightForFurigana = FontSizeHelper.ExpectedWidthFor(KanjiFontName, "願", furiganaFontSize);

            // The space left over is split evenly, so the base-plus-reading block is centred
            // vertically.
            var ySpan = Height - heightForKanji - heightForFurigana;
            var startY = ySpan / 2;

            var topXOffset = FontSizeHelper.FuriganaLabelKanjiTextTopXOffset(KanjiFontName, kanjiFontSize);
            var topPadding = FontSizeHelper.FuriganaLabelKanjiTextTopPadding(KanjiFontName, kanjiFontSize);
            // The base text is drawn across the full Width from startX, bottom-aligned in its box,
            // with its size truncated to an int.
            DrawLabel(kanjiString, startX, startY + topXOffset, Width, heightForKanji, topPadding, (int)kanjiFontSize, KanjiColor, TextAlignment.End, Colors.Transparent);

            var furiganaY = startY + heightForKanji;

            if (IsFuriganaVisible)
            {
                furiganaData.ForEach(o =>
                {
                    // A segment with an empty Kj only moves the cursor by the width of its K text.
                    if (o.Kj == "")
                    {
                        currentX += (widthOfChar * o.K.Length);
                        return;
                    }

                    float kanjiWidth = widthOfChar * o.Kj.Length;
                    // Each segment gets its own reading size, based on how many characters are
                    // above and below.
                    furiganaFontSize = FuriganaFontSize(o.Kj.Length, kanjiFontSize, o.K.Length);

                    double furiganaOffset = 0;
                    // With Start alignment the label text would hug the left edge, so it is
                    // centred by hand: a span of 38.72 holding 4 readings at size 6 gives (38.72 -
                    // 24) / 2 = 7.36. Other alignments rely on the label's own centring within
                    // kanjiWidth.
                    if (this.HorizontalTextAlignment == TextAlignment.Start)
                    {
                        furiganaOffset = (kanjiWidth - furiganaFontSize * o.K.Length) / 2;
                    }
                    var furiTopPadding = FontSizeHelper.FuriganaLabelFuriganaTextTopPadding(KanjiFontName, furiganaFontSize);
                    DrawLabel(o.K, furiganaOffset + currentX, furiganaY, kanjiWidth, heightForFurigana, furiTopPadding, furiganaFontSize, this.FuriganaColor, TextAlignment.Center, Colors.Transparent);

                    currentX += kanjiWidth;
                });
            }
        }

        /// <summary>
        /// Next(0, 4) only returns 0 to 3, so the Transparent default is never reached.
        /// </summary>
        Color RandomColor()
        {
            switch (new Random().Next(0, 4))
            {
                case 0:
                    return Colors.Blue;
                case 1:
                    return Colors.Orange;
                case 2:
                    return Colors.Red;
                case 3:
                    return Colors.Green;
                default:
                    return Colors.Transparent;
            }
        }

        // Furigana will be a percentage of the kanji being shown. No more than double the number of kanji
        float FuriganaFontSize(int kanjiLength, float kanjiFontSize, int kanaLength)
        {
            // The reading size is the smaller of 30% of the base size and a limit set by the
            // reading's length. For a base size of 20 over two characters: 4 readings give 40 /
            // 4.2 = 9.52, so 6 wins, while one character with 3 readings gives 20 / 3.5 = 5.71.
            // With 2 or fewer readings the 30% cap always wins.
            var fourthKanjiFontSize = kanjiFontSize * 0.3f;

            var maxWidthForDoubleKanji = kanjiLength * kanjiFontSize;
            var doubleKanjiBasedOnKana = kanaLength > 3
                ? maxWidthForDoubleKanji / (4.2f)
                : kanaLength == 3
                    ? maxWidthForDoubleKanji / (3.5f)
                    : maxWidthForDoubleKanji * 0.30f;

            return Math.Min(fourthKanjiFontSize, doubleKanjiBasedOnKana);
        }

        /// <summary>
        /// Adds a solid orange box to the same layout as the labels, at the given bounds.
        /// </summary>
        void DrawDebugBox(double x, double y, double width, double height)
        {
            var box = new BoxView();
            box.BackgroundColor = Colors.Orange;

            var rect = new Rect(x, y, width, height);
            AbsoluteLayout.SetLayoutBounds(box, rect);
            this.LabelAbsoluteLayoutView.Children.Add(box);
        }

        void DrawLabel(string text, double x, double y, double width, double height, double topPadding, float fontSize, Color textColor, TextAlignment vertTextAlignment, Color background)
        {
            // Scales the font by 0.95 when the device manufacturer contains "samsung", and
            // otherwise by 1.
            var ios = DeviceInfo.Manufacturer.ToLower().Contains("samsung") ? 0.95 : 1;
            var label = new Label();
            label.Text = text;
            // The formatted text gets the size truncated to an int, while FontSize below keeps the
            // fraction.
            label.FormattedText = FormattedStringHelper.GetFormattedString(text, KanjiFontName, (int)(fontSize * ios), textColor);
            label.VerticalTextAlignment = vertTextAlignment;
            label.HorizontalTextAlignment = this.HorizontalTextAlignment;
            label.FontFamily = KanjiFontName;
            label.TextColor = textColor;
            label.FontSize = fontSize * ios;
            label.BackgroundColor = background;
            // The top padding pushes the text down inside its box to line glyphs up per font and
            // size.
            label.Padding = new Thickness(0, topPadding, 0, 0);

            var rect = new Rect(x, y, width, height);
            AbsoluteLayout.SetLayoutBounds(label, rect);
            // Children are appended, so later labels, such as the readings, sit above earlier
            // ones.
            this.LabelAbsoluteLayoutView.Children.Add(label);
        }
    }
}
