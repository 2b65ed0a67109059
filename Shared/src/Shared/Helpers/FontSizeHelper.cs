/*
 * Estimates text metrics from fixed per-font ratios instead of measuring glyphs, and supplies
 * per-font margin, padding and offset adjustments for labels and circle buttons. Each character is
 * taken as width ratio × font size wide and each line as height ratio × font size tall, and
 * MaxFont and the Expected methods build on these two ratio lookups. Fonts not named in a switch
 * fall to the default branch, which gives ratio 1 or zero offset. Most offsets are returned as
 * fontSize times a constant, so they scale with the text.
 */
using System;

namespace Shared.Helpers
{
    public static class FontSizeHelper
    {
        /// <summary>
        /// Returns 0 for null text or font name, or for a box under 1 unit in either dimension.
        /// </summary>
        public static double MaxFont(string text, string fontName, double width, double height)
        {
            if (text == null || fontName == null || width < 1 || height < 1) return 0;
            Console.WriteLine($"FontSizeHelper.MaxFont: text: {text} fontName: {fontName} width: {width} height: {height}");

            // Compares the box's aspect with the text's: 4 characters in a default font need ratio
            // 4, so a 200×40 box (5) is height-bound and returns 40, while a 100×40 box (2.5) is
            // width-bound and returns 100 / 4 = 25.
            var aspectRatio = width / height;
            var count = text.Length;
            var fontHeightRatio = HeightRatioForFont(fontName);
            var fontWidthRatio = WidthRatioForFont(fontName, count);
            var expectedRatio = fontWidthRatio * count / fontHeightRatio;

            if (aspectRatio > expectedRatio)
                //super wide
                return height / fontHeightRatio;
            //normal
            return width / count / fontWidthRatio;
        }

        public static double ExpectedHeightFor(string fontName, double fontSize)
        {
            var heightMult = HeightRatioForFont(fontName);
            return heightMult * fontSize;
        }

        public static double ExpectedWidthFor(string fontName, string text, double fontSize)
        {
            var widthMult = WidthRatioForFont(fontName);
            return widthMult * fontSize * text.Length;
        }

        public static double ExpectedHeightWithSetWidth(string fontName, string text, double fontSize, double width)
        {
            var expectedWidth = ExpectedWidthFor(fontName, text, fontSize);
            var expectedHeight = ExpectedHeightFor(fontName, fontSize);

            // Lines needed times line height: 10 characters at size 20 in a default font need
            // width 200, so a width of 150 takes Math.Ceiling(1.33) = 2 lines and returns 40. The
            // width ratio here ignores character count, unlike in MaxFont.
            return Math.Ceiling(expectedWidth / width) * expectedHeight;
        }

        /// <summary>
        /// Line-height multipliers relative to font size; 1.15 means a line is 15% taller than the
        /// size.
        /// </summary>
        private static double HeightRatioForFont(string fontName)
        {
            switch (fontName)
            {
                case "EPSON-KAISHO": return 1;
                case "UDDigiKyokashoN-R.ttf#UD Digi Kyokasho N-R": return 1;
                case "UD Digi Kyokasho N-R": return 1;
                case "gulim": return 1;
                case "gulim.ttc#Gulim": return .875;
                case "AppleMyungjo": return 1;
                case "AppleMyungjo.ttf#Regular": return 1;
                case "SFUIText-Light.ttf#SF UI Text": return 1.15;
                case "SFUILight": return 1.15;
                case "DFKyoKaSho-W4": return .9;
                case "kyoukasho.ttf#DFKyoKaSho-W4": return .95;
                default: return 1;
            }
        }

