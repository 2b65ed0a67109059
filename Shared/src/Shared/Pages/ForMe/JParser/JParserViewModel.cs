/*
 * The constructor fetches the parser settings off the UI thread, splits the text into trimmed
 * non-empty lines, then shows the first line on the main thread. GetNextWordList advances one line
 * per call, stops at the last line, and recomputes the unknown parts each time; called with false,
 * it only recomputes the current line. UnknownParts rebuilds its word set from both global
 * dictionary lists on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Shared.Server;

namespace Shared.Pages.ForMe.JParser
{
    // Walks the J-Parser text (JParserSettings.CurrentData on the server) line by line and lists
    // the parts of the current line that no dictionary entry covers yet; NewJishoView adds those entries.
    public class JParserViewModel : ViewModel
    {
        private List<string> lines = new List<string>();
        private int lineIndex = -1;
        private string currentLine = "";
        private List<string> unknownWords = new List<string>();

        public JParserViewModel(INavigation navigation) : base(navigation)
        {
            Task.Run(async () =>
            {
                var settings = await ServerHelper.GetJParserSettings().ConfigureAwait(false);
                lines = (settings?.CurrentData ?? "").Split('\n').Select(o => o.Trim()).Where(o => o.Length > 0).ToList();
                MainThread.BeginInvokeOnMainThread(() => GetNextWordList(true));
            });
        }

        public string CurrentLine
        {
            get => currentLine;
            set => Set(ref currentLine, value);
        }

        public List<string> UnknownWords
        {
            get => unknownWords;
            set => Set(ref unknownWords, value);
        }

        public void GetNextWordList(bool moveToNextLine)
        {
            // At the last line the index stays put, so further calls show that line again.
            if (moveToNextLine && lineIndex < lines.Count - 1)
            {
                lineIndex++;
            }

            CurrentLine = lineIndex >= 0 && lineIndex < lines.Count ? lines[lineIndex] : "";
            UnknownWords = UnknownParts(CurrentLine);
        }

        // Longest dictionary match from each position; the characters no entry covers are collected into unknown parts.
        private static List<string> UnknownParts(string line)
        {
            var known = new HashSet<string>(Global.jishosWithFreq.Concat(Global.jishos)
                .SelectMany(o => o.KanjiElements.Select(k => k.Kanji).Concat(o.ReadingElements.Select(r => r.Reading)))
                .Where(o => !string.IsNullOrEmpty(o)));
            // The longest known entry bounds the match length; an empty set still tries single
            // characters.
            int maxLength = known.Count == 0 ? 1 : known.Max(o => o.Length);

            var parts = new List<string>();
            string unknown = "";
            int i = 0;
            while (i < line.Length)
            {
                int matched = 0;
                // Tries the longest substring first and stops at the first hit, so 東京 wins over 東
                // when both are known.
                for (int length = Math.Min(maxLength, line.Length - i); length > 0 && matched == 0; length--)
                {
                    if (known.Contains(line.Substring(i, length)))
                    {
                        matched = length;
                    }
                }

                // Whitespace and punctuation end an unknown part. They are skipped one character
                // at a time and are never reported.
                if (matched > 0 || char.IsWhiteSpace(line[i]) || char.IsPunctuation(line[i]))
                {
                    if (unknown.Length > 0)
                    {
                        parts.Add(unknown);
                        unknown = "";
                    }

                    // Example: in 猫がXYです with 猫, が and です known, 猫 and が match, X and Y gather
                    // into "XY", and です closes that part, giving ["XY"].
                    i += Math.Max(matched, 1);
                }
                else
                {
                    unknown += line[i];
                    i++;
                }
            }

            if (unknown.Length > 0)
            {
                parts.Add(unknown);
            }

            // A repeated unknown part is listed only once.
            return parts.Distinct().ToList();
        }
    }
}
