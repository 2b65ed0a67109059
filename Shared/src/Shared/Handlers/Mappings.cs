/*
 * Appends a mapping so every Entry on Android gets a plain white background drawable and selects
 * all its text on focus. It also turns off suggestions, sets 10-pixel horizontal padding and uses
 * gray hint text.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Widget;
using Android.Content.Res;
using Microsoft.Maui.Handlers;

namespace Shared.Handlers;
public static class Mappings
{
    public static void Map()
    {
        EntryHandler.Mapper.AppendToMapping("AndroidEntryWithBackgroundColor", (handler, view) =>
        {
            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetColor((int)Android.Graphics.Color.White);
            handler.PlatformView.Background = gradientDrawable;
            handler.PlatformView.SetSelectAllOnFocus(true);
            handler.PlatformView.SetRawInputType(InputTypes.TextFlagNoSuggestions);
            handler.PlatformView.SetPadding(10, 0, 10, 0);
            ((EditText)handler.PlatformView).SetHintTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Gray));
        });
    }
}
