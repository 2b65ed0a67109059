// Stand-in for what a phone's screen shows (MAUI's platform renderers; there is no device here): the page tree written out as numbered text.
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    internal enum ScreenItemKind
    {
        Label,
        Button,
        ImageButton,
        Entry,
        Editor,
        CheckBox,
        Image,
        WritingView,
        Row,
    }

    /// <summary>One numbered line of a render. For a row, Element is the row's view (ViewCell.View or the CollectionView item view).</summary>
    internal sealed class ScreenItem
    {
        public int Number;
        public ScreenItemKind Kind;
        public Element Element;
    }

    internal static class ScreenTree
    {
        public static Page CurrentPage(Application app)
        {
            var page = app.MainPage;
            while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null && navigationPage.CurrentPage != page)
            {
                page = navigationPage.CurrentPage;
            }
            return page;
        }

        // The innermost navigation whose stack can be popped, or null on the first page.
        public static INavigation NavigationFor(Application app)
        {
            INavigation found = null;
            var page = app.MainPage;
            while (page is NavigationPage navigationPage)
            {
                if (navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    found = navigationPage.Navigation;
                }
                if (navigationPage.CurrentPage == null || navigationPage.CurrentPage == page)
                {
                    break;
                }
                page = navigationPage.CurrentPage;
            }
            return found;
        }

        public static (string Text, List<ScreenItem> Items) Render(Page page, PendingAlert alert)
        {
            var writer = new Writer();
            if (page == null)
            {
                writer.Lines.Add("== (no page) ==");
            }
            else
            {
                var type = page.GetType().Name;
                writer.Lines.Add(string.IsNullOrEmpty(page.Title) ? $"== {type} ==" : $"== {page.Title} ({type}) ==");
                writer.Page = page;
                writer.Walk(page, 0, false, null);
                if (writer.Items.Count == 0)
                {
                    writer.Lines.Add("(nothing to show)");
                }
            }
            if (alert != null)
            {
                writer.Lines.Add($"-- alert: {alert.Title} --");
                if (!string.IsNullOrEmpty(alert.Message))
                {
                    writer.Lines.Add(alert.Message);
                }
                writer.Lines.Add(alert.Accept == null
                    ? $"ok: {Quote(alert.Cancel)}"
                    : $"yes: {Quote(alert.Accept)}  no: {Quote(alert.Cancel)}");
            }
            return (string.Join(Environment.NewLine, writer.Lines), writer.Items);
        }

        sealed class Writer
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<ScreenItem> Items = new List<ScreenItem>();
            public Page Page;

            // row collects the visible texts of a list row; labels and images inside a row are shown on the row's line.
            public void Walk(Element element, int depth, bool disabled, List<string> row)
            {
                // Only IsVisible, Opacity and IsEnabled decide what gets listed. Position, size,
                // clipping and overlap are never checked, so views scrolled out of a ScrollView or
                // covered by other views still get numbered lines, though a phone screen would not
                // show them.
                if (element is VisualElement visual)
                {
                    // Invisible (IsVisible false here or above) and fully transparent (Opacity 0) parts are not shown.
                    if (!visual.IsVisible || visual.Opacity <= 0)
                    {
                        return;
                    }
                    disabled |= !visual.IsEnabled;
                }

                if (IsWritingView(element))
                {
                    var view = (VisualElement)element;
                    var xOffset = FieldValue(element, "XOffSet");
                    var yOffset = FieldValue(element, "YOffSet");
                    var marks = Marks(view);
                    Add(ScreenItemKind.WritingView, element, depth, disabled,
                        $"writing view {Number(view.Width)}x{Number(view.Height)} offset {Number(xOffset)},{Number(yOffset)}"
                        + (marks.Count > 0 ? " marks " + string.Join(" ", marks) : ""));
                    return;
                }

                // Only these control kinds, list rows and writing views become numbered lines.
                // BoxView, Frame and Border backgrounds, colours and fonts leave no trace in the
                // text, though MAUI draws them.
                switch (element)
                {
                    case Label label:
                        var text = LabelText(label);
                        if (string.IsNullOrWhiteSpace(text))
                        {
                            return;
                        }
                        if (row != null)
                        {
                            row.Add(Quote(text));
                        }
                        else
                        {
                            Add(ScreenItemKind.Label, label, depth, disabled, "label " + Quote(text));
                        }
                        return;
                    case Button button:
                        // A button with neither text nor anything to run is decoration (a background or a frame).
                        if (string.IsNullOrEmpty(button.Text) && !ScreenInput.HasAction(button))
                        {
                            return;
                        }
                        Add(ScreenItemKind.Button, button, depth, disabled,
                            (string.IsNullOrEmpty(button.Text) ? $"button ({OwnerName(button)})" : "button " + Quote(button.Text))
                            + (IsHighlighted(button) ? " (highlighted)" : ""));
                        return;
                    case ImageButton imageButton:
                        Add(ScreenItemKind.ImageButton, imageButton, depth, disabled, "image button " + ImageName(imageButton.Source));
                        return;
                    case Entry entry:
                        Add(ScreenItemKind.Entry, entry, depth, disabled, "entry " + InputText(entry));
                        return;
                    case Editor editor:
                        Add(ScreenItemKind.Editor, editor, depth, disabled, "editor " + InputText(editor));
                        return;
                    case CheckBox checkBox:
                        Add(ScreenItemKind.CheckBox, checkBox, depth, disabled, checkBox.IsChecked ? "check box [x]" : "check box [ ]");
                        return;
                    case Image image:
                        if (image.Source == null)
                        {
                            return;
                        }
                        if (row != null)
                        {
                            row.Add(ImageName(image.Source));
                        }
                        else
                        {
                            Add(ScreenItemKind.Image, image, depth, disabled, "image " + ImageName(image.Source));
                        }
                        return;
                }

                foreach (var child in element.LogicalChildren.ToList())
                {
                    var rowView = RowView(element, child);
                    if (rowView != null)
                    {
                        WalkRow(rowView, depth, disabled);
                    }
                    else
                    {
                        Walk(child, depth, disabled, row);
                    }
                }
            }

            void WalkRow(View rowView, int depth, bool disabled)
            {
                if (!rowView.IsVisible || rowView.Opacity <= 0)
                {
                    return;
                }
                disabled |= !rowView.IsEnabled;
                var line = Lines.Count;
                var item = Add(ScreenItemKind.Row, rowView, depth, disabled, "");
                var texts = new List<string>();
                Walk(rowView, depth + 1, disabled, texts);
                var scrolledTo = IsRowView(rowView, out var list, out var rowData) && rowData != null && list is ListView listView && listView.ScrolledTo == rowData;
                Lines[line] = $"{Indent(depth)}[{item.Number}] row" + (texts.Count > 0 ? " " + string.Join(" ", texts) : "") + (disabled ? " (disabled)" : "")
                    + (scrolledTo ? " (scrolled to)" : "");
            }

            // The round marks drawn over a writing view (DrawView's start and end dots: text-less buttons
            // with nothing to run), as centres in the writing view's own units, in the order they were added.
            List<string> Marks(VisualElement view)
            {
                var marks = new List<string>();
                if (!ScreenInput.HasSize(view))
                {
                    return marks;
                }
                var bounds = ScreenInput.AbsoluteBounds(view);
                foreach (var button in Shown(Page).OfType<Button>())
                {
                    if (!string.IsNullOrEmpty(button.Text) || ScreenInput.HasAction(button) || !ScreenInput.HasSize(button))
                    {
                        continue;
                    }
                    var centre = ScreenInput.AbsoluteBounds(button).Center;
                    if (bounds.Contains(centre))
                    {
                        marks.Add($"{Number(centre.X - bounds.X)},{Number(centre.Y - bounds.Y)}");
                    }
                }
                return marks;
            }

            // A button drawn over a smaller coloured box behind it (SegmentedControl's selection box).
            static bool IsHighlighted(Button button)
            {
                var parent = button.Parent as VisualElement;
                if (parent == null || !ScreenInput.HasSize(button) || !ScreenInput.HasSize(parent))
                {
                    return false;
                }
                var centre = ScreenInput.AbsoluteBounds(button).Center;
                foreach (var sibling in parent.LogicalChildren.TakeWhile(c => c != button).OfType<BoxView>())
                {
                    var colour = sibling.Color ?? sibling.BackgroundColor;
                    if (!sibling.IsVisible || sibling.Opacity <= 0 || colour == null || colour.Alpha < 0.1f || !ScreenInput.HasSize(sibling))
                    {
                        continue;
                    }
                    if (sibling.Width * sibling.Height < 0.9 * parent.Width * parent.Height && ScreenInput.AbsoluteBounds(sibling).Contains(centre))
                    {
                        return true;
                    }
                }
                return false;
            }

            static IEnumerable<Element> Shown(Element element)
            {
                if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
                {
                    yield break;
                }
                yield return element;
                foreach (var child in element.LogicalChildren.ToList())
                {
                    foreach (var e in Shown(child))
                    {
                        yield return e;
                    }
                }
            }

            ScreenItem Add(ScreenItemKind kind, Element element, int depth, bool disabled, string text)
            {
                var item = new ScreenItem { Number = Items.Count + 1, Kind = kind, Element = element };
                Items.Add(item);
                Lines.Add($"{Indent(depth)}[{item.Number}] {text}" + (disabled ? " (disabled)" : ""));
                return item;
            }

            static string Indent(int depth) => new string(' ', depth * 4);
        }

        /// <summary>The view of a list row when child is one of parent's realised items (a ListView cell or a CollectionView item view).</summary>
        public static View RowView(Element parent, Element child)
        {
            if (parent is ListView && child is ViewCell cell)
            {
                return cell.View;
            }
            if (parent is ItemsView itemsView && child is View view && itemsView.ItemViews.Contains(view))
            {
                return view;
            }
            return null;
        }

        public static bool IsRowView(Element element, out Element list, out object rowData)
        {
            list = null;
            rowData = null;
            var parent = element?.Parent;
            if (parent is ViewCell cell && cell.View == element && cell.Parent is ListView listView)
            {
                list = listView;
                rowData = cell.BindingContext;
                return true;
            }
            if (parent != null && element is View view && RowView(parent, view) == view)
            {
                list = parent;
                rowData = view.BindingContext;
                return true;
            }
            return false;
        }

        /// <summary>A writing view is the project's WriteView: an element with CheckTouchDown/Move/End(Cord).</summary>
        public static bool IsWritingView(Element element)
        {
            return element is VisualElement
                && TouchMethod(element, "CheckTouchDown") != null
                && TouchMethod(element, "CheckTouchMove") != null
                && TouchMethod(element, "CheckTouchEnd") != null;
        }

        public static MethodInfo TouchMethod(object target, string name)
        {
            return target.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 1);
        }

        public static double FieldValue(object target, string name)
        {
            var field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
            return field != null ? Convert.ToDouble(field.GetValue(target), CultureInfo.InvariantCulture) : 0;
        }

        static string LabelText(Label label)
        {
            if (!string.IsNullOrEmpty(label.Text))
            {
                return label.Text;
            }
            var spans = label.FormattedText?.Spans;
            return spans == null ? null : string.Concat(spans.Select(s => s.Text));
        }

        static string InputText(InputView input)
        {
            var text = Quote(input.Text ?? "");
            return string.IsNullOrEmpty(input.Text) && !string.IsNullOrEmpty(input.Placeholder)
                ? $"{text} (placeholder {Quote(input.Placeholder)})"
                : text;
        }

        // The project control a text-less button belongs to (PlayButton, LevelViewRow...), to tell such buttons apart.
        static string OwnerName(Element element)
        {
            var ownAssembly = typeof(Element).Assembly;
            for (var e = element.Parent; e != null && !(e is Page); e = e.Parent)
            {
                if (e.GetType().Assembly != ownAssembly)
                {
                    return e.GetType().Name;
                }
            }
            return "no text";
        }

        public static string ImageName(ImageSource source)
        {
            if (source == null)
            {
                return "(no image)";
            }
            var file = source is FileImageSource fileSource ? fileSource.File : source.ToString();
            return string.IsNullOrEmpty(file) ? "(no image)" : Path.GetFileName(file);
        }

        public static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\r\n", "\n").Replace("\n", "\\n") + "\"";
        }

        static string Number(double value)
        {
            return Math.Round(value).ToString(CultureInfo.InvariantCulture);
        }
    }
}
