/*
 * Turns a string of stroke coordinates into a bracketed relations string. Each stroke becomes an
 * S-to-E segment, segments are joined by '|', and start and end points get direction constraints
 * naming nearby earlier points. Points are compared only against a rolling history of the last
 * five start or end points. That history lives in an instance field that is never cleared, so it
 * carries over between strokes and between CreateRels calls on the same instance. Mid points get
 * no constraints, only their direction tag.
 */
using Shared.Controls;

namespace Shared.Helpers;
public class RelativeCreaterHelper
{
    private static int MAX_CORD_LOOKBACK_COUNT = 5;
    /// <summary>
    /// This is the minimum gap on the compared axis before an earlier point counts as lying in a
    /// direction.
    /// </summary>
    private static int MIN_CORD_DISTANCE_BETWEEN_RELS = 150;
    List<Cord> previousCords = new List<Cord>();
    /// <summary>
    /// Directions are checked in the order s, n, e, w, so the constraints appear in that order.
    /// Example: with S1 at (100, 100) in the history, E1 at (400, 400) gets s and e but no n or w,
    /// which returns ',S1s,S1e'. The point joins the history only after it is checked, so it never
    /// refers to itself.
    /// </summary>
    private string CreateRelsForCord(Cord cord)
    {
        string relativeConstraints = "";
        string separator = "";
        string relString = FindConstraintInDirection(cord, "s");
        if (!string.IsNullOrEmpty(relString))
        {
            relativeConstraints += separator + relString;
            separator = ",";
        }

        relString = FindConstraintInDirection(cord, "n");
        if (!string.IsNullOrEmpty(relString))
        {
            relativeConstraints += separator + relString;
            separator = ",";
        }

        relString = FindConstraintInDirection(cord, "e");
        if (!string.IsNullOrEmpty(relString))
        {
            relativeConstraints += separator + relString;
            separator = ",";
        }

        relString = FindConstraintInDirection(cord, "w");
        if (!string.IsNullOrEmpty(relString))
        {
            relativeConstraints += separator + relString;
            separator = ",";
        }

        AddToPreviousCordsWithMax(cord);

        if (!string.IsNullOrEmpty(relativeConstraints))
        {
            relativeConstraints = "," + relativeConstraints;
        }

        return relativeConstraints;
    }

    /// <summary>
    /// Each direction keeps the nearest qualifying earlier point on its axis. For s and e, that is
    /// the largest y or x below the cord minus 150 and above 0. For n and w, it is the smallest
    /// value above the cord plus 150 and below 1000. Strict comparisons make the first of equal
    /// candidates win, and an empty result means no point qualified.
    /// </summary>
    private string FindConstraintInDirection(Cord cord, string direction)
    {
        string constraint = "";

        switch (direction)
        {
            case "s":
                int mustBeAbove = cord.y - MIN_CORD_DISTANCE_BETWEEN_RELS;

                int maxY = 0;
                previousCords.ForEach(o => {
                    if (o.y < mustBeAbove && o.y > maxY)
                    {
                        maxY = o.y;
                        constraint = o.title + direction;
                    }
                });
                break;
            case "e":
                int mustBeLeftOf = cord.x - MIN_CORD_DISTANCE_BETWEEN_RELS;

                int maxX = 0;
                previousCords.ForEach(o => {
                    if (o.x < mustBeLeftOf && o.x > maxX)
                    {
                        maxX = o.x;
                        constraint = o.title + direction;
                    }
                });
                break;
            case "n":
                int mustBeBelow = cord.y + MIN_CORD_DISTANCE_BETWEEN_RELS;

                int minY = 1000;
                previousCords.ForEach(o => {
                    if (o.y > mustBeBelow && o.y < minY)
                    {
                        minY = o.y;
                        constraint = o.title + direction;
                    }
                });
                break;
            case "w":
                int mustBeRightOf = cord.x + MIN_CORD_DISTANCE_BETWEEN_RELS;

                int minX = 1000;
                previousCords.ForEach(o => {
                    if (o.x > mustBeRightOf && o.x < minX)
                    {
                        minX = o.x;
                        constraint = o.title + direction;
                    }
                });
                break;
        }
        return constraint;
    }

    /// <summary>
    /// Titles are written onto the parsed strokes as a side effect. For one stroke from (100, 100)
    /// to (400, 400) with no mids and an empty history, the result is '[S1;E1,S1s,S1e]'.
    /// </summary>
    public string CreateRels(string cordString)
    {
        List<Stroke> allCords = CordAndRelsHelper.ParseCords(cordString);
        string rels = "[";
        int thisLineIndex = 0;
        string lineSeparator = "";
        allCords.ForEach(o => {
            rels += lineSeparator;
            rels += CreateRelsForStroke(allCords[thisLineIndex], thisLineIndex);
            lineSeparator = "|";
            thisLineIndex += 1;
        });
        rels += "]";
        return rels;
    }

    private string CreateRelsForStroke(Stroke stroke, int lineIndex)
    {
        int lineNum = lineIndex + 1;
        stroke.StartCord.title = $"S{lineNum}";
        stroke.EndCord.title = $"E{lineNum}";

        // The start is processed before the end, so the end point can be constrained against its
        // own stroke's start.
        string startRel = CreateRelsForCord(stroke.StartCord);
        string midRel = CreateRelsForMids(stroke, lineNum);
        string endRel = CreateRelsForCord(stroke.EndCord);
        return $"S{lineNum}{startRel};{midRel}E{lineNum}{endRel}";

    }

    /// <summary>
    /// Mid points are numbered from 1 within each stroke and written as A, line number, mid number,
    /// '-' and direction. Each entry ends with ';' so that the end point's text follows directly.
    /// </summary>
    private string CreateRelsForMids(Stroke stroke, int lineNum)
    {
        if (stroke.MidCords.Count == 0)
        {
            return "";
        }
        string returnString = "";
        int midNum = 1;
        string separator = "";
        stroke.MidCords.ForEach(o => {
            returnString += $"{separator}A{lineNum}{midNum}-{o.direction}";
            midNum += 1;
            separator = ";";
        });
        returnString += ";";
        return returnString;
    }

    private List<Cord> AddToPreviousCordsWithMax(Cord cord)
    {
        previousCords.Add(cord);

        // The history keeps at most five entries by dropping the oldest.
        if (previousCords.Count > MAX_CORD_LOOKBACK_COUNT)
        {
            previousCords.RemoveAt(0);
        }

        return previousCords;
    }
}
