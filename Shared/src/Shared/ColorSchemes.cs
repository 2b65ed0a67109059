namespace Shared
{
    // The values of Global.ColorScheme (SETTINGS.COLORSCHEME)
    public static class ColorSchemes
    {
        /// <summary>
        /// LessonRowData uses dark colours only for 0; any other value gets light colours.
        /// </summary>
        public const int Dark = 0;
        public const int Light = 1;
    }
}
