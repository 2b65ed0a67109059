// Stand-in for Microsoft.Maui.Controls layouts (not served here): Layout, Grid, stacks, AbsoluteLayout, ContentView, ScrollView, Frame, Border.
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [ContentProperty(nameof(Children))]
    public abstract class Layout : View, IEnumerable<IView>
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness)).Layout();

        readonly ChildCollection children;

        protected Layout()
        {
            children = new ChildCollection(this);
        }

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<IView> Children => children;
        public int Count => children.Count;
        public IView this[int index] { get => children[index]; set => children[index] = value; }

        public void Add(IView child) => children.Add(child);
        public void Insert(int index, IView child) => children.Insert(index, child);
        public bool Remove(IView child) => children.Remove(child);
        public void RemoveAt(int index) => children.RemoveAt(index);
        public void Clear() => children.Clear();
        public bool Contains(IView child) => children.Contains(child);
        public int IndexOf(IView child) => children.IndexOf(child);
        public IEnumerator<IView> GetEnumerator() => children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => children.GetEnumerator();

        internal IEnumerable<VisualElement> VisibleChildren => children.ToList().OfType<VisualElement>().Where(c => c.IsVisible);

        sealed class ChildCollection : Collection<IView>
        {
            readonly Layout owner;

            public ChildCollection(Layout owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, IView item)
            {
                base.InsertItem(index, item);
                owner.InsertLogicalChild(index, item as Element);
            }

            protected override void RemoveItem(int index)
            {
                var item = this[index];
                base.RemoveItem(index);
                owner.RemoveLogicalChild(item as Element);
            }

            protected override void SetItem(int index, IView item)
            {
                var old = this[index];
                base.SetItem(index, item);
                owner.RemoveLogicalChild(old as Element);
                owner.InsertLogicalChild(index, item as Element);
            }

            protected override void ClearItems()
            {
                var old = this.ToList();
                base.ClearItems();
                foreach (var item in old)
                {
                    owner.RemoveLogicalChild(item as Element);
                }
            }
        }
    }

    public abstract class DefinitionCollection<T> : IList<T> where T : BindableObject
    {
        readonly List<T> items = new List<T>();
        internal Grid Owner;

        protected DefinitionCollection(params T[] definitions)
        {
            foreach (var d in definitions)
            {
                Add(d);
            }
        }

        public T this[int index] { get => items[index]; set { items[index] = value; Attach(value); } }
        public int Count => items.Count;
        public bool IsReadOnly => false;
        public void Add(T item) { items.Add(item); Attach(item); }
        public void Insert(int index, T item) { items.Insert(index, item); Attach(item); }
        public bool Remove(T item) { var r = items.Remove(item); LayoutScheduler.Request(); return r; }
        public void RemoveAt(int index) { items.RemoveAt(index); LayoutScheduler.Request(); }
        public void Clear() { items.Clear(); LayoutScheduler.Request(); }
        public bool Contains(T item) => items.Contains(item);
        public int IndexOf(T item) => items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        void Attach(T item)
        {
            if (Owner != null)
            {
                BindableObject.SetInheritedBindingContext(item, Owner.BindingContext);
            }
            LayoutScheduler.Request();
        }

        internal void SetOwner(Grid grid)
        {
            Owner = grid;
            foreach (var item in items)
            {
                Attach(item);
            }
        }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star).Layout();

        public RowDefinition()
        {
        }

        public RowDefinition(GridLength height)
        {
            Height = height;
        }

        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star).Layout();

        public ColumnDefinition()
        {
        }

        public ColumnDefinition(GridLength width)
        {
            Width = width;
        }

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
        public RowDefinitionCollection()
        {
        }

        public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions)
        {
        }
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
        public ColumnDefinitionCollection()
        {
        }

        public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions)
        {
        }
    }

    public class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0).Layout();
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0).Layout();
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1).Layout();
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1).Layout();
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 0.0).Layout();
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 0.0).Layout();
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((RowDefinitionCollection)n)?.SetOwner((Grid)b), defaultValueCreator: b => Owned(new RowDefinitionCollection(), (Grid)b)).Layout();
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((ColumnDefinitionCollection)n)?.SetOwner((Grid)b), defaultValueCreator: b => Owned(new ColumnDefinitionCollection(), (Grid)b)).Layout();

        static T Owned<T>(T collection, Grid grid) where T : class
        {
            (collection as RowDefinitionCollection)?.SetOwner(grid);
            (collection as ColumnDefinitionCollection)?.SetOwner(grid);
            return collection;
        }

        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public void Add(IView view, int column, int row)
        {
            SetColumn((BindableObject)view, column);
            SetRow((BindableObject)view, row);
            Add(view);
        }

        internal override IEnumerable<BindableObject> BindingChildren()
        {
            return base.BindingChildren().Concat(RowDefinitions).Concat(ColumnDefinitions).ToList();
        }

        struct Cell
        {
            public VisualElement View;
            public int Row, Column, RowSpan, ColumnSpan;
        }

        List<Cell> Cells(int rows, int cols)
        {
            return VisibleChildren.Select(v =>
            {
                var r = Math.Clamp(GetRow(v), 0, rows - 1);
                var c = Math.Clamp(GetColumn(v), 0, cols - 1);
                return new Cell
                {
                    View = v,
                    Row = r,
                    Column = c,
                    RowSpan = Math.Clamp(GetRowSpan(v), 1, rows - r),
                    ColumnSpan = Math.Clamp(GetColumnSpan(v), 1, cols - c)
                };
            }).ToList();
        }

        (double[] cols, double[] rows, List<Cell> cells) Solve(double width, double height)
        {
            var colDefs = ColumnDefinitions.Count > 0 ? ColumnDefinitions.Select(d => d.Width).ToArray() : new[] { GridLength.Star };
            var rowDefs = RowDefinitions.Count > 0 ? RowDefinitions.Select(d => d.Height).ToArray() : new[] { GridLength.Star };
            var cells = Cells(rowDefs.Length, colDefs.Length);
            var cols = Sizes(colDefs, width, ColumnSpacing, cells, c => c.Column, c => c.ColumnSpan,
                c => LayoutPass.Measure(c.View, double.PositiveInfinity, height).Width);
            var rows = Sizes(rowDefs, height, RowSpacing, cells, c => c.Row, c => c.RowSpan,
                c => LayoutPass.Measure(c.View, Span(cols, c.Column, c.ColumnSpan, ColumnSpacing), double.PositiveInfinity).Height);
            return (cols, rows, cells);
        }

        static double[] Sizes(GridLength[] defs, double available, double spacing, List<Cell> cells,
            Func<Cell, int> index, Func<Cell, int> span, Func<Cell, double> measure)
        {
            var sizes = new double[defs.Length];
            for (int i = 0; i < defs.Length; i++)
            {
                if (defs[i].IsAbsolute)
                {
                    sizes[i] = defs[i].Value;
                }
            }
            foreach (var c in cells)
            {
                var d = defs[index(c)];
                if (span(c) == 1 && (d.IsAuto || d.IsStar && double.IsInfinity(available)))
                {
                    sizes[index(c)] = Math.Max(sizes[index(c)], d.IsStar ? measure(c) / Math.Max(d.Value, 0.0001) : measure(c));
                }
            }
            var totalStar = defs.Where(d => d.IsStar).Sum(d => d.Value);
            if (totalStar > 0)
            {
                if (double.IsInfinity(available))
                {
                    var unit = defs.Select((d, i) => d.IsStar ? sizes[i] : 0).DefaultIfEmpty(0).Max();
                    for (int i = 0; i < defs.Length; i++)
                    {
                        if (defs[i].IsStar)
                        {
                            sizes[i] = unit * defs[i].Value;
                        }
                    }
                }
                else
                {
                    var fixedSize = defs.Select((d, i) => d.IsStar ? 0 : sizes[i]).Sum() + spacing * (defs.Length - 1);
                    var remaining = Math.Max(0, available - fixedSize);
                    for (int i = 0; i < defs.Length; i++)
                    {
                        if (defs[i].IsStar)
                        {
                            sizes[i] = remaining * defs[i].Value / totalStar;
                        }
                    }
                }
            }
            return sizes;
        }

        static double Span(double[] sizes, int start, int count, double spacing)
        {
            double total = 0;
            for (int i = start; i < start + count; i++)
            {
                total += sizes[i];
            }
            return total + spacing * (count - 1);
        }

        static double Offset(double[] sizes, int index, double spacing)
        {
            double total = 0;
            for (int i = 0; i < index; i++)
            {
                total += sizes[i] + spacing;
            }
            return total;
        }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var p = Padding;
            var (cols, rows, _) = Solve(LayoutPass.Deflate(widthConstraint, p.HorizontalThickness), LayoutPass.Deflate(heightConstraint, p.VerticalThickness));
            return new Size(Span(cols, 0, cols.Length, ColumnSpacing) + p.HorizontalThickness, Span(rows, 0, rows.Length, RowSpacing) + p.VerticalThickness);
        }

        internal override void ArrangeContent(Size size)
        {
            var p = Padding;
            var inner = LayoutPass.Inner(size, p);
            var (cols, rows, cells) = Solve(inner.Width, inner.Height);
            foreach (var c in cells)
            {
                LayoutPass.Arrange(c.View, new Rect(p.Left + Offset(cols, c.Column, ColumnSpacing), p.Top + Offset(rows, c.Row, RowSpacing),
                    Span(cols, c.Column, c.ColumnSpan, ColumnSpacing), Span(rows, c.Row, c.RowSpan, RowSpacing)));
            }
        }
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public abstract class StackBase : Layout
    {
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackBase), 0.0).Layout();

        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        internal virtual StackOrientation StackDirection => StackOrientation.Vertical;
        internal virtual bool HonorsExpand => false;

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var p = Padding;
            var vertical = StackDirection == StackOrientation.Vertical;
            double cw = LayoutPass.Deflate(widthConstraint, p.HorizontalThickness), ch = LayoutPass.Deflate(heightConstraint, p.VerticalThickness);
            double along = 0, across = 0;
            var list = VisibleChildren.ToList();
            foreach (var child in list)
            {
                var s = vertical ? LayoutPass.Measure(child, cw, double.PositiveInfinity) : LayoutPass.Measure(child, double.PositiveInfinity, ch);
                along += vertical ? s.Height : s.Width;
                across = Math.Max(across, vertical ? s.Width : s.Height);
            }
            along += Spacing * Math.Max(0, list.Count - 1);
            return vertical ? new Size(across + p.HorizontalThickness, along + p.VerticalThickness) : new Size(along + p.HorizontalThickness, across + p.VerticalThickness);
        }

        internal override void ArrangeContent(Size size)
        {
            var p = Padding;
            var inner = LayoutPass.Inner(size, p);
            var vertical = StackDirection == StackOrientation.Vertical;
            var list = VisibleChildren.ToList();
            var sizes = list.Select(c => vertical ? LayoutPass.Measure(c, inner.Width, double.PositiveInfinity).Height : LayoutPass.Measure(c, double.PositiveInfinity, inner.Height).Width).ToList();
            var expanders = HonorsExpand ? list.Where(c => c is View v && (vertical ? v.VerticalOptions.Expands : v.HorizontalOptions.Expands)).ToList() : new List<VisualElement>();
            var used = sizes.Sum() + Spacing * Math.Max(0, list.Count - 1);
            var extra = expanders.Count > 0 ? Math.Max(0, (vertical ? inner.Height : inner.Width) - used) / expanders.Count : 0;
            double pos = vertical ? p.Top : p.Left;
            for (int i = 0; i < list.Count; i++)
            {
                var length = sizes[i] + (expanders.Contains(list[i]) ? extra : 0);
                LayoutPass.Arrange(list[i], vertical ? new Rect(p.Left, pos, inner.Width, length) : new Rect(pos, p.Top, length, inner.Height));
                pos += length + Spacing;
            }
        }
    }

    public class StackLayout : StackBase
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical).Layout();

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        internal override StackOrientation StackDirection => Orientation;
        internal override bool HonorsExpand => true;
    }

    public class VerticalStackLayout : StackBase
    {
    }

    public class HorizontalStackLayout : StackBase
    {
        internal override StackOrientation StackDirection => StackOrientation.Horizontal;
    }

    public class AbsoluteLayout : Layout
    {
        public const double AutoSize = -1;

        /// <summary>
        /// Bounds here are always absolute device-independent units, with AutoSize (any negative
        /// width or height) meaning the child's measured size; this stub has no LayoutFlags
        /// property, unlike MAUI's AbsoluteLayout, whose LayoutFlags can make bounds proportional
        /// to the layout's size.
        /// </summary>
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout), new Rect(0, 0, AutoSize, AutoSize)).Layout();

        public static Rect GetLayoutBounds(BindableObject bindable) => (Rect)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rect value) => bindable.SetValue(LayoutBoundsProperty, value);

        Size ChildSize(VisualElement child, Rect b)
        {
            var s = LayoutPass.Measure(child, b.Width >= 0 ? b.Width : double.PositiveInfinity, b.Height >= 0 ? b.Height : double.PositiveInfinity);
            return new Size(b.Width >= 0 ? b.Width : s.Width, b.Height >= 0 ? b.Height : s.Height);
        }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            double w = 0, h = 0;
            foreach (var child in VisibleChildren)
            {
                var b = GetLayoutBounds(child);
                var s = ChildSize(child, b);
                w = Math.Max(w, b.X + s.Width);
                h = Math.Max(h, b.Y + s.Height);
            }
            return new Size(w + Padding.HorizontalThickness, h + Padding.VerticalThickness);
        }

        internal override void ArrangeContent(Size size)
        {
            foreach (var child in VisibleChildren)
            {
                var b = GetLayoutBounds(child);
                var s = ChildSize(child, b);
                LayoutPass.Arrange(child, new Rect(Padding.Left + b.X, Padding.Top + b.Y, s.Width, s.Height));
            }
        }
    }

    internal static class SingleContent
    {
        public static Size Measure(View content, Thickness p, double widthConstraint, double heightConstraint)
        {
            var s = LayoutPass.Measure(content, LayoutPass.Deflate(widthConstraint, p.HorizontalThickness), LayoutPass.Deflate(heightConstraint, p.VerticalThickness));
            return new Size(s.Width + p.HorizontalThickness, s.Height + p.VerticalThickness);
        }

        public static void Arrange(View content, Thickness p, Size size)
        {
            var inner = LayoutPass.Inner(size, p);
            LayoutPass.Arrange(content, new Rect(p.Left, p.Top, inner.Width, inner.Height));
        }

        public static void Changed(BindableObject owner, object oldValue, object newValue)
        {
            var element = (Element)owner;
            element.RemoveLogicalChild(oldValue as Element);
            element.AddLogicalChild(newValue as Element);
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: SingleContent.Changed);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ContentView), default(Thickness),
            defaultValueCreator: b => b is Frame ? new Thickness(20) : default(Thickness)).Layout();

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint) => SingleContent.Measure(Content, Padding, widthConstraint, heightConstraint);

        internal override void ArrangeContent(Size size) => SingleContent.Arrange(Content, Padding, size);
    }

    [ContentProperty(nameof(Content))]
    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
    }

    /// <summary>
    /// Border in this stub is only a ContentView with no Stroke, StrokeThickness or StrokeShape,
    /// unlike MAUI's Border, which draws an outline from those properties around its content.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Border : ContentView
    {
    }

    /// <summary>
    /// This stub scrolls only vertically and has no Orientation, HorizontalScrollBarVisibility,
    /// scroll position or ScrollToAsync, unlike MAUI's ScrollView, which can also scroll
    /// horizontally and reports ScrollX and ScrollY; here the content is always arranged at the
    /// origin with the viewport's width and at least its height.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class ScrollView : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: SingleContent.Changed);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        internal override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            var s = LayoutPass.Measure(Content, widthConstraint, double.PositiveInfinity);
            return new Size(Math.Min(s.Width, widthConstraint), Math.Min(s.Height, heightConstraint));
        }

        internal override void ArrangeContent(Size size)
        {
            var s = LayoutPass.Measure(Content, size.Width, double.PositiveInfinity);
            LayoutPass.Arrange(Content, new Rect(0, 0, size.Width, Math.Max(size.Height, s.Height)));
        }
    }
}
