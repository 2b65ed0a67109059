/*
 * Turns a coordinate string into strokes and keeps a cursor over the current stroke and the
 * current point within it, for drawing a character step by step. The constructor and Reset both
 * parse the string and set both indices to zero. LineDone advances to the next stroke and sets
 * Done after the last one. GetCurrentStroke reports odd states to the server and falls back to the
 * last stroke. GetCurrentCord turns the point index into a start, middle or end point and records
 * which kind it returned in CordType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Dispatching;

using Shared.Helpers;
using Shared.Server;
using SharedClasses;

namespace Shared.Controls
{
    public class DrawViewModel
    {
        List<Stroke> strokes = new List<Stroke>();
        private int currentStrokeIndex;
        private int currentCordIndex;
        public bool Done;
        /// <summary>
        /// Set as a side effect of GetCurrentCord, so it describes the point most recently
        /// returned.
        /// </summary>
        public CordType CordType;
        private string character;
        private string cords;

        public DrawViewModel(string character, string cords)
        {
            this.character = character;
            this.cords = cords;
            ParseCords(cords);
            currentStrokeIndex = 0;
            currentCordIndex = 0;
        }


        /// <summary>
        /// Done becomes true once the index reaches the stroke count, e.g. after the third call for
        /// three strokes.
        /// </summary>
        public void LineDone()
        {
            currentStrokeIndex++;
            if(currentStrokeIndex >= strokes.Count)
            {
                Done = true;
            }
        }

        /// <summary>
        /// With no strokes, this reports the error and returns default. Past the end, it reports
        /// and then returns the last stroke instead of throwing.
        /// </summary>
        public Stroke GetCurrentStroke()
        {
            if (strokes.Count == 0)
            {
                string cordsData = $"Char: {character}, Cords: {cords}";
                ServerHelper.SendCommentFireAndForget("Error AFEDUJ", $"Strokes.Count == 0, {cordsData}");
                return default;
            }
            if (currentStrokeIndex >= strokes.Count)
            {
                string cordsData = $"Char: {character}, Cords: {cords}";
                ServerHelper.SendCommentFireAndForget("Error AFEDUU", $"currentStrokeIndex >= strokes.Count, {cordsData}");
            }
            if (currentCordIndex < 0)
            {
                string cordsData = $"Char: {character}, Cords: {cords}";
                ServerHelper.SendCommentFireAndForget("Error AFEDQQ", $"currentStrokeIndex < 0, {cordsData}");
            }

            if (currentStrokeIndex >= strokes.Count)
                return strokes[strokes.Count() - 1];

            return strokes[currentStrokeIndex];
        }

        /// <summary>
        /// Index 0 is the start point, 1 to MidCords.Count are the middle points and MidCords.Count
        /// + 1 is the end point; with two middle points, indices 0, 1, 2 and 3 map to start,
        /// middle, middle and end.
        /// </summary>
        public Cord GetCurrentCord()
        {
            var stroke = strokes[currentStrokeIndex];

            if (currentCordIndex == 0)
            {
                CordType = CordType.Start;
                return stroke.StartCord;
            }
            if (currentCordIndex == stroke.MidCords.Count + 1)
            {
                CordType = CordType.End;
                return stroke.EndCord;
            }

            CordType = CordType.Mid;
            return stroke.MidCords[currentCordIndex - 1];
        }


        public void Reset(string cords)
        {
            ParseCords(cords);
            currentCordIndex = 0;
            currentStrokeIndex = 0;
        }

        /// <summary>
        /// Splits on "],[" into three groups of start, middle and end points, each holding one
        /// semicolon-separated entry per stroke. Entry i of each group forms stroke i, so
        /// "[a;b],[c;d],[e;f]" gives strokes (a, c, e) and (b, d, f). An empty string gives no
        /// strokes, and fewer than three groups, or shorter middle or end groups, throws
        /// IndexOutOfRangeException.
        /// </summary>
        void ParseCords(string cordsString)
        {
            strokes.Clear();
            if (!string.IsNullOrEmpty(cordsString))
            {
                var strokesStrings = cordsString.Split(new string[] { "],[" }, StringSplitOptions.None);
                var startCordsStrings = strokesStrings[0]
                    .TrimStart(new Char[] { '[' })
                    .Split(new char[] { ';' });
                var midCordsStrings = strokesStrings[1]
                    .TrimStart(new Char[] { '[' })
                    .Split(new char[] { ';' });
                var endCordsStrings = strokesStrings[2]
                    .TrimEnd(new Char[] { ']' })
                    .Split(new char[] { ';' });

                for (int i = 0; i < startCordsStrings.Length; i++)
                {
                    strokes.Add(new Stroke(startCordsStrings[i], midCordsStrings[i], endCordsStrings[i]));
                }
            }
        }
    }
}
