// Moved unchanged from VectorKanjiChars.cs: a second copy of Shared.Helpers.Cord (CordAndRelsHelper.cs), which the callers use; left out of the build (Shared.csproj).
namespace Shared.Controls
{
    public class Cord
    {
        public int x;
        public int y;
        public double xDouble;
        public double yDouble;
        public string direction;
        public Cord(string cordString)
        {
            int directionIndex = cordString.IndexOf("(");
            if(directionIndex > -1)
            {
                cordString = cordString.Replace("(", "").Replace(")", "");
                direction = cordString[directionIndex].ToString();
                cordString = cordString.Substring(0, cordString.Length - 1);
            }
            var parts = cordString.Split(new char[] { ',' });
            x = int.Parse(parts[0]);
            y = int.Parse(parts[1]);
        }

        public Cord(double x, double y)
        {
            this.x = (int)x;
            this.y = (int)y;
            xDouble = x;
            yDouble = y;
        }

    }
}
