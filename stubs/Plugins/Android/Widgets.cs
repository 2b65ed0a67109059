// Stand-in for the Android view API that Handlers/Mappings.cs and Global.SetHandlers call (Android device API, absent here): nothing is drawn.
namespace Android.Graphics
{
    public readonly struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Transparent => new Color(0);

        public static Color Gray => new Color(unchecked((int)0xFF888888));

        public static implicit operator int(Color color)
        {
            return color.argb;
        }
    }

    // Named only by `using static Android.Graphics.Paint;` in Controls/CircleLabel.xaml.cs.
    public class Paint
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class GradientDrawable
    {
        public void SetColor(int argb)
        {
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList
    {
        public static ColorStateList ValueOf(Android.Graphics.Color color)
        {
            return new ColorStateList();
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        TextFlagNoSuggestions = 0x80000,
    }
}

namespace Android.Widget
{
    // Mappings.cs casts the handler's PlatformView to EditText; the framework's PlatformView is dynamic and its mapping actions never run.
    public class EditText
    {
        public void SetHintTextColor(Android.Content.Res.ColorStateList colors)
        {
        }
    }
}
