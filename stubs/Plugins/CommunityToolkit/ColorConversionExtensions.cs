// Stand-in for CommunityToolkit.Maui.Core.Extensions.ColorConversionExtensions (not served here): WithRed/WithGreen/WithBlue.
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ColorConversionExtensions
    {
        public static Color WithRed(this Color baseColor, double newR)
        {
            return Color.FromRgba(Channel(newR, nameof(newR)), baseColor.Green, baseColor.Blue, baseColor.Alpha);
        }

        public static Color WithGreen(this Color baseColor, double newG)
        {
            return Color.FromRgba(baseColor.Red, Channel(newG, nameof(newG)), baseColor.Blue, baseColor.Alpha);
        }

        public static Color WithBlue(this Color baseColor, double newB)
        {
            return Color.FromRgba(baseColor.Red, baseColor.Green, Channel(newB, nameof(newB)), baseColor.Alpha);
        }

        static double Channel(double value, string name)
        {
            if (value < 0 || value > 1)
            {
                throw new ArgumentOutOfRangeException(name, "Value must be between 0 and 1");
            }

            return value;
        }
    }
}
