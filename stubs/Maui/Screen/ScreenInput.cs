// Stand-in for a phone's touch input (MAUI's platform handlers; there is no device here): taps, typing and strokes delivered to the elements the screen lists.
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Hosting
{
    internal static class ScreenInput
    {
        /// <summary>
        /// A tap on a listed item. Buttons, image buttons and check boxes take it themselves. A row,
        /// a label or an image passes it to whatever lies on top at its centre (an overlay button, a
        /// view with a TapGestureRecognizer), else to an enclosing tappable view, else a row is selected.
        /// </summary>
        public static void Tap(Application app, ScreenItem item)
        {
            var element = item.Element;
            CheckShown(app, item);
            // A tap on a disabled item makes the command fail with a message here, whereas on a
            // phone a touch on a disabled control does nothing.
            if (!IsEffectivelyEnabled(element))
            {
                throw new InvalidOperationException($"[{item.Number}] is disabled");
            }
            Element target;
            switch (item.Kind)
            {
                case ScreenItemKind.Button:
                case ScreenItemKind.ImageButton:
                case ScreenItemKind.CheckBox:
                    target = element;
                    break;
                case ScreenItemKind.Entry:
                case ScreenItemKind.Editor:
                    throw new InvalidOperationException($"[{item.Number}] takes text: type {item.Number} TEXT");
                case ScreenItemKind.WritingView:
                    throw new InvalidOperationException($"[{item.Number}] takes strokes: draw {item.Number} x,y x,y ...");
                case ScreenItemKind.Row:
                    target = HitTest(element, Centre(element)) ?? element;
                    break;
                default:
                    target = HitTest(ScreenTree.CurrentPage(app), Centre(element)) ?? EnclosingTarget(element);
                    break;
            }
            if (target == null)
            {
                throw new InvalidOperationException($"nothing takes a tap at [{item.Number}]");
            }
            Perform(target, item.Number);
        }

        public static void Type(Application app, ScreenItem item, string text)
        {
            CheckShown(app, item);
            if (!IsEffectivelyEnabled(item.Element))
            {
                throw new InvalidOperationException($"[{item.Number}] is disabled");
            }
            switch (item.Element)
            {
                case Entry entry:
                    // The whole text is replaced in one step and Completed follows at once, where
                    // a phone's keyboard changes the text a key at a time and raises Completed
                    // only on the return key; IsReadOnly is not consulted here.
                    entry.Text = text;
                    entry.SendCompleted();
                    break;
                case Editor editor:
                    editor.Text = text;
                    editor.SendCompleted();
                    break;
                default:
                    throw new InvalidOperationException($"[{item.Number}] is not an entry or editor");
            }
        }

        public static Stroke BeginStroke(Application app, ScreenItem item)
        {
            CheckShown(app, item);
            var view = FindWritingView(item.Element)
                ?? throw new InvalidOperationException($"[{item.Number}] is not a writing view");
            if (!IsEffectivelyEnabled(view))
            {
                throw new InvalidOperationException($"[{item.Number}] is disabled");
            }
            if (view.Width <= 0)
            {
                throw new InvalidOperationException($"[{item.Number}] has no size yet");
            }
            return new Stroke(view);
        }

        /// <summary>
        /// Feeds one stroke to a writing view as Android's WriteViewRenderer does from touch events:
        /// each point becomes a Cord ((x - XOffSet) / Width * 1000, (y - YOffSet) / Width * 1000) passed
        /// to CheckTouchDown / CheckTouchMove / CheckTouchEnd, and DrawLine follows an accepted move or end.
        /// Points are in device-independent units relative to the view (the renderer divides pixels by density).
        /// </summary>
        internal sealed class Stroke
        {
            readonly VisualElement view;
            readonly MethodInfo down;
            readonly MethodInfo move;
            readonly MethodInfo end;
            readonly MethodInfo drawLine;
            readonly ConstructorInfo cord;
            Point lastLocation;
            Point currentLocation;

            public Stroke(VisualElement view)
            {
                this.view = view;
                down = ScreenTree.TouchMethod(view, "CheckTouchDown");
                move = ScreenTree.TouchMethod(view, "CheckTouchMove");
                end = ScreenTree.TouchMethod(view, "CheckTouchEnd");
                drawLine = view.GetType().GetMethod("DrawLine", new[] { typeof(float), typeof(float), typeof(float), typeof(float) });
                var cordType = down.GetParameters()[0].ParameterType;
                cord = cordType.GetConstructor(new[] { typeof(double), typeof(double) })
                    ?? throw new InvalidOperationException($"{cordType.Name} has no ({typeof(double).Name}, {typeof(double).Name}) constructor");
            }

            public void Down(Point p)
            {
                Call(down, Cord(p));
            }

            public void Move(Point p)
            {
                if (Call(move, Cord(p)))
                {
                    DrawLine();
                }
            }

            public void Up(Point p)
            {
                if (Call(end, Cord(p)))
                {
                    DrawLine();
                }
            }

            object Cord(Point p)
            {
                lastLocation = currentLocation;
                currentLocation = p;
                var xSpot = p.X - ScreenTree.FieldValue(view, "XOffSet");
                var ySpot = p.Y - ScreenTree.FieldValue(view, "YOffSet");
                return cord.Invoke(new object[] { xSpot / view.Width * 1000, ySpot / view.Width * 1000 });
            }

            void DrawLine()
            {
                if (drawLine != null)
                {
                    Invoke(drawLine, view, new object[] { (float)lastLocation.X, (float)lastLocation.Y, (float)currentLocation.X, (float)currentLocation.Y });
                }
            }

            bool Call(MethodInfo method, object argument)
            {
                return Invoke(method, view, new[] { argument }) is true;
            }
        }

        static object Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                return method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static void Perform(Element target, int number)
        {
            switch (target)
            {
                case ButtonElement button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return;
                case CheckBox checkBox:
                    checkBox.Toggle();
                    return;
                case InputView:
                    throw new InvalidOperationException($"the tap at [{number}] lands on an entry: type into it instead");
            }
            if (ScreenTree.IsWritingView(target))
            {
                throw new InvalidOperationException($"the tap at [{number}] lands on a writing view: draw on it instead");
            }
            if (target is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                // Each TapGestureRecognizer on the view fires once, whatever its
                // NumberOfTapsRequired, whereas on a phone one that requires two taps does not
                // fire on a single tap.
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    tap.SendTapped(view);
                }
                return;
            }
            if (ScreenTree.IsRowView(target, out var list, out var rowData))
            {
                switch (list)
                {
                    case ListView listView:
                        listView.NotifyRowTapped(rowData);
                        return;
                    case SelectableItemsView selectable:
                        if (selectable.SelectionMode != SelectionMode.None)
                        {
                            // Sets SelectedItem in both Single and Multiple modes, whereas in MAUI
                            // a tap in Multiple mode adds the item to SelectedItems or removes it
                            // from them.
                            selectable.SelectedItem = rowData;
                        }
                        return;
                }
            }
            throw new InvalidOperationException($"nothing takes a tap at [{number}]");
        }

        /// <summary>True when a button has a Command or Clicked/Pressed/Released handlers.</summary>
        public static bool HasAction(Button button)
        {
            return button.Command != null
                || ButtonEvents.Any(name => typeof(ButtonElement).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(button) != null);
        }

        static readonly string[] ButtonEvents = { nameof(Button.Clicked), nameof(Button.Pressed), nameof(Button.Released) };

        static bool TakesTaps(Element element)
        {
            return element is ButtonElement
                || element is CheckBox
                || element is InputView
                || ScreenTree.IsWritingView(element)
                || (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                || ScreenTree.IsRowView(element, out _, out _);
        }

        // The topmost element under p that takes a tap, as a phone delivers a touch: children above
        // their parent, later children (and higher ZIndex) above earlier ones, nothing outside its
        // parent's bounds, nothing invisible, disabled or input-transparent. Opacity does not matter.
        static Element HitTest(Element root, Point? p)
        {
            return p == null || root == null ? null : Hit(root, p.Value);
        }

        static Element Hit(Element element, Point p)
        {
            var visual = element as VisualElement;
            if (visual != null)
            {
                // Returning here also hides an input-transparent element's children, as MAUI's
                // default CascadeInputTransparent does, whereas on a phone a layout with
                // CascadeInputTransparent set to false still passes taps to its children.
                if (!visual.IsVisible || !visual.IsEnabled || visual.InputTransparent)
                {
                    return null;
                }
                if (HasSize(visual) && !AbsoluteBounds(visual).Contains(p))
                {
                    return null;
                }
            }
            var children = element.LogicalChildren
                .Select((child, index) => (child, index))
                .OrderByDescending(c => (c.child as VisualElement)?.ZIndex ?? 0)
                .ThenByDescending(c => c.index)
                .Select(c => c.child)
                .ToList();
            foreach (var child in children)
            {
                var hit = Hit(child, p);
                if (hit != null)
                {
                    return hit;
                }
            }
            return visual != null && HasSize(visual) && TakesTaps(element) ? element : null;
        }

        // When geometry finds nothing: the nearest enclosing view with a TapGestureRecognizer, or the enclosing row.
        static Element EnclosingTarget(Element element)
        {
            for (var e = element?.Parent; e != null; e = e.Parent)
            {
                if ((e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) || ScreenTree.IsRowView(e, out _, out _))
                {
                    return e;
                }
            }
            return null;
        }

        internal static bool HasSize(VisualElement visual)
        {
            return visual.Width > 0 && visual.Height > 0;
        }

        internal static Rect AbsoluteBounds(VisualElement visual)
        {
            double x = 0, y = 0;
            // Scale, rotation and a ScrollView's scroll offset are not applied here, unlike a
            // phone's touch mapping. For example, a label at (10, 20) inside a layout that sits at
            // (0, 100) directly on the page, translated 5 across, ends up at (15, 120).
            for (Element e = visual; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !(e is Page))
                {
                    x += v.X + v.TranslationX;
                    y += v.Y + v.TranslationY;
                }
            }
            return new Rect(x, y, visual.Width, visual.Height);
        }

        static Point? Centre(Element element)
        {
            if (element is VisualElement visual && HasSize(visual))
            {
                return AbsoluteBounds(visual).Center;
            }
            return null;
        }

        // The numbers belong to the last render: refuse an item that has left the page or been hidden since.
        static void CheckShown(Application app, ScreenItem item)
        {
            var page = ScreenTree.CurrentPage(app);
            for (var e = item.Element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                {
                    break;
                }
                if (e == page)
                {
                    return;
                }
            }
            throw new InvalidOperationException($"[{item.Number}] is no longer on the screen: look again");
        }

        static bool IsEffectivelyEnabled(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsEnabled)
                {
                    return false;
                }
            }
            return true;
        }

        static VisualElement FindWritingView(Element element)
        {
            if (element == null)
            {
                return null;
            }
            if (ScreenTree.IsWritingView(element))
            {
                return (VisualElement)element;
            }
            foreach (var child in element.LogicalChildren)
            {
                var found = FindWritingView(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