        private static double WidthRatioForFont(string fontName)
        {
            switch (fontName)
            {
                case "EPSON-KAISHO": return 1;
                case "UD Digi Kyokasho N-R": return 1;
                case "AppleMyungjo.ttf#Regular": return 1;
                case "DFKyoKaSho-W4": return 1;
                case "SFUILight": return .8;
                case "SFUIText-Light.ttf#SF UI Text": return .8;
                default: return 1;
            }
        }
        /// <summary>
        /// For the two SF UI names the ratio shrinks as the text grows: under 8 characters .85, 8
        /// to 14 characters .65, 15 or more .55. Other fonts use the count-free lookup.
        /// </summary>
        private static double WidthRatioForFont(string fontName, int charCount)
        {
            switch (fontName)
            {
                case "SFUILight":
                case "SFUIText-Light.ttf#SF UI Text":
                    if (charCount < 8) return .85;
                    if (charCount < 15) return .65;
                    return .55;
                default: return WidthRatioForFont(fontName);
            }
        }

        /// <summary>
        /// Thickness order is left, top, right, bottom, and a negative top shifts text up;
        /// gulim.ttc#Gulim at size 40 gets a top of about -2.46.
        /// </summary>
        public static Microsoft.Maui.Thickness GetMarginForAutolabelFont(string fontName, double fontSize)
        {
            switch (fontName)
            {
                case "gulim": return new Microsoft.Maui.Thickness(0, 0, 0, 0);
                case "gulim.ttc#Gulim": return new Microsoft.Maui.Thickness(0, fontSize * -.0614, 0, 0);
                case "AppleMyungjo": return new Microsoft.Maui.Thickness(0, 0, 0, 0);// Apple Myungjo
                case "AppleMyungjo.ttf#Regular": return new Microsoft.Maui.Thickness(0, fontSize * -.47, 0, 0); // Apple Myungjo
                default: return new Microsoft.Maui.Thickness(0, 0, 0, 0);
            }
        }

