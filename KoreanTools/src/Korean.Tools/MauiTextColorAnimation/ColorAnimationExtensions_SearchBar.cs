/*
 * Animates a SearchBar's TextColor from its current colour to a target colour and returns a
 * Task<bool> reporting how the run ended. TextColorTo builds one child animation per channel, each
 * covering the full 0..1 timeline, and commits them together on the search bar. Each child swaps
 * only its own channel into the live colour on every frame, so the four channels combine into a
 * single moving colour.
 */
using CommunityToolkit.Maui.Core.Extensions;
using System.Diagnostics;
using Colors = Microsoft.Maui.Graphics.Colors;
namespace Microsoft.Maui.Controls;

internal static class ColorAnimationExtensions_SearchBar
{
    public static Task<bool> TextColorTo(
        this SearchBar element,
        Graphics.Color color,
        uint rate = 16,
        uint length = 250,
        Easing? easing = null)
    {
        ArgumentNullException.ThrowIfNull(element);
        ArgumentNullException.ThrowIfNull(color);
        // This validation sits outside the try block, so failing it throws rather than resolving
        // to false.
        if (element is not ITextStyle)
        {
            throw new ArgumentException($"Element must implement {nameof(ITextStyle)}", nameof(element));
        }

        // The builders read start components from TextColor, so a null colour is first set to
        // Transparent, which starts the fade from alpha 0.
        element.TextColor ??= Colors.Transparent;

        var animationCompletionSource = new TaskCompletionSource<bool>();

        try
        {
            var animation = new Animation();
            // For example, blue at 0.0 toward a target of 0.5 with linear easing reaches 0.25
            // midway.
            animation.Add(0, 1, CreateRedAnimation(element, color.Red));
            animation.Add(0, 1, CreateGreenAnimation(element, color.Green));
            animation.Add(0, 1, CreateBlueAnimation(element, color.Blue));
            animation.Add(0, 1, CreateAlphaAnimation(element, color.Alpha));
            animation.Commit(
                animatable: element,
                name: "TextColorTo",
                rate: rate,
                length: length,
                easing: easing,
                finished: (_, _) => animationCompletionSource.SetResult(true));
        }
        catch (ArgumentException ex)
        {
            Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_SearchBar).FullName}: {ex.Message}");
            // Only a setup or commit ArgumentException reaches this block; it is traced, and
            // callers receive false.
            animationCompletionSource.SetResult(false);
        }

        return animationCompletionSource.Task;
    }

    internal static Animation CreateRedAnimation(SearchBar element, float targetRed)
    {
        // The red start value is captured once, here, rather than re-read on each frame.
        return new Animation(
            callback: v => element.TextColor = element.TextColor.WithRed(v),
            start: element.TextColor.Red,
            end: targetRed);
    }

    internal static Animation CreateGreenAnimation(SearchBar element, float targetGreen)
    {
        return new Animation(
            callback: v => element.TextColor = element.TextColor.WithGreen(v),
            start: element.TextColor.Green,
            end: targetGreen);
    }

    internal static Animation CreateBlueAnimation(SearchBar element, float targetBlue)
    {
        return new Animation(
            callback: v => element.TextColor = element.TextColor.WithBlue(v),
            start: element.TextColor.Blue,
            end: targetBlue);
    }

    internal static Animation CreateAlphaAnimation(SearchBar element, float targetAlpha)
    {
        return new Animation(
            callback: v => element.TextColor = element.TextColor.WithAlpha((float)v),
            start: element.TextColor.Alpha,
            end: targetAlpha);
    }
}
