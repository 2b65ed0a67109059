/*
 * Turns marked-up text into a MAUI FormattedString of Spans. GetFormattedString walks the string
 * left to right, using FindColorMarker to locate the earliest start character, GetEndChar to find
 * its partner and GetColor to tint the enclosed text. A literal backslash-n sequence becomes a
 * line-break span. Text outside markers keeps the caller's font, size and color, and
 * IsColorStartMarker and StringWithoutColorMarkers work from the same marker set.
 */
using System;
using Microsoft.Maui.Graphics;

namespace Shared.Helpers
{
    public static class FormattedStringHelper
    {
        public static Microsoft.Maui.Controls.FormattedString GetFormattedString(this string data, string fontName, int fontSize, Microsoft.Maui.Graphics.Color color)
        {
            var formattedString = new Microsoft.Maui.Controls.FormattedString();
            // A null input stays null here and then returns an empty FormattedString on the next
            // line.
            data = data?.Replace("#c", "ñ");
            if (string.IsNullOrEmpty(data)) return formattedString;
            var addDot = false;
            // A trailing '。' is removed now and re-added as a '.' span after the loop.
            if (data[data.Length - 1] == '。')
            {
                data = data.Substring(0, data.Length - 1);
                addDot = true;
            }
            // Wrapping each ideographic space in 「」 turns it into its own marked segment, which
            // later takes the UD Digi Kyokasho N-R font.
            data = data.Replace("\u3000", "「\u3000」");

            while (data.Length > 0)
            {
                var firstMarkerIndex = FindColorMarker(data);
                var firstNewLineMarkerIndex = data.IndexOf("\\n");
                // && binds tighter than ||, so this branch runs when a \n sequence exists and
                // either no marker exists or the \n comes first.
                if (firstNewLineMarkerIndex > -1 && firstMarkerIndex == -1 || firstNewLineMarkerIndex > -1 && firstNewLineMarkerIndex < firstMarkerIndex)
                {
                    //no color, but has new line
                    var lastString = data.Substring(0, firstNewLineMarkerIndex);
                    var spanLast = new Microsoft.Maui.Controls.Span();
                    spanLast.TextColor = color;
                    spanLast.Text = lastString;
                    spanLast.FontSize = fontSize;
                    spanLast.FontFamily = fontName;

                    formattedString.Spans.Add(spanLast);
                    // The break span fixes its size at 16 and sets neither font nor color.
                    formattedString.Spans.Add(new Microsoft.Maui.Controls.Span { Text = System.Environment.NewLine, FontSize = 16 });
                    // The \n is two characters in the data, a backslash and an n, so two are
                    // skipped.
                    data = data.Substring(firstNewLineMarkerIndex + 2);
                }
                else if (firstMarkerIndex > -1)
                {
                    //color marker found
                    var firstString = data.Substring(0, firstMarkerIndex);
                    var firstMarkerChar = data.Substring(firstMarkerIndex, 1);
                    // Only the matching end character is searched for, so nested markers stay as
                    // literal text: "{a<b>}" yields the segment "a<b>". With no end character, the
                    // rest of the string becomes the segment.
                    var lastMarkerIndex = data.IndexOf(GetEndChar(firstMarkerChar), firstMarkerIndex + 1, StringComparison.Ordinal);
                    if (lastMarkerIndex == -1) lastMarkerIndex = data.Length;
                    var colorString = data.Substring(firstMarkerIndex + 1, lastMarkerIndex - firstMarkerIndex - 1);
                    // For "a{b}c" this pass adds "a" in the base color and "b" in GetColor's color
                    // for '{', and the next pass adds "c"; a marker at index 0 still adds an empty
                    // leading span.
                    data = lastMarkerIndex < data.Length ? data.Substring(lastMarkerIndex + 1) : "";

                    var span1 = new Microsoft.Maui.Controls.Span();
                    span1.TextColor = color;
                    span1.Text = firstString;
                    span1.FontSize = fontSize;
                    span1.FontFamily = fontName;

                    formattedString.Spans.Add(span1); // name string
                    var newFont = colorString == "・" || colorString == "、" || colorString == "\u3000" ? "UD Digi Kyokasho N-R" : fontName;
                    var span2 = new Microsoft.Maui.Controls.Span();
                    if (firstMarkerChar == "[")
                    {
                        span2.TextColor = color;
                        span2.FontSize = fontSize;
                        span2.FontFamily = Global.EnglishFont_Bold;
                        span2.FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold;
                    }
                    else
                    {
                        span2.TextColor = GetColor(firstMarkerChar, color);
                        span2.FontSize = fontSize;
                        span2.FontFamily = newFont;
                    }
                    span2.Text = colorString;
                    formattedString.Spans.Add(span2); // word string
                }
                else
                {
                    // no markers and no new lines so just add it as is
                    var lastSpan = new Microsoft.Maui.Controls.Span();
                    lastSpan.TextColor = color;
                    lastSpan.Text = data;
                    lastSpan.FontSize = fontSize;
                    lastSpan.FontFamily = fontName;

                    formattedString.Spans.Add(lastSpan);
                    data = "";
                }
            }
            if (addDot)
            {
                Microsoft.Maui.Controls.Span span1 = new Microsoft.Maui.Controls.Span();
                span1.TextColor = color;
                span1.Text = ".";
                span1.FontSize = fontSize;
                // The closing dot takes the base color and size but no font family.
                formattedString.Spans.Add(span1);
            }
            return formattedString;
        }

