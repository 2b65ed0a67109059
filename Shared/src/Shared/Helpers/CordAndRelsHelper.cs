/*
 * Parses coordinate and relation strings into Stroke, Cord, Rel and Point objects. ParseCords
 * splits a stroke string into start, middle and end segments and pairs them by position into
 * Strokes, each of which builds its own Cords. ParseRels strips brackets, splits on '|' and hands
 * each piece to Rel, which sorts ';'-separated tokens into start, arch and end Points by their
 * first letter. Parsing uses int.Parse and direct indexing, so malformed input throws instead of
 * being skipped.
 */
namespace Shared.Helpers;
    public static class CordAndRelsHelper
{
    #region Cord String Parsing
    public static List<Stroke> ParseCords(string cordsString)
    {
        var strokes = new List<Stroke>();
        if (!string.IsNullOrEmpty(cordsString))
        {
            // Given "[1,2;3,4],[5,6|7,8;9,10],[11,12;13,14]" this yields two strokes, the first
            // running from 1,2 through mids 5,6 and 7,8 to 11,12. The middle and end segments need
            // at least as many ';' entries as the start segment, or indexing throws.
            var strokeStrings = cordsString.Split(new string[] { "],[" }, StringSplitOptions.None);
            var startCordStrings = strokeStrings[0].TrimStart(new char[] { '[' }).Split(new char[] { ';' });
            var midCordsStrings = strokeStrings[1].TrimStart(new char[] { '[' }).Split(new char[] { ';' });
            var endCordsStrings = strokeStrings[2].TrimEnd(new char[] { ']' }).Split(new char[] { ';' });
            for (int i = 0; i < startCordStrings.Length; i++)
            {
                strokes.Add(new Stroke(startCordStrings[i], midCordsStrings[i], endCordsStrings[i]));
            }
        }
        return strokes;
    }

    public static List<Rel> ParseRels(string relsString)
    {
        List<Rel> returnList = new List<Rel>();
        relsString = relsString.Replace("[", String.Empty).Replace("]", String.Empty);
        relsString.Split(new char[] { '|' }).ToList().ForEach(o =>
        {
            returnList.Add(new Rel(o));
        });

        return returnList;
    }
    #endregion
}

public class Cord
{
    public int x, y;
    public double xDouble, yDouble;
    public string direction;
    public string title;

    public Cord(string cordString)
    {
        // A parenthesised direction is expected at the end: "10,20(L)" finds '(' at 5, becomes
        // "10,20L", takes 'L' as direction and drops it, leaving x 10 and y 20.
        var archCharIndex = cordString.IndexOf("(");
        if (archCharIndex > -1)
        {
            cordString = cordString.Replace("(", "").Replace(")", "");
            direction = cordString[archCharIndex].ToString();
            cordString = cordString.Substring(0, cordString.Length - 1);
        }
        var cordStrings = cordString.Split(new char[] { ',' });
        x = int.Parse(cordStrings[0]);
        y = int.Parse(cordStrings[1]);
    }
    public Cord(double x, double y)
    {
        // The cast truncates toward zero (3.7 gives 3, -3.7 gives -3), while the exact values stay
        // in xDouble and yDouble.
        this.x = (int)x;
        this.y = (int)y;
        xDouble = x;
        yDouble = y;
    }
}

public class Rel
{
    public Point StartPoint, EndPoint;
    public List<Point> midPoints = new List<Point>();
    public Rel(string lineString)
    {
        // Only uppercase S, A and E are recognised; other tokens are dropped, and a repeated S or
        // E keeps the last one.
        lineString.Split(new char[] { ';' }).ToList().ForEach(o =>
        {
            if (o.StartsWith("S")) StartPoint = new Point(o);
            else if (o.StartsWith("A")) midPoints.Add(new Point(o));
            else if (o.StartsWith("E")) EndPoint = new Point(o);
        });
    }
}

public class Point
{
    public string Title;
    public Cord Cord;
    public string ArchDirection;
    public List<string> Reqs = new List<string>();
    public Point(string pointString)
    {
        var pointStrings = pointString.Split(new char[] { ',' }).ToList();
        Title = pointStrings[0];
        // Tokens after the first comma become Reqs, and for titles starting with uppercase A the
        // last character is kept as ArchDirection. An empty title makes Substring throw.
        if (Title.Substring(0,1) == "A")
            ArchDirection = Title.Substring(Title.Count() - 1, 1);
        if (pointStrings.Count > 1) Reqs = pointStrings.GetRange(1, pointStrings.Count - 1);
    }
    public string PointType
    {
        get
        {
            if (Title.StartsWith("S") || Title.StartsWith("s")) return "S";
            else if (Title.StartsWith("E") || Title.StartsWith("e")) return "E";
            else if (Title.StartsWith("A") || Title.StartsWith("a")) return "A";
            return "";
        }
    }

    public string PointTypeVerbose
    {
        get
        {
            if (Title.StartsWith("S") || Title.StartsWith("s")) return "start";
            else if (Title.StartsWith("E") || Title.StartsWith("e")) return "end";
            else if (Title.StartsWith("A") || Title.StartsWith("a")) return "A";
            return "";
        }
    }
    public string LineNum { get { return GetLineNum(); } }

    private string GetLineNum()
    {
        // Arch titles drop the leading letter and the last three characters ("A12xyz" gives "12");
        // other titles, including lowercase 'a' ones, drop only the leading letter ("S3" gives
        // "3").
        if (Title.StartsWith("A")) return Title.Substring(1, Title.Length - 4);
        else return Title.Substring(1, Title.Length - 1);
    }
}

public class Stroke
{
    public Cord StartCord;
    public List<Cord> MidCords;
    public Cord EndCord;

    public Stroke(string startCordString, string midCordsString, string endCordString)
    {
        StartCord = new Cord(startCordString);
        MidCords = new List<Cord>();
        midCordsString.Split(";").ToList().ForEach(o => o.Split("|").ToList().ForEach(m =>
        {
            if (!string.IsNullOrEmpty(m)) MidCords.Add(new Cord(m));
        }));
        EndCord = new Cord(endCordString);
    }
}
