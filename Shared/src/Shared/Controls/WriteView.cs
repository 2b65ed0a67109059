/*
 * Checks a handwritten character stroke by stroke against requirement rules parsed from a rels
 * string. In cord input mode it checks nothing and only relays raw touch points as events.
 * Touch-down, move and end calls drive a state machine over each stroke's start, mid and end
 * points. Each point's requirements compare the touched cord with cords recorded earlier, and a
 * passing touch moves on to the next point. A failed start or end restarts the whole character and
 * raises Reset, and a failed requirement raises IncorrectStroke with a readable message. Drawn
 * segments go to the WriteViewDrawable, and the GraphicsView is invalidated so they repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared;
using Shared.EventArguments;
using Shared.Helpers;
using Line = Shared.Helpers.Rel;
using Point = Shared.Helpers.Point;

namespace Shared.Controls
{
    /// <summary>
    /// Callers must feed touches in down, move, end order, because the pointType expected at each
    /// call decides whether a touch can pass.
    /// </summary>
    public class WriteView : Image
    {
        /// <summary>
        /// Parsed strokes in drawing order. lineIndex indexes into this list, and getPoint looks
        /// strokes up by a 1-based number, so stroke 1 is lines[0].
        /// </summary>
        List<Line> lines = new List<Line>();
        const int FudgeFactor = 100;
        const int SameLineFudgeFactor = 30;
        public double XOffSet;
        public double YOffSet;
        public Action ClearStrokes;
        public event EventHandler<EventArgs> Reset;
        public event EventHandler<EventArgs> LineComplete;
        public event EventHandler<WriteViewIncorrectStrokeEventArgs> IncorrectStroke;
        public event EventHandler<TouchMovedEventArgs> TouchMoved;
        public event EventHandler<EventArgs> TouchReleased;
        /// <summary>
        /// Which part of the current stroke the next touch must match. It moves from Start through
        /// each Mid to End, then to the Start of the next stroke.
        /// </summary>
        PointType pointType;
        int lineIndex;
        int midPointIndex;
        /// <summary>
        /// The point whose Reqs the next touch is checked against. VerifyRequirements stores the
        /// passing cord on it so later checks can compare against it.
        /// </summary>
        Point currentPoint;
        /// <summary>
        /// Furthest coordinate reached so far along the current mid point's arch direction: x for
        /// "3" and "9", y for "6" and "0". SetNextPoint seeds it from the previous point's cord.
        /// </summary>
        int maxInApexDirection;
        /// <summary>
        /// Cord at which maxInApexDirection was last raised; it is the candidate checked once the
        /// stroke turns back.
        /// </summary>
        Cord possibleApex;
        GraphicsView graphicsView;
        WriteViewDrawable writeViewDrawable;
        /// <summary>
        /// Set only by the two-argument constructor. In this mode no rules are checked, and touches
        /// are only relayed through TouchMoved and TouchReleased.
        /// </summary>
        bool cordInputMode;

        /// <summary>
        /// With a null or empty rels no strokes are parsed and lines stays empty, so ResetStrokes
        /// is skipped and currentPoint is left unset.
        /// </summary>
        public WriteView(string rels, GraphicsView graphicsView, WriteViewDrawable writeViewDrawable)
        {
            Console.WriteLine(rels);
            if (!string.IsNullOrEmpty(rels))
            {
                ParseRelsString(rels);
                ResetStrokes();
            }
            this.writeViewDrawable = writeViewDrawable;
            this.graphicsView = graphicsView;

        }

        public WriteView(GraphicsView graphicsView, WriteViewDrawable writeViewDrawable)
        {
            this.writeViewDrawable = writeViewDrawable;
            this.graphicsView = graphicsView;
            this.cordInputMode = true;
        }


        /// <summary>
        /// Stores the segment on the drawable, then invalidates the view so the GraphicsView calls
        /// Draw again with every stored segment.
        /// </summary>
        public void DrawLine(float x1, float y1, float x2, float y2)
        {
            writeViewDrawable.AddLine(x1, y1, x2, y2);
            graphicsView.Invalidate();
        }

        /// <summary>
        /// Restarts the whole character: Reset is raised, drawn segments are dropped, and tracking
        /// returns to the first stroke's start point. Does nothing in cord input mode.
        /// </summary>
        public void ResetLines()
        {
            if (cordInputMode) { 
                return; 
            }
            Reset?.Invoke(this, new EventArgs());
            writeViewDrawable.ResetLines();
            graphicsView.Invalidate();
            ResetStrokes();
        }

        /// <summary>
        /// Puts tracking back at the start point of lines[0] and clears the apex search. With no
        /// lines, only the counters and flags are reset.
        /// </summary>
        public void ResetStrokes()
        {
            this.lineIndex = 0;
            this.midPointIndex = 0;
            this.pointType = PointType.Start;
            if (lines.Count > 0)
            {
                this.currentPoint = lines[0].StartPoint;
            }
            maxInApexDirection = 0;
            possibleApex = null;
        }

        /// <summary>
        /// A touch-down passes only when a start point is expected and the touch meets its
        /// requirements, which also advances tracking. Any other touch-down restarts the character
        /// through ResetLines.
        /// </summary>
        public bool CheckTouchDown(Cord cord)
        {
            if (cordInputMode)
            {
                TouchMoved?.Invoke(this, new TouchMovedEventArgs(cord));
                return false;  
            }

            if (this.pointType == PointType.Start && VerifyRequirements(cord))
            {
                return true;
            }
            else
            {
                ResetLines();
                return false;
            }
        }

        /// <summary>
        /// Acts only while a mid point is expected, watching for the stroke to turn back from its
        /// furthest extent. Outside cord input mode it always returns true, even when an apex check
        /// fails.
        /// </summary>
        public bool CheckTouchMove(Cord cord)
        {
            if (cordInputMode) {
                TouchMoved?.Invoke(this, new TouchMovedEventArgs(cord));
                return false; 
            }

            if (this.pointType == PointType.Mid)
            {
                if (possibleApex != null)
                {
                    Console.WriteLine($"y: {cord.y}  possible Apex: {possibleApex.y}  maxInApex: {maxInApexDirection}    including fudge: {FudgeFactor} |  {cord.y} > ");
                }

                // Example for arch "3": with a seeded max of 50, moves to x 60 and then 80 raise
                // the max to 80 and keep that cord. A later move to x 70 is below 80, so the cord
                // at 80 is checked as the apex. If possibleApex is still null, the check fails.
                bool foundApex = false;
                if (currentPoint.ArchDirection == "3" && cord.x < maxInApexDirection)
                {
                    foundApex = VerifyRequirements(possibleApex);
                } else if (currentPoint.ArchDirection == "9" && cord.x > maxInApexDirection)
                {
                    foundApex = VerifyRequirements(possibleApex);
                } else if (currentPoint.ArchDirection == "6" && cord.y < maxInApexDirection)
                {
                    foundApex = VerifyRequirements(possibleApex);
                } else if (currentPoint.ArchDirection == "0" && cord.y > maxInApexDirection)
                {
                    foundApex = VerifyRequirements(possibleApex);
                }

                // When no apex was accepted, the candidate is pushed further along the arch
                // direction. A move that turns back without passing leaves the candidate
                // unchanged.
                if (!foundApex)
                {
                    //regression stuff to find the apex
                    if ((currentPoint.ArchDirection == "3" && cord.x > maxInApexDirection) || (currentPoint.ArchDirection == "9" && cord.x < maxInApexDirection))
                    {
                        maxInApexDirection = cord.x;
                        possibleApex = cord;
                    }
                    else if ((currentPoint.ArchDirection == "6" && cord.y > maxInApexDirection) || (currentPoint.ArchDirection == "0" && cord.y < maxInApexDirection))
                    {
                        Console.WriteLine(cord.y);
                        maxInApexDirection = cord.y;
                        possibleApex = cord;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// The release must come while the end point is expected and must meet its requirements;
        /// then LineComplete is raised. Otherwise, including a stroke whose mid points were never
        /// all found, the character restarts.
        /// </summary>
        public bool CheckTouchEnd(Cord cord)
        {
            if (cordInputMode) {
                TouchReleased?.Invoke(this, new EventArgs());
                return false; 
            }
            Console.WriteLine($"{cord.x},{cord.y}");
            if (this.pointType == PointType.End && VerifyRequirements(cord))
            {
                LineComplete?.Invoke(this, new EventArgs());
                return true;
            }
            ResetLines();
            return false;
        }

        /// <summary>
        /// Checks cord against every requirement of currentPoint, using the last character of each
        /// requirement as the direction. Example: an "n" requirement against a point on another
        /// stroke at y 200 fails when cord.y exceeds 300 (200 + 100). Unknown direction letters
        /// check nothing, and a point with no requirements always passes.
        /// </summary>
        private bool VerifyRequirements(Cord cord)
        {
            if (cordInputMode)
                return false;

            if (cord == null)
            {
                return false;
            }

            foreach (string check in currentPoint.Reqs)
            {
                string lastChar = check.Substring(check.Length - 1, 1);
                Point checkPoint = getPoint(check);
                string line1 = currentPoint.LineNum;
                string line2 = checkPoint.LineNum;

                //to get around the problem of being on the start and end points on the same line
                int fudgeFactor = line1 == line2 ? SameLineFudgeFactor : FudgeFactor;

                switch (lastChar)
                {
                    case "n":
                        if (cord.y > checkPoint.Cord.y + fudgeFactor)
                        {
                            RaiseErrorMessage(currentPoint, checkPoint, lastChar);
                            return false;
                        }
                        break;
                    case "s":
                        if (cord.y < checkPoint.Cord.y - fudgeFactor)
                        {
                            RaiseErrorMessage(currentPoint, checkPoint, lastChar);
                            return false;
                        }
                        break;
                    case "w":
                        if (cord.x > checkPoint.Cord.x + fudgeFactor)
                        {
                            RaiseErrorMessage(currentPoint, checkPoint, lastChar);
                            return false;
                        }
                        break;
                    case "e":
                        if (cord.x < checkPoint.Cord.x - fudgeFactor)
                        {
                            RaiseErrorMessage(currentPoint, checkPoint, lastChar);
                            return false;
                        }
                        break;
                }
            }
            // On success the cord is recorded on the current point, where later requirements reach
            // it through getPoint, and tracking moves on.
            currentPoint.Cord = cord;
            SetNextPoint();
            return true;
        }

        /// <summary>
        /// Adds an English suffix to a stroke number: "1", "2" and "3" get "st", "nd" and "rd";
        /// anything else gets "th", so "4" becomes "4th".
        /// </summary>
        string OrdinalNumberString(string indexString)
        {
            switch (indexString)
            {
                case "1": return "1st";
                case "2": return "2nd";
                case "3": return "3rd";
                default: return indexString + "th";
            }
        }

        /// <summary>
        /// Builds the IncorrectStroke text from the failing pair. An end checked against the start
        /// of the same stroke gives a drawing direction: for stroke "2" and direction "e" the text
        /// is "The 2nd stroke should be drawn from left to right." Other start/end pairs describe
        /// relative placement, and pairs involving other point types fall back to point titles.
        /// </summary>
        private void RaiseErrorMessage(Point currentPoint, Point checkPoint, string direction)
        {
            string Message = "";

            if(currentPoint.LineNum == checkPoint.LineNum && currentPoint.PointType == "E" && checkPoint.PointType == "S")
            {
                Message = "The " + OrdinalNumberString(currentPoint.LineNum) + " stroke should be drawn from";
                switch (direction)
                {
                    case "n": Message += " bottom to top."; break;
                    case "s": Message += " top to bottom."; break;
                    case "e": Message += " left to right."; break;
                    case "w": Message += " right to left."; break;
                }
            } else if ((currentPoint.PointType == "S" || currentPoint.PointType == "E") && (checkPoint.PointType == "S" || checkPoint.PointType == "E"))
            {
                string directionVerbose = direction == "n" ? "above" : direction == "s" ? "below" : direction == "e" ? "to the right of" : direction == "w" ? "to the left of" : "";
                Message = $"The {OrdinalNumberString(currentPoint.LineNum)} stroke should {currentPoint.PointTypeVerbose} {directionVerbose}";
                Message += $" the {checkPoint.PointTypeVerbose} of the {OrdinalNumberString(checkPoint.LineNum)} stroke.";
            } else
            {
                switch (direction)
                {
                    case "n": Message = "==Not Set==>  " + currentPoint.Title + " was not above of " + checkPoint.Title; break;
                    case "s": Message = "==Not Set==>  " + currentPoint.Title + " was not below of " + checkPoint.Title; break;
                    case "e": Message = "==Not Set==>  " + currentPoint.Title + " was not to the right of " + checkPoint.Title; break;
                    case "w": Message = "==Not Set==>  " + currentPoint.Title + " was not to the left of " + checkPoint.Title; break;
                }
            }
            IncorrectStroke?.Invoke(this, new WriteViewIncorrectStrokeEventArgs(Message));
        }


        /// <summary>
        /// Resolves a requirement name. The first character picks start, end or a mid point, and
        /// the characters after it, up to the suffix, give the 1-based stroke number. Example:
        /// "S2n" takes Substring(1, 1) = "2" and returns lines[1].StartPoint.
        /// </summary>
        private Point getPoint(string pointName)
        {
            string pointType = pointName.Substring(0, 1);
            int lineNum = 0;
            if(pointName.Contains("-"))
            {
                lineNum = int.Parse(pointName.Substring(1, pointName.IndexOf("-")-2));
            } else if (pointName.StartsWith("A")) {
                lineNum = int.Parse(pointName.Substring(1, pointName.Length - 3));
            } else
            {
                lineNum = int.Parse(pointName.Substring(1, pointName.Length - 2));
            }
            Line line = this.lines[lineNum - 1];
            if (pointType == "S")
            {
                return line.StartPoint;
            } else if (pointType == "E")
            {
                return line.EndPoint;
            } else
            {
                // Mid points are matched by title against the name's prefix up to and including
                // the dash. If none matches, the stroke's start point is used instead.
                string archWithoutDirection = pointName.Substring(0, pointName.IndexOf("-") + 1);
                Point midPoint = line.midPoints.Where(o => o.Title.Contains(archWithoutDirection)).FirstOrDefault();
                return midPoint == null ? line.StartPoint : midPoint;
            }
        }

        /// <summary>
        /// Advances the Start, Mid, End state, moving to the next stroke after an end point, then
        /// loads currentPoint for the new state.
        /// </summary>
        private void SetNextPoint()
        {



            if (pointType == PointType.End)
            {
                pointType = PointType.Start;
                lineIndex = lineIndex + 1;
            }
            else if (pointType == PointType.Mid)
            {
                midPointIndex = midPointIndex + 1;
                //if we have exhausted the mid points, move to the end point
                if (lines[lineIndex].midPoints.Count == midPointIndex)
                {
                    pointType = PointType.End;
                }
            }
            else if (pointType == PointType.Start)
            {
                if (this.lines.Count > lineIndex && lines[lineIndex].midPoints.Count > 0)
                {
                    pointType = PointType.Mid;
                    midPointIndex = 0;
                }
                else
                {
                    pointType = PointType.End;
                }
            }

            //if the line has been fully traced, just stay put on the last line's end node since we are done
            if (lineIndex >= lines.Count) { return;  }

            Line currentLine = lines[lineIndex];
            if (pointType == PointType.Start)
            {
                currentPoint = currentLine.StartPoint;
            } else if (pointType== PointType.Mid) 
            {
                Point tempPoint = currentPoint;
                currentPoint = currentLine.midPoints[midPointIndex];

                // Seeds the apex search from the cord just recorded on the previous point (x for
                // arch "3" or "9", y otherwise), so movement is measured from where that point was
                // touched.
                this.maxInApexDirection = currentPoint.ArchDirection == "3" || currentPoint.ArchDirection == "9" ? tempPoint.Cord.x : tempPoint.Cord.y;
            } else if (pointType == PointType.End)
            {
                currentPoint = currentLine.EndPoint;
            }
        }
        /// <summary>
        /// Removes all square brackets, then builds one Line per "|"-separated piece, in order; a
        /// string with two "|" separators yields three lines.
        /// </summary>
        private void ParseRelsString(string rels)
        {
            rels = rels.Replace("[", string.Empty).Replace("]", string.Empty);
            rels.Split("|").ToList().ForEach(o => lines.Add(new Line(o)));
        }



    }
}