        /// <summary>
        /// Returns the index of the earliest of the nine start characters, or -1 when none is
        /// present.
        /// </summary>
        public static int FindColorMarker(string data)
        {
            int NO_OP_CONST = 10000; //NO OP CONSTANT
            int testIndex = data.IndexOf("{");
            int startPIndex = data.IndexOf("＜");
            int endPIndex = data.IndexOf("¡");
            int endIndex = data.IndexOf("<");
            int lastIndex = data.IndexOf("「");
            int lastVIndex = data.IndexOf("『");
            int lastKIndex = data.IndexOf("→");
            int helpIndex = data.IndexOf("↑");
            int vocabIndex = data.IndexOf("à");
            int firstMarkerIndex = NO_OP_CONST;
            if (testIndex > -1 && testIndex < firstMarkerIndex) firstMarkerIndex = testIndex;
            if (startPIndex > -1 && startPIndex < firstMarkerIndex) firstMarkerIndex = startPIndex;
            if (endIndex > -1 && endIndex < firstMarkerIndex) firstMarkerIndex = endIndex;
            if (lastIndex > -1 && lastIndex < firstMarkerIndex) firstMarkerIndex = lastIndex;
            if (lastVIndex > -1 && lastVIndex < firstMarkerIndex) firstMarkerIndex = lastVIndex;
            if (endPIndex > -1 && endPIndex < firstMarkerIndex) firstMarkerIndex = endPIndex;
            if (vocabIndex > -1 && vocabIndex < firstMarkerIndex) firstMarkerIndex = vocabIndex;
            if (helpIndex > -1 && helpIndex < firstMarkerIndex) firstMarkerIndex = helpIndex;
            if (lastKIndex > -1 && lastKIndex < firstMarkerIndex) firstMarkerIndex = lastKIndex;
            if (firstMarkerIndex != NO_OP_CONST) return firstMarkerIndex;
            return -1;
        }

        /// <summary>
        /// Matches the same nine start characters that FindColorMarker looks for.
        /// </summary>
        public static bool IsColorStartMarker(string c)
        {
            if (c == "{") return true;
            if (c == "＜") return true;
            if (c == "¡") return true;
            if (c == "<") return true;
            if (c == "「") return true;
            if (c == "『") return true;
            if (c == "à") return true;
            if (c == "→") return true;
            if (c == "↑") return true;
            return false;
        }

        /// <summary>
        /// Passes the string through Without for each of the nine start characters and for its end
        /// partner from GetEndChar.
        /// </summary>
        public static string StringWithoutColorMarkers(string data)
        {
            return data
                .Without("{")
                .Without("}")
                .Without("＜")
                .Without("＞")
                .Without("¡")
                .Without("¿")
                .Without("<")
                .Without(">")
                .Without("「")
                .Without("」")
                .Without("『")
                .Without("』")
                .Without("à")
                .Without("À")
                .Without("→")
                .Without("←")
                .Without("↑")
                .Without("↓");
        }

        /// <summary>
        /// Pairs each start character with its closing one; characters without a pair map to an
        /// empty string.
        /// </summary>
        public static string GetEndChar(string startChar)
        {
            switch (startChar)
            {
                case "{": return "}";
                case "＜": return "＞";
                case "¡": return "¿";
                case "<": return ">";
                case "「": return "」";
                case "『": return "』";
                case "（": return "）";
                case "à": return "À";
                case "→": return "←";
                case "↑": return "↓";
                default: return "";
            }
        }

        /// <summary>
        /// Unlisted start characters keep the caller's baseColor.
        /// </summary>
        public static Microsoft.Maui.Graphics.Color GetColor(string startChar, Microsoft.Maui.Graphics.Color baseColor)
        {
            switch (startChar)
            {
                case "{": return Color.FromRgb(188, 40, 54);
                case "＜": return Color.FromRgb(46, 108, 189);
                case "¡": return Color.FromRgb(54, 135, 229);
                case "<": return Color.FromRgb(255, 112, 0);
                case "「": return Color.FromRgb(109, 166, 70);
                case "『": return Color.FromRgb(116, 87, 189);
                case "（": return Color.FromRgb(95, 70, 52);
                case "à": return Color.FromRgb(134, 146, 162);
                case "→": return Color.FromRgb(255, 255, 255);
                case "↑": return Color.FromRgb(230, 64, 80);
                default: return baseColor;
            }
        }
    }
}
