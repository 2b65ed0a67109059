// Moved unchanged from WriteView.cs: a second copy of Shared.Helpers.Rel (CordAndRelsHelper.cs), here named Line, which the callers use; left out of the build (Shared.csproj).
using System.Collections.Generic;
using System.Linq;

namespace Shared.Controls
{
    public class Line
    {
        public Point StartPoint;
        public Point EndPoint;
        public List<Point> midPoints = new List<Point>();
        public Line(string lineString)
        {
            // Segments are routed by first letter, case-sensitively: a repeated S or E segment
            // overwrites the earlier one, A segments are kept in order, and any other segment is
            // dropped.
            lineString.Split(";").ToList().ForEach(o =>
            {
                if (o.StartsWith("S"))
                {
                    this.StartPoint = new Point(o);
                }
                else if (o.StartsWith("A"))
                {
                    this.midPoints.Add(new Point(o));
                }
                else if (o.StartsWith("E"))
                {
                    this.EndPoint = new Point(o);
                }
            });
        }
    }
}
