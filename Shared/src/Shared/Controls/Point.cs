// Moved unchanged from WriteView.cs: a second copy of Shared.Helpers.Point (CordAndRelsHelper.cs), which the callers use; left out of the build (Shared.csproj).
using System.Collections.Generic;
using System.Linq;

namespace Shared.Controls
{
    public class Point
    {
        public string Title;
        public Cord Cord;
        public List<string> Reqs = new List<string>();
        public string ArchDirection;
        public Point(string pointString)
        {
            // Text before the first comma is the title. An empty title makes the Substring below
            // throw.
            List<string> lineStrings = pointString.Split(",").ToList();
            this.Title = lineStrings[0];
            if (Title.Substring(0,1) == "A")
            {
                // The last character of an A title is kept as ArchDirection. A lowercase a is not
                // matched here, though PointType accepts it.
                ArchDirection = Title.Substring(Title.Count() - 1, 1);
            }
            if (lineStrings.Count > 1)
            {
                //break off the title and set the rest as Reqs (the requirements analyzed elsewhere)
                Reqs = lineStrings.GetRange(1, lineStrings.Count - 1);
            }
        }

        public string PointType
        {
            get 
            {
                if(Title.StartsWith("S") || Title.StartsWith("s"))
                {
                    return "S";
                } else if (Title.StartsWith("E") || Title.StartsWith("e"))
                {
                    return "E";
                } else if(Title.StartsWith("A") || Title.StartsWith("a"))
                {
                    return "A";
                }
                return "";
            }
        }

        public string PointTypeVerbose
        {
            get 
            {
                if (Title.StartsWith("S") || Title.StartsWith("s"))
                {
                    return "start";
                }
                else if (Title.StartsWith("E") || Title.StartsWith("e"))
                {
                    return "end";
                }
                else if (Title.StartsWith("A") || Title.StartsWith("a"))
                {
                    return "A";
                }
                return "";
            }
        }

        public string LineNum
        {
            get
            {
                return GetLineNum();
            }
        }

        private string GetLineNum()
        {
            // Drops the leading letter and the last three characters, so the title needs at least
            // four characters; e.g. a length-6 title yields characters 1 and 2.
            if (this.Title.StartsWith("A"))
            {
                //we need to get the line but also omit the arch direction
                return this.Title.Substring(1, this.Title.Length - 4);
            }
            // Other titles keep everything after the first character.
            return this.Title.Substring(1, this.Title.Length - 1);
        }

    }
}
