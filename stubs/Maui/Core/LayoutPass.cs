// Stand-in for MAUI's measure/arrange machinery (not served here): a plain layout pass on a HostSettings-sized screen, debounced via UiLoop.
using System.Diagnostics;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls
{
    internal static class LayoutPass
    {
        static int pass;

        public static void Run(VisualElement root, Rect bounds)
        {
            pass++;
            Arrange(root, bounds);
        }

        public static Size Measure(VisualElement v, double widthConstraint, double heightConstraint)
        {
            if (v == null || !v.IsVisible)
            {
                return new Size(0, 0);
            }
            if (v.MeasureCachePass == pass && v.MeasureCacheWidth.Equals(widthConstraint) && v.MeasureCacheHeight.Equals(heightConstraint))
            {
                return v.MeasureCacheResult;
            }
            var m = (v as View)?.Margin ?? default;
            double cw = Math.Max(0, widthConstraint - m.HorizontalThickness), ch = Math.Max(0, heightConstraint - m.VerticalThickness);
            if (v.WidthRequest >= 0)
            {
                cw = v.WidthRequest;
            }
            if (v.HeightRequest >= 0)
            {
                ch = v.HeightRequest;
            }
            var content = v.MeasureContent(cw, ch);
            var w = Clamp(v.WidthRequest >= 0 ? v.WidthRequest : content.Width, v.MinimumWidthRequest, v.MaximumWidthRequest);
            var h = Clamp(v.HeightRequest >= 0 ? v.HeightRequest : content.Height, v.MinimumHeightRequest, v.MaximumHeightRequest);
            var result = new Size(w + m.HorizontalThickness, h + m.VerticalThickness);
            v.MeasureCachePass = pass;
            v.MeasureCacheWidth = widthConstraint;
            v.MeasureCacheHeight = heightConstraint;
            v.MeasureCacheResult = result;
            return result;
        }

        static double Clamp(double value, double min, double max)
        {
            if (min >= 0)
            {
                value = Math.Max(value, min);
            }
            return Math.Min(value, max);
        }

        public static void Arrange(VisualElement v, Rect slot)
        {
            if (v == null || !v.IsVisible)
            {
                return;
            }
            var view = v as View;
            var m = view?.Margin ?? default;
            double aw = Math.Max(0, slot.Width - m.HorizontalThickness), ah = Math.Max(0, slot.Height - m.VerticalThickness);
            var ha = view?.HorizontalOptions.Alignment ?? LayoutAlignment.Fill;
            var va = view?.VerticalOptions.Alignment ?? LayoutAlignment.Fill;
            var fillW = ha == LayoutAlignment.Fill && v.WidthRequest < 0;
            var fillH = va == LayoutAlignment.Fill && v.HeightRequest < 0;
            var desired = fillW && fillH ? default : Measure(v, slot.Width, slot.Height);
            var w = fillW ? Math.Min(Clamp(aw, v.MinimumWidthRequest, v.MaximumWidthRequest), aw) : Math.Max(0, desired.Width - m.HorizontalThickness);
            var h = fillH ? Math.Min(Clamp(ah, v.MinimumHeightRequest, v.MaximumHeightRequest), ah) : Math.Max(0, desired.Height - m.VerticalThickness);
            var x = slot.X + m.Left + Offset(ha, aw, w);
            var y = slot.Y + m.Top + Offset(va, ah, h);
            v.SetFrame(new Rect(x, y, w, h));
            v.ArrangeContent(new Size(w, h));
        }

        static double Offset(LayoutAlignment alignment, double available, double size)
        {
            return alignment switch
            {
                LayoutAlignment.Start => 0,
                LayoutAlignment.End => available - size,
                _ => (available - size) / 2
            };
        }

        public static Size Inner(Size size, Thickness padding)
        {
            return new Size(Math.Max(0, size.Width - padding.HorizontalThickness), Math.Max(0, size.Height - padding.VerticalThickness));
        }

        public static double Deflate(double constraint, double thickness) => Math.Max(0, constraint - thickness);
    }

    internal static class LayoutScheduler
    {
        static int pending;
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static long windowStart;
        static int passesInWindow;

        public static void Request()
        {
            if (Application.Current?.MainPage == null)
            {
                return;
            }
            if (Interlocked.Exchange(ref pending, 1) == 0)
            {
                UiLoop.Post(Run);
            }
        }

        static void Run()
        {
            Interlocked.Exchange(ref pending, 0);
            var now = Clock.ElapsedMilliseconds;
            if (now - windowStart > 2000)
            {
                windowStart = now;
                passesInWindow = 0;
            }
            if (++passesInWindow > 300)
            {
                if (passesInWindow == 301)
                {
                    Console.Error.WriteLine("[maui] layout does not settle; skipping passes for a moment");
                }
                return;
            }
            RunNow();
        }

        public static void RunNow()
        {
            var page = Application.Current?.MainPage;
            if (page != null)
            {
                LayoutPass.Run(page, new Rect(0, 0, HostSettings.ScreenWidth, HostSettings.ScreenHeight));
            }
        }
    }
}