        public static Microsoft.Maui.Thickness GetPaddingForAutolabelFont(string fontName, double fontSize)
        {
            switch (fontName)
            {
                case "gulim": return new Microsoft.Maui.Thickness(0, 0, 0, 0);
                case "gulim.ttc#Gulim": return new Microsoft.Maui.Thickness(0, 0, 0, 0);
                case "AppleMyungjo": return new Microsoft.Maui.Thickness(0, fontSize * 0.18, 0, 0);// Apple Myungjo
                case "AppleMyungjo.ttf#Regular": return new Microsoft.Maui.Thickness(0, 0, 0, 0); // Apple Myungjo
                case "SFUIText-Light.ttf#SF UI Text": return new Microsoft.Maui.Thickness(0, fontSize * -.28, 0, 0);
                default: return new Microsoft.Maui.Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns an absolute length, fontSize × 0.13 for gulim.ttc#Gulim and 0 for every other
        /// font.
        /// </summary>
        public static double HeightOffsetPercentForCircleButton(string fontName, double fontSize)
        {
            switch (fontName)
            {
                case "gulim.ttc#Gulim": return fontSize * 0.13;
                default: return 0;
            }
        }

        public static double HeightOffsetPercentForAutoLabel(string fontName, double fontSize)
        {
            switch (fontName)
            {
                case "AppleMyungjo": return fontSize * 0.12; // Apple Myungjo
                case "AppleMyungjo.ttf#Regular": return fontSize * 0.45; // Apple Myungjo
                default: return 0;
            }
        }

        public static double RequestedHeightForCircleButton(string fontName, double circleHeight)
        {
            switch (fontName)
            {
                case "AppleMyungjo.ttf#Regular": return circleHeight * 1.3; // Apple Myungjo
                default: return circleHeight;
            }
        }

        /// <summary>
        /// Shared, non-readonly static multipliers applied to fontSize by the furigana methods
        /// below; changing one affects every later call.
        /// </summary>
        static double FuriganaLabelKanjiTextTopPaddingPercent = -.3;
        static double FuriganaLabelKanjiTextTopXOffsetPercent = .23;
        public static double FuriganaLabelKanjiTextTopPadding(string fontName, double fontSize)
        {
            switch (fontName)
            {
                case "hiramarupro.otf#Hiragino Maru Gothic ProN": return fontSize * FuriganaLabelKanjiTextTopPaddingPercent; // Hiragino Maru Gothic ProN
                default: return 0;
            }
        }


        public static double FuriganaLabelKanjiTextTopXOffset(string fontName, double fontSize)
        {
            switch (fontName)
            {
                case "hiramarupro.otf#Hiragino Maru Gothic ProN": return fontSize * FuriganaLabelKanjiTextTopXOffsetPercent; // Hiragino Maru Gothic ProN
                default: return 0;
            }
        }

        static double FuriganaLabelFuriganaTextTopPaddingPercent = -.38;
        public static double FuriganaLabelFuriganaTextTopPadding(string fontName, double fontSize)
        {
            switch (fontName)
            {
                case "hiramarupro.otf#Hiragino Maru Gothic ProN": return fontSize * FuriganaLabelFuriganaTextTopPaddingPercent; // Hiragino Maru Gothic ProN
                default: return 0;
            }
        }

        /// <summary>
        /// Unlike the other lookups, this returns the raw fraction without scaling by any font
        /// size.
        /// </summary>
        public static double HeightOffsetPercentForFont(string fontName)
        {
            switch (fontName)
            {
                case "gulim": return 0;
                case "gulim.ttc#Gulim": return 0;
                case "AppleMyungjo": return 0.2; // Apple Myungjo
                case "AppleMyungjo.ttf#Regular": return 0; // Apple Myungjo
                case "SFUIText-Light.ttf#SF UI Text": return 0;
                case "SFUILight": return 0.2;
                default: return 0;
            }
        }

        /// <summary>
        /// Top-margin fractions, read only by GetMarginForFont; negative values pull text upward.
        /// </summary>
        static double TopMarginPercentForFont(string fontName)
        {
            switch (fontName)
            {
                case "gulim": return 0;
                case "gulim.ttc#Gulim": return -.075;
                case "AppleMyungjo": return 0.2;
                case "AppleMyungjo.ttf#Regular": return -.475;
                case "SFUIText-Light.ttf#SF UI Text": return -.3;
                case "SFUILight": return -.15;
                case "hiramarupro.otf#Hiragino Maru Gothic ProN": return -.42; // Hiragino Maru Gothic ProN
                default: return 0;
            }
        }
        static double LeftMarginPercentForFont(string fontName)
        {
            switch (fontName)
            {
                case "AppleMyungjo": return 0; // Apple Myungjo
                case "AppleMyungjo.ttf#Regular": return -0.0375; // Apple Myungjo
                default: return 0;
            }
        }
        public static Microsoft.Maui.Thickness GetMarginForFont(string fontName, double fontSize)
        {
            switch (fontName)
            {
                case "AppleMyungjo.ttf#Regular": return new Microsoft.Maui.Thickness(0, 0, 0, 0); // Apple Myungjo
                default:
                    // Other fonts get their left and top fractions scaled by size, so
                    // gulim.ttc#Gulim at 40 gives a left of 0 and a top of -3.
                    var left = LeftMarginPercentForFont(fontName);
                    var top = TopMarginPercentForFont(fontName);
                    var leftOffset = left * fontSize;
                    var topOffset = top * fontSize;
                    return new Microsoft.Maui.Thickness(leftOffset, topOffset, 0, 0);
            }
        }

        public static Microsoft.Maui.Thickness GetPaddingForFont(string fontName, double fontSize)
        {
            switch (fontName)
            {
                // Only AppleMyungjo.ttf#Regular gets padding, a top of -0.3 × fontSize.
                case "AppleMyungjo.ttf#Regular": return new Microsoft.Maui.Thickness(0, fontSize * -0.3, 0, 0); // Apple Myungjo
                default: return new Microsoft.Maui.Thickness(0, 0, 0, 0);
            }
        }
    }
}
