/*
 * Animates a TimePicker's text color toward a target by running four channel animations (red,
 * green, blue, alpha) side by side under one parent animation. It returns a task that reports
 * whether the animation was committed and ran to its end. Each channel animation takes its start
 * value from the color at the moment it is built, so all four are created before any frame runs.
 */
using CommunityToolkit.Maui.Core.Extensions;

namespace Microsoft.Maui.Controls;

internal static class ColorAnimationExtensions_TimePicker
{
	public static Task<bool> TextColorTo(this TimePicker element, Graphics.Color color, uint rate = 16, uint length = 250,
		 Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle style)
		{
			throw new ArgumentException(
				$"Element must implement {nameof(ITextStyle)}", nameof(element));
		}

		// The channel animations read their start values from TextColor while they are being
		// built, so a null color is replaced first; a null text color therefore fades in from
		// transparent.
		style.TextColor ??= Colors.Transparent;

		var taskCompletionSource = new TaskCompletionSource<bool>();
		try
		{
			var animation = new Animation();
			animation.Add(0, 1, RedTextColorAnimation(element, color.Red));
			animation.Add(0, 1, GreenTextColorAnimation(element, color.Green));
			animation.Add(0, 1, BlueTextColorAnimation(element, color.Blue));
			animation.Add(0, 1, AlphaTextColorAnimation(element, color.Alpha));

			// The finished callback sets the task to true; an ArgumentException while building or
			// committing sets it to false instead.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) =>
			{
				taskCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException exception)
		{
			System.Diagnostics.Trace.WriteLine($"{exception.GetType().Name} thrown in {typeof(ColorAnimationExtensions_TimePicker).FullName}: {exception.Message}");
			taskCompletionSource.SetResult(false);
		}

		return taskCompletionSource.Task;
	}

	internal static Animation RedTextColorAnimation(TimePicker element, float targetRed)
	{
		return new Animation(v =>
		{
			element.TextColor = element.TextColor.WithRed(v);
		}, element.TextColor.Red,
			 targetRed);
	}

	internal static Animation GreenTextColorAnimation(TimePicker element, float targetGreen)
	{
		return new Animation(v =>
		{
			element.TextColor = element.TextColor.WithGreen(v);
		}, element.TextColor.Green,
			 targetGreen);
	}

	internal static Animation BlueTextColorAnimation(TimePicker element, float targetBlue)
	{
		return new Animation(v =>
		{
			element.TextColor = element.TextColor.WithBlue(v);
		}, element.TextColor.Blue,
			 targetBlue);
	}

	internal static Animation AlphaTextColorAnimation(TimePicker element, float targetAlpha)
	{
		return new Animation(v =>
		{
			element.TextColor = element.TextColor.WithAlpha((float)v);
		}, element.TextColor.Alpha,
			 targetAlpha);
	}
}
