/*
 * Drives a page for editing the relative-position constraints of a kanji's stroke points. A
 * character is loaded from the local database and its stroke coordinates are parsed into strokes.
 * Its constraints come from the server record or, when that record is empty, are generated from
 * the coordinates. The forward and back commands step through each stroke's start, middle and end
 * points, drawing a dot at each, while the current point's constraints are shown as shaded boxes
 * over a 0–1000 grid scaled to the canvas. A direction picked with the arrow commands, followed by
 * a tap near a dot or typed text, replaces that point's constraint for that direction, and sending
 * serialises everything, uploads it and, on success, writes it to the local W table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Shared.Controls;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.AppSpecific.Kanji;
using Shared.Server;
using WebModels;

using Cord = Shared.Helpers.Cord;
using CordType = Shared.Helpers.CordType;
using TapGestureRecognizer = Microsoft.Maui.Controls.TapGestureRecognizer;
using VisualElement = Microsoft.Maui.Controls.VisualElement;

namespace Shared.Pages.AppSpecific.Kanji
{
    /// <summary>
    /// The current point is given by currentStrokeIndex, currentCordType and midIndex together.
    /// GetCurrentReqs, ShowCurrentDot and ShowConstraints all read these three fields, so they must
    /// be updated before any of those methods runs.
    /// </summary>
    public class KanjiRelFixerViewModel : ViewModel
    {
        private KanjiRelFixer codeBehind;
        /// <summary>
        /// Parsed stroke coordinates in 0–1000 units. ShowCurrentDot also writes point titles onto
        /// these cords, and FindCordForConstraint later matches constraints against those titles.
        /// </summary>
        private List<Stroke> strokes = new List<Stroke>();
        /// <summary>
        /// Constraint data in the same order as strokes, so one index addresses both lists. Each
        /// point's Reqs entry is a string whose last letter is the direction s, n, e or w.
        /// </summary>
        private List<Rel> rels = new List<Rel>();
        /// <summary>
        /// Canvas side in pixels that the 0–1000 coordinate range maps onto, so 1000 units become
        /// 350 px.
        /// </summary>
        private double size = 350;

        private int currentStrokeIndex;
        private int midIndex;
        /// <summary>
        /// Together with midIndex, selects which point of the current stroke is active; midIndex is
        /// only meaningful while this is Mid.
        /// </summary>
        private CordType currentCordType;
        /// <summary>
        /// Unhighlighted constraint boxes now on screen, kept so they can be removed on the next
        /// redraw.
        /// </summary>
        private List<View> blockedViews = new List<View>();
        /// <summary>
        /// The constraint box for the selected direction is kept separately so it can be cleared on
        /// its own.
        /// </summary>
        private List<View> highlightedBlockedViews = new List<View>();
        private double yOffset = 0;
        /// <summary>
        /// Direction letter that the next tap or typed constraint applies to. Empty means none is
        /// selected, and taps are then ignored.
        /// </summary>
        private string currentSelectedDirection = "";
        private string entryChar;
        private string hintChar;
        private string infoText;
        /// <summary>
        /// One Dot per point visited since the last load, in visit order; the last entry is the
        /// current point.
        /// </summary>
        private List<Dot> dotViews = new List<Dot>();
        private string relInputString;
        /// <summary>
        /// Horizontal pixel shift applied to both dots and constraint boxes, so the two stay
        /// aligned.
        /// </summary>
        private double xOffset = 32;

        public KanjiRelFixerViewModel(INavigation navigation, string kj, KanjiRelFixer codeBehind) : base(navigation)
        {
            this.codeBehind = codeBehind;
            EntryChar = kj;
            // The tap overlay is posted to the main thread, so it may be added after the
            // constructor returns.
            AddTapView();
        }

        public Microsoft.Maui.Graphics.Color ButtonBackgroundColor => Theme.ButtonBackgroundColor;

        public ICommand NextButtonHit => new Command(async () =>
        {
            return;
        });

        public ICommand AutoButtonHit => new Command(async () =>
        {
            return;
        });

        public ICommand DeleteButtonHit => new Command(async () =>
        {
            // With no direction selected, every stored string ends with the empty suffix, so this
            // removes all constraints of the current point.
            DeleteRelsForDirection();
        });

        public ICommand SendButtonHit => new Command(() =>
        {
            // The returned task is not awaited, so the command completes before the upload and
            // database write finish.
            OutputAndSend();
        });

        public void InputTextChanged(string inText)
        {
            if (!String.IsNullOrEmpty(inText))
            {
                // Empty or null text is ignored, leaving the currently loaded character on screen.
                LoadChar(inText);
            }
        }

        public string EntryChar
        {
            get => entryChar;
            set => Set(ref entryChar, value);
        }

        public string HintChar
        {
            get => hintChar;
            set => Set(ref hintChar, value);
        }

        public string InfoText
        {
            get => infoText;
            set => Set(ref infoText, value);
        }

        public string RelInputString
        {
            get => relInputString;
            set => Set(ref relInputString, value);
        }

        public ICommand AddRelButtonHit => new Command(async () =>
        {
          // Null input is treated as empty, and surrounding whitespace is dropped before the
          // suffix test.
          var query = (RelInputString ?? "").Trim();
          // Only text ending in a direction letter is accepted; anything else is silently ignored.
          if (query.EndsWith("w") || query.EndsWith("e") || query.EndsWith("s") || query.EndsWith("n"))
          {
              // The chained checks leave the direction equal to the final letter, so "S1e" selects
              // "e" and the whole string "S1e" is stored.
              currentSelectedDirection = "s";
              if (query.EndsWith("n"))
              {
                  currentSelectedDirection = "n";
              }
              if (query.EndsWith("e"))
              {
                  currentSelectedDirection = "e";
              }
              if (query.EndsWith("w"))
              {
                  currentSelectedDirection = "w";
              }
              ReplaceRel(query);
          } 
        });

        /// <summary>
        /// Deleting the existing entries for the selected direction first means this path leaves a
        /// single constraint for that direction. The caller must set currentSelectedDirection
        /// beforehand.
        /// </summary>
        private void ReplaceRel(string relString)
        {
            DeleteRelsForDirection();
            GetCurrentReqs().Add(relString);
            ClearHighlightedBlockViews();
            ShowConstraints();
            // Clearing the input readies the field for the next constraint.
            RelInputString = ""; 
        }

        private async Task OutputAndSend()
        {
            var relsOutputString = MakeRelsOutputString();
            Console.WriteLine(relsOutputString);
            
            // When the server has no record for the character, a new one keyed by EntryChar is
            // uploaded instead.
            KanjiFixer_Kanji kanjiFixerKanji = await ServerHelper.GetKanjiFixer_Kanji(EntryChar).ConfigureAwait(false) ?? new KanjiFixer_Kanji { Kj = EntryChar };
            kanjiFixerKanji.Rels = relsOutputString;
            var didSucceed = await ServerHelper.UpdateKanjiFixer_Kanji(kanjiFixerKanji).ConfigureAwait(false);
            if (didSucceed)
            {
                W entryW = await DB.GetFirstSingleKjWithKj(EntryChar).ConfigureAwait(false);
                // Single quotes are doubled because the value is interpolated into a SQL string
                // literal.
                var escapedRels = relsOutputString.Replace("'", "''");
                await DB.ExecuteAsync($"Update W set RELS = '{escapedRels}' WHERE id = {entryW.id}");
                // Replacing the entry text with "!" marks the save as done; the local row is
                // updated only when the server update reported success.
                EntryChar = "!";
            }
        }

        /// <summary>
        /// Builds "[" + strokes joined by "|" + "]". Each stroke is its start title, mid titles and
        /// end title separated by ";", each followed by its reqs joined with commas. For example,
        /// one stroke with no mids and end req "S1e" gives "[S1;E1,S1e]".
        /// </summary>
        private string MakeRelsOutputString()
        {
            var returnString = "[";
            //loop through rels and to create output string in format server requires.
            var strokeSeparator = "";
            
            rels.ForEach(o =>
            {
                returnString += strokeSeparator;
                returnString += o.StartPoint.Title;
                o.StartPoint.Reqs.ForEach(sr => returnString += ","+sr);
                returnString += ";";

                o.midPoints.ForEach(mp =>
                {
                    returnString += mp.Title;
                    mp.Reqs.ForEach(sr => returnString += ","+sr);
                    returnString += ";";
                });

                returnString += o.EndPoint.Title;
                o.EndPoint.Reqs.ForEach(sr => returnString += ","+sr);

                strokeSeparator = "|";
            });

            returnString += "]";
            return returnString;
        }

        /// <summary>
        /// Removes the current point's constraints that end in the selected direction, then redraws
        /// the boxes.
        /// </summary>
        private void DeleteRelsForDirection()
        {
            var currentReqs = GetCurrentReqs();
            var currentReqsDirection = FilterCurrentReqsForDirection(currentReqs, currentSelectedDirection);
            var currentReqsPointer = new List<string>();
            // This resolves the same live list that GetCurrentReqs returned. Removal iterates the
            // filtered copy, so the list being changed is never enumerated.
            var currentRel = rels[currentStrokeIndex];
            if (currentCordType == CordType.Start)
            {
                currentReqsPointer = currentRel.StartPoint.Reqs;
            }else if ( currentCordType == CordType.Mid)
            {
                currentReqsPointer = currentRel.midPoints[midIndex].Reqs;
            }
            else
            {
                currentReqsPointer = currentRel.EndPoint.Reqs;   
            }

            currentReqsDirection.ForEach(o =>
            {
                currentReqsPointer.Remove(o); 
            });
            
            ClearHighlightedBlockViews();
            ShowConstraints();
         }

        /// <summary>
        /// The arrows map to the side being blocked: Up selects "s", meaning the point must lie
        /// south of a reference, so the region above is highlighted.
        /// </summary>
        public ICommand UpButtonHit => new Command(() =>
        {
            SetAndShowSelectedDirection("s");
        });

        public ICommand DownButtonHit => new Command(() =>
        {
            SetAndShowSelectedDirection("n");
        });

        public ICommand LeftButtonHit => new Command(() =>
        {
            SetAndShowSelectedDirection("e");
        });

        public ICommand RightButtonHit => new Command(() =>
        {
            SetAndShowSelectedDirection("w");
        });

        /// <summary>
        /// Only changes the selection and redraws with the matching box highlighted; the stored
        /// constraints are untouched.
        /// </summary>
        private void SetAndShowSelectedDirection(string direction)
        {
            currentSelectedDirection = direction;
            var currentReqs = GetCurrentReqs();
            var currentReqsDirection = FilterCurrentReqsForDirection(currentReqs, direction);
            ShowConstraints(direction);
        }

        /// <summary>
        /// Returns the live Reqs list of the current point, so callers that add to it change the
        /// rel data directly.
        /// </summary>
        private List<string> GetCurrentReqs()
        {
            var currentRel = rels[currentStrokeIndex];
            if (currentCordType == CordType.Start)
            {
                return currentRel.StartPoint.Reqs;
            }else if ( currentCordType == CordType.Mid)
            {
                return currentRel.midPoints[midIndex].Reqs;
            }
    
            return currentRel.EndPoint.Reqs;
        }

        /// <summary>
        /// Matches by suffix only, so an empty direction returns every entry.
        /// </summary>
        private List<string> FilterCurrentReqsForDirection(List<string> currentReqs, string direction)
        {
            var returnList = new List<string>();
            currentReqs.ForEach(o =>
            {
                if (o.EndsWith(direction))
                {
                    returnList.Add(o);
                }
                    
            });
            
            return returnList;
        }

        /// <summary>
        /// Runs on a background task. Nothing changes unless the local word has both coordinates
        /// and stored rels.
        /// </summary>
        private void LoadChar(String kj)
        {
            Task.Run(async () =>
            {
                var foundWord = await DB.GetFirstSingleKjWithKj(kj);
                if (foundWord != null && !string.IsNullOrEmpty(foundWord.CORDS) && !string.IsNullOrEmpty(foundWord.RELS))
                {
                    
                    HintChar = kj;

                    Console.WriteLine(foundWord.CORDS);
                    Console.WriteLine(foundWord.RELS);
                    strokes = CordAndRelsHelper.ParseCords(foundWord.CORDS);
                    // The server lookup is keyed on EntryChar, while the database lookup above
                    // uses kj.
                    KanjiFixer_Kanji kanjiFixerKanji = await ServerHelper.GetKanjiFixer_Kanji(EntryChar).ConfigureAwait(false);
                    if (kanjiFixerKanji == null || string.IsNullOrEmpty(kanjiFixerKanji.Rels))
                    {
                        var relsCreateHelper = new RelativeCreaterHelper();
                        // With no usable server rels, constraints are generated from the local
                        // coordinates instead of using the local RELS column.
                        rels = CordAndRelsHelper.ParseRels(relsCreateHelper.CreateRels(foundWord.CORDS));
                    }
                    else
                    {
                        rels = CordAndRelsHelper.ParseRels(kanjiFixerKanji.Rels);
                    }
                    
                    // The position resets to the first stroke's start before the dots are cleared
                    // and the first dot is drawn, because ShowCurrentDot reads that position.
                    ClearHighlightedBlockViews();
                    currentStrokeIndex = 0;
                    midIndex = 0;
                    currentCordType = CordType.Start;
                    ClearDots();
                    ShowCurrentDot();
                }
            });
        }

        /// <summary>
        /// Removes every dot from the page and forgets it, so the visit history restarts.
        /// </summary>
        private void ClearDots()
        {
            dotViews.ForEach(o =>
            {
                 codeBehind.RemoveView(o.View); 
            });
            
            dotViews.Clear();
        }

        /// <summary>
        /// Draws the dot for the current point and then redraws its constraints.
        /// </summary>
        private void ShowCurrentDot()
        {
            var currentStroke = strokes[currentStrokeIndex];
            var cordToUse = currentCordType == CordType.Start ? currentStroke.StartCord : currentCordType == CordType.Mid ? currentStroke.MidCords[midIndex]: currentCordType == CordType.End ? currentStroke.EndCord : currentStroke.EndCord;
            // Titles encode stroke and mid position, one-based: stroke index 1 with mid index 2
            // gives "A23", and its end gives "E2".
            var cordTitle = currentCordType == CordType.Start ? $"S{currentStrokeIndex + 1}" : currentCordType == CordType.Mid ? $"A{currentStrokeIndex + 1}{midIndex + 1}" : currentCordType == CordType.End ? $"E{currentStrokeIndex + 1}" : $"e{currentStrokeIndex + 1}";
      
            // Writing the title back onto the stroke's cord is what lets FindCordForConstraint
            // resolve references to this point later.
            cordToUse.title = cordTitle;
            // The dot keeps its own copy of the position and title.
            var cord = new Cord(cordToUse.x, cordToUse.y);
            cord.title = cordTitle;
            DrawDot(cord, currentCordType);

            //Draw Constraints
            ShowConstraints();
        }

        /// <summary>
        /// Dims every earlier dot to half opacity and keeps the current one fully opaque. It needs
        /// at least one dot; after a load there always is one, and Back never removes the first.
        /// </summary>
        private void SetDotOpacity()
        {
            if (dotViews.Count > 1)
            {
                //set all dots but last to opacity low
                for (int i = 0; i < dotViews.Count - 1; i++)
                {
                    dotViews[i].View.Opacity = 0.5;
                } 
                //last one full
                dotViews[dotViews.Count - 1].View.Opacity = 1;
            }
            else
            {
                dotViews[0].View.Opacity = 1;
            }
        }

        private void ClearBlockViews()
        {
            if (blockedViews.Count() > 0)
            {
                blockedViews.ForEach(o =>
                {
                    codeBehind.RemoveView(o);
                });
                blockedViews.Clear();
            }
        }

        private void ClearHighlightedBlockViews()
        {
            if (highlightedBlockedViews.Count() > 0)
            {
                highlightedBlockedViews.ForEach(o =>
                {
                    codeBehind.RemoveView(o);
                });
                highlightedBlockedViews.Clear();
            }
        }

        /// <summary>
        /// For each direction it keeps the tightest reference line: the largest y among "s" reqs,
        /// smallest y among "n", largest x among "e" and smallest x among "w". It then shades the
        /// four blocked regions around the point.
        /// </summary>
        private void ShowConstraints(string selected = "")
        {
            var currentStroke = rels[currentStrokeIndex];
            var currentLine = currentCordType == CordType.Start ? currentStroke.StartPoint : currentCordType == CordType.Mid ? currentStroke.midPoints[midIndex] : currentCordType == CordType.End ? currentStroke.EndPoint : currentStroke.EndPoint;

            ClearBlockViews();
            ClearHighlightedBlockViews();
            // Defaults put each line on the grid edge, so a direction with no constraint yields a
            // zero-size box.
            int southOfCord = 0;
            int northOfCord = 1000;
            int eastOfCord = 0;
            int westOfCord = 1000;

            currentLine.Reqs.ForEach(o =>
            {
                var reqCord = FindCordForConstraint(o);

                // For example, reqs "S1s" at y 200 and "S2s" at y 350 leave southOfCord at 350,
                // blocking y 0–350 between the side boxes.
                if (o.EndsWith("s") && reqCord.y > southOfCord)
                {
                    southOfCord = reqCord.y;
                }else if (o.EndsWith("n") && reqCord.y < northOfCord)
                {
                    northOfCord = reqCord.y;
                }else if (o.EndsWith("e") && reqCord.x > eastOfCord)
                {
                    eastOfCord = reqCord.x;
                }else if (o.EndsWith("w") && reqCord.x < westOfCord)
                {
                    westOfCord = reqCord.x;
                }
            });


            // The side boxes span full height; the top and bottom boxes span only the gap between
            // eastOfCord and westOfCord, so the regions do not overlap.
            DrawConstraintBox(0, eastOfCord, 0, 1000, selected == "e");
            DrawConstraintBox(westOfCord,1000 , 0, 1000, selected == "w");
            
            DrawConstraintBox(eastOfCord, westOfCord, 0, southOfCord, selected == "s");
            DrawConstraintBox(eastOfCord, westOfCord, northOfCord, 1000, selected == "n");
 
            InfoText = CreateLineInfo(currentStroke);
        }

        /// <summary>
        /// Strips the trailing direction letter and any hyphen suffix to get a point title, then
        /// looks it up among start, end and mid cords in that order.
        /// </summary>
        private Cord FindCordForConstraint(string constraintString)
        {
            // "S2e" becomes "S2". "E1-s" becomes "E1-", then "E1". "A12-1w" becomes "A12-1", which
            // contains a hyphen, so its last two characters are dropped, giving "A12".
            var cordString = constraintString.Substring(0, constraintString.Length - 1);
            if (cordString.EndsWith("-"))
            {
                cordString = cordString.Substring(0, cordString.Length - 1);
            }
            else if(cordString.Contains("-"))
            {
                cordString = cordString.Substring(0, cordString.Length - 2);
            }
            var foundStroke = strokes.Where(o => o.StartCord.title == cordString).FirstOrDefault();
            if (foundStroke != null)
            {
                return foundStroke.StartCord;
            }

            if (foundStroke == null)
            {
                foundStroke = strokes.Where(o => o.EndCord.title == cordString).FirstOrDefault();
                if (foundStroke != null)
                {
                    return foundStroke.EndCord;
                }
            }

            if (foundStroke == null)
            {
                foundStroke = strokes.Where(o => o.MidCords.Any(m => m.title == cordString)).FirstOrDefault();
                if (foundStroke != null)
                {
                    return foundStroke.MidCords.Where(o => o.title == cordString).FirstOrDefault();
                }
            }
            // An unknown title returns a point outside the 0–1000 grid.
            return new Cord(-100, -100);
        }

        /// <summary>
        /// Converts grid bounds to pixels and adds a translucent box, yellowish if highlighted,
        /// shifted right by xOffset to align with the dots.
        /// </summary>
        private void DrawConstraintBox(int minX, int maxX, int minY, int maxY, bool highlighted)
        {
            double minXDouble = CordToPixelLocation(minX);
            double maxXDouble = CordToPixelLocation(maxX);
            
            double minYDouble = CordToPixelLocation(minY);
            double maxYDouble = CordToPixelLocation(maxY);

            // A box from 0 to 500 units is 175 px wide at the default size.
            double width = maxXDouble - minXDouble;
            double height = maxYDouble - minYDouble;

            var blockBox = new BoxView();
            blockBox.Background = (Brush) (highlighted ? Microsoft.Maui.Graphics.Color.FromArgb("#22EFB82B") : Microsoft.Maui.Graphics.Color.FromArgb("#22FFFFFF"));
            
            var rect = new Microsoft.Maui.Graphics.Rect(xOffset + minXDouble, minYDouble, width, height);
            AbsoluteLayout.SetLayoutBounds(blockBox, rect);

            // Highlighted boxes go into their own list, so the two kinds can be cleared
            // separately.
            if (highlighted)
            {
                highlightedBlockedViews.Add(blockBox);   
            }
            else
            {
                blockedViews.Add(blockBox);  
            }
            
            codeBehind.AddView(blockBox);
        }

        /// <summary>
        /// Builds three text lines: start title with its reqs, all mid points on one line separated
        /// by double spaces, and the end title with its reqs.
        /// </summary>
        private string CreateLineInfo(Rel thisRelsLine)
        {
            var startReqsString = "";
            thisRelsLine.StartPoint.Reqs.ForEach(o => startReqsString += o + " ");

            var midsString = "";
            thisRelsLine.midPoints.ForEach(o =>
            {
                var reqs = "";
                o.Reqs.ForEach(r => reqs += r + " ");
                midsString += o.Title + ": " + reqs + "  ";
            });
            
            var endReqsString = "";
            thisRelsLine.EndPoint.Reqs.ForEach(o => endReqsString += o + " " );

            return $"{thisRelsLine.StartPoint.Title}: {startReqsString}\n{midsString}\n{thisRelsLine.EndPoint.Title}: {endReqsString}";
        }

        /// <summary>
        /// Advances Start → each Mid in order → End → next stroke's Start, clearing any selected
        /// direction.
        /// </summary>
        public ICommand ForwardButtonHit => new Command(() =>
        {
            currentSelectedDirection = "";
            var currentStroke = strokes[currentStrokeIndex];
            var midCordCount = (currentStroke.MidCords != null) ? currentStroke.MidCords.Count() : 0;
            var amMidPoint = midCordCount > 0;
            var noCurrentCordTypeChange = false;
            
            if (currentCordType == CordType.Start)
            {
                if (amMidPoint)
                {
                    currentCordType = CordType.Mid;
                    midIndex = 0;
                }
                else
                {
                    currentCordType = CordType.End; 
                }
            }else if (currentCordType == CordType.Mid)
            {
                var midCordIndexToTest = midIndex + 1;
                if (midCordIndexToTest < currentStroke.MidCords.Count())
                {
                    midIndex = midCordIndexToTest;
                }
                else
                {
                    currentCordType = CordType.End;
                }
            }else if (currentCordType == CordType.End)
            {
                var strokeIndexToTest = (currentStrokeIndex + 1);
                if (strokeIndexToTest < strokes.Count())
                {
                    currentStrokeIndex = strokeIndexToTest;
                    currentCordType = CordType.Start;
                }
                else
                {
                    // At the last stroke's end nothing moves, so no extra dot is drawn.
                    noCurrentCordTypeChange = true;
                }
            }

            // Every real move draws one dot, which keeps dotViews aligned with the visited path.
            if (!noCurrentCordTypeChange)
            {
                ShowCurrentDot();
                SetDotOpacity();   
            }
        });

        /// <summary>
        /// Steps back through the same order and removes the last dot instead of drawing one; at
        /// the first stroke's start it does nothing.
        /// </summary>
        public ICommand BackDotButtonHit => new Command(() =>
        {
            currentSelectedDirection = "";
            var currentStroke = strokes[currentStrokeIndex];
            var midCordCount = (currentStroke.MidCords != null) ? currentStroke.MidCords.Count() : 0;
            var amMidPoint = midCordCount > 0;
            var noCurrentCordTypeChange = false;

            if (currentCordType == CordType.Start)
            {
                if (currentStrokeIndex > 0)
                {
                    currentStrokeIndex--;
                    // Entering the previous stroke lands on its End point, matching the order that
                    // Forward visited.
                    currentCordType = CordType.End;
                }
                else
                {
                    noCurrentCordTypeChange = true;
                }
            }
            else if (currentCordType == CordType.Mid)
            {
                if (midIndex > 0)
                {
                    midIndex -= 1;
                }
                else
                {
                    currentCordType = CordType.Start;
                }
            }else if (currentCordType == CordType.End)
            {
                if (amMidPoint)
                {
                    currentCordType = CordType.Mid;
                    midIndex = currentStroke.MidCords.Count()-1;
                }
                else
                {
                    currentCordType = CordType.Start; 
                }
            }

            if (!noCurrentCordTypeChange)
            {
                // The dot for the new position was drawn earlier and is now last, so it becomes
                // the full-opacity current dot.
                codeBehind.RemoveView(dotViews[dotViews.Count - 1].View);
                dotViews.Remove(dotViews[dotViews.Count - 1]);
                SetDotOpacity();
                ShowConstraints();
            }
        });


        /// <summary>
        /// Adds a circular button centred on the cord and records it as the newest dot.
        /// </summary>
        private void DrawDot(Cord cord, CordType cordType)
        {
            // 40 units at the default size gives a 14 px dot, and half of that as corner radius
            // makes it round.
            var dotSize = CordToPixelLocation(40);
            var dot = new Button()
            {
                CornerRadius = (int)dotSize/2,
                BackgroundColor = cordType == CordType.Mid ? Theme.FlatOrange : cordType == CordType.End ? Theme.StrokeEndColor : cordType == CordType.Start ? Theme.StrokeStartColor : Colors.Transparent
            };

            var rect = new Microsoft.Maui.Graphics.Rect(CordToPixelLocation(cord.x) + xOffset - (dotSize/2), CordToPixelLocation(cord.y) + yOffset - (dotSize/2), dotSize, dotSize);
            AbsoluteLayout.SetLayoutBounds(dot, rect);
            
            codeBehind.AddView(dot);
            var newDot = new Dot(dot,cord);
            dotViews.Add(newDot);
        }

        /// <summary>
        /// Checks every dot within 50 units on both axes, using strict bounds. Later dots overwrite
        /// earlier matches, so the most recently drawn one wins; it returns null if none match.
        /// </summary>
        public Dot GetLatestDotNearCord(Shared.Helpers.Cord cord)
        {
            var minDistance = 50;
            Dot foundDot = null;
            foreach (var dot in dotViews)
            {
                {
                    if (dot.Cord.x > cord.x-minDistance && dot.Cord.x < cord.x+minDistance &&
                        dot.Cord.y > cord.y-minDistance && dot.Cord.y < cord.y+minDistance)
                    {
                        foundDot = dot;
                    } 
                }
            }

            return foundDot;
        }

        /// <summary>
        /// A tap only has an effect with a direction selected and a dot nearby. The tapped point's
        /// title plus the direction becomes the new constraint.
        /// </summary>
        public void RelViewTapped(Shared.Helpers.Cord cord)
        {
            if (!String.IsNullOrEmpty(currentSelectedDirection))
            {
                var foundDot = GetLatestDotNearCord(cord);
                if (foundDot != null)
                {
                    Console.WriteLine("found: " + foundDot.Cord.title + " - " + foundDot.Cord.direction);
                    var reqString = foundDot.Cord.title + currentSelectedDirection;
                    ReplaceRel(reqString);
                }    
            }
        }

        /// <summary>
        /// Maps 0–1000 grid units to pixels; 500 → 500 / 1000 × 350 = 175.
        /// </summary>
        private double CordToPixelLocation(int cordLocation)
        {
            double cordDouble = cordLocation;
            return cordDouble / 1000 * size;
        }

        /// <summary>
        /// Covers the size×size canvas with a near-transparent TouchView that receives taps for
        /// this view model.
        /// </summary>
        private void AddTapView()
        {
            
            var tapView = new TouchView(this)
            {
                BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#010000FF")
            };


            var cordCenterRect = new Microsoft.Maui.Graphics.Rect(0, 0, size, size);
            AbsoluteLayout.SetLayoutBounds(tapView, cordCenterRect);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                codeBehind.AddTapView(tapView);
            });
        }

    }
    
    /// <summary>
    /// Pairs a drawn dot view with the titled cord it marks, so a tap can be resolved back to a
    /// point title.
    /// </summary>
    public class Dot
    {
        public View View;
        public Shared.Helpers.Cord Cord;

        public Dot(View view, Shared.Helpers.Cord cord)
        {
            View = view;
            Cord = cord;
        }
    }
}
