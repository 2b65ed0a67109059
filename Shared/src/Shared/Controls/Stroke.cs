// Moved unchanged from VectorKanjiChars.cs: a second copy of Shared.Helpers.Stroke (CordAndRelsHelper.cs), which the callers use; left out of the build (Shared.csproj).
using System.Collections.Generic;

namespace Shared.Controls
{
    /// <summary>
    /// One stroke of a character, with its start and end cords built from their text form.
    /// </summary>
    public class Stroke
    {
        public Cord StartCord;
        public List<Cord> MidCords;
        public Cord EndCord;

        public Stroke(string startCordString, string midCordsString, string endCordString)
        {
            StartCord = new Cord(startCordString);
            EndCord = new Cord(endCordString);
        }
    }
}
