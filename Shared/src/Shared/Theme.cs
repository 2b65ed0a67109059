/*
 * Holds the app's fixed palette, with role-named aliases layered on the base colors and a helper
 * that cycles six colors by level. Only ColorForLevel reads Global's color scheme. Every property
 * builds its Color afresh on each read.
 */
using Microsoft.Maui.Graphics;
using static Shared.Global;

namespace Shared
{
    public static class Theme
    {
        public static Color DarkFlatBlue => Color.FromRgb(34, 47, 63);
        public static Color DarkFlatBlueShadow => Color.FromRgb(23, 32, 43);
        public static Color DarkFlatBlueLight => Color.FromRgb(54, 67, 83);

        public static Color LightFlatGrey => Color.FromRgb(250, 250, 254);
        public static Color LightFlatGreyShadow => Color.FromRgb(230, 230, 240);

        public static Color PrimaryTextColor100_Dark => Colors.White;
        public static Color PrimaryTextColor70_Dark => Color.FromRgba(1d, 1d, 1d, 0.7);

        /// <summary>
        /// Components are fractions of 256, so red is 53/256d ≈ 0.207; the 70 variant differs only
        /// in its 0.7 alpha.
        /// </summary>
        public static Color PrimaryTextColor100_Light => Color.FromRgba(53 / 256d, 56 / 256d, 98 / 256d, 1d);
        public static Color PrimaryTextColor70_Light => Color.FromRgba(53 / 256d, 56 / 256d, 98 / 256d, 0.7);

        public static Color FlatLightBlue => Color.FromRgb(92, 170, 227);
        public static Color FlatLightBlueDarker => Color.FromRgb(32, 110, 167);
        public static Color FlatOrange => Color.FromRgb(255, 164, 17);
        public static Color FlatGreen => Color.FromRgb(47, 204, 113);
        public static Color FlatGreenDarker => Color.FromArgb("#27ae60");
        public static Color FlatRed => Color.FromRgb(255, 66, 81);
        public static Color FlatTeal => Color.FromRgb(76, 180, 187);
        public static Color FlatPurple => Color.FromRgb(116, 94, 197);

        /// <summary>
        /// These private base colors reach callers only through the aliases below, such as
        /// PopupWindowColor returning Offwhite.
        /// </summary>
        static Color Offwhite => Color.FromRgb(242, 242, 242);
        static Color FakeBlurBackground => Color.FromRgb(31, 40, 50);
        static Color FakeBlurBackgroundDark => Color.FromRgb(17, 22, 28);
        static Color DarkFlatBlueAddWhite => Color.FromRgb(49, 62, 78);
        static Color PureGreen => Color.FromRgb(0, 255, 0);

        public static Color FlatBrightGreen => Color.FromRgb(127, 255, 102);

        public static Color PopupWindowColor => Offwhite;
        public static Color WindowShadowColor => FakeBlurBackground;
        public static Color WindowShadowColorDark => FakeBlurBackgroundDark;
        public static Color WindowShadowColorLight => Color.FromRgb(146, 150, 151);
        public static Color ButtonBackgroundColor => DarkFlatBlueAddWhite;
        public static Color ProgBarColor => FlatRed;


        //Play Buttons
        public static Color PlayButtonColor => FlatLightBlue;
        public static Color AffirmativeButtonColor => FlatGreen;
        public static Color CautionButtonColor => FlatOrange;

        public static Color BackGroundColor => DarkFlatBlue;

        public static Color StrokeStartColor => PureGreen;
        public static Color StrokeEndColor => FlatRed;

        /// <summary>
        /// Cycles through six colors as level grows: level 7 gives 7 % 6 = 1 and level 6 gives 0,
        /// which is purple. The C# remainder keeps the sign, so level -1 gives -1, falls to default
        /// and returns FlatLightBlue.
        /// </summary>
        public static Color ColorForLevel(int level)
        {
            switch (level % 6)
            {
                // Only remainder 1 depends on the scheme, and any scheme other than Dark, not just
                // Light, gets the darker blue.
                case 1:
                    return ColorScheme != ColorSchemes.Dark
                        ? FlatLightBlueDarker
                        : FlatLightBlue;
           
                case 2:
                    return FlatOrange;
                case 3:
                    return FlatGreen;
                case 4:
                    return FlatRed;
                case 5:
                    return FlatTeal;
                case 0:
                    return FlatPurple;
                default:
                    return FlatLightBlue;
            }
        }
    }
}
