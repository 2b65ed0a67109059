// Stand-in for Microsoft.Maui.Controls DataTemplate, cells, ListView and CollectionView (not served here): one realised cell per item.
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class DataTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate;
        }

        public DataTemplate(Type type)
        {
            LoadTemplate = () => Activator.CreateInstance(type);
        }

        public Func<object> LoadTemplate { get; set; }

        public object CreateContent() => LoadTemplate?.Invoke();
    }

    public abstract class Cell : Element
    {
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set
            {
                if (view == value)
                {
                    return;
                }
                RemoveLogicalChild(view);
                view = value;
                AddLogicalChild(value);
                OnPropertyChanged(nameof(View));
            }
        }
    }

    /// <summary>
    /// Creates an element for every item at once and keeps them as the owner's logical children
    /// from FirstIndex on, unlike MAUI's lists, which realise only visible rows. Add and Remove
    /// with a valid index patch the list in place, and any other change rebuilds all of it.
    /// </summary>
    internal sealed class ItemsRealizer
    {
        readonly Element owner;
        readonly Func<object, Element> create;
        readonly Action changed;
        INotifyCollectionChanged observed;
        public readonly List<(object Item, Element Element)> Realized = new List<(object, Element)>();
        public int FirstIndex;

        public ItemsRealizer(Element owner, Func<object, Element> create, Action changed)
        {
            this.owner = owner;
            this.create = create;
            this.changed = changed;
        }

        public void SetSource(IEnumerable source)
        {
            if (observed != null)
            {
                observed.CollectionChanged -= OnCollectionChanged;
            }
            observed = source as INotifyCollectionChanged;
            if (observed != null)
            {
                observed.CollectionChanged += OnCollectionChanged;
            }
            Rebuild(source);
        }

        IEnumerable source;

        public void Rebuild(IEnumerable newSource = null)
        {
            source = newSource ?? source;
            foreach (var r in Realized)
            {
                owner.RemoveLogicalChild(r.Element);
            }
            Realized.Clear();
            if (source != null)
            {
                foreach (var item in source.Cast<object>().ToList())
                {
                    Insert(Realized.Count, item);
                }
            }
            changed();
        }

        void Insert(int index, object item)
        {
            var element = create(item);
            Realized.Insert(index, (item, element));
            owner.InsertLogicalChild(FirstIndex + index, element);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!UiLoop.IsUiThread)
            {
                UiLoop.Invoke(() => OnCollectionChanged(sender, e));
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex >= 0 && e.NewStartingIndex <= Realized.Count)
            {
                var i = e.NewStartingIndex;
                foreach (var item in e.NewItems)
                {
                    Insert(i++, item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= Realized.Count)
            {
                for (int k = 0; k < e.OldItems.Count; k++)
                {
                    owner.RemoveLogicalChild(Realized[e.OldStartingIndex].Element);
                    Realized.RemoveAt(e.OldStartingIndex);
                }
            }
            else
            {
                Rebuild();
                return;
            }
            changed();
        }

        public int IndexOf(object item) => Realized.FindIndex(r => Equals(r.Item, item));
    }

    internal static class ItemsLayout
    {
        /// <summary>
        /// Stacks every row in one column with no scrolling, unlike MAUI's scrolled lists. The
        /// height is the sum of the rows capped at the constraint, and the width is the constraint,
        /// or the widest row when the constraint is infinite.
        /// </summary>
        public static Size Measure(IEnumerable<View> rows, Func<View, double, double> rowHeight, double widthConstraint, double heightConstraint)
        {
            double h = 0, w = 0;
            foreach (var row in rows)
            {
                h += rowHeight(row, widthConstraint);
                w = Math.Max(w, LayoutPass.Measure(row, widthConstraint, double.PositiveInfinity).Width);
            }
            return new Size(double.IsInfinity(widthConstraint) ? w : widthConstraint, Math.Min(h, heightConstraint));
        }

        public static void Arrange(IEnumerable<View> rows, Func<View, double, double> rowHeight, Size size)
        {
            double y = 0;
            foreach (var row in rows)
            {
                var h = rowHeight(row, size.Width);
                LayoutPass.Arrange(row, new Rect(0, y, size.Width, h));
                y += h;
            }
        }

        public static double Natural(View row, double width) => row == null || !row.IsVisible ? 0 : LayoutPass.Measure(row, width, double.PositiveInfinity).Height;
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Realizer.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Realizer.Rebuild());

        internal readonly ItemsRealizer Realizer;

        protected ItemsView()
        {
            Realizer = new ItemsRealizer(this, item => (Element)(object)CreateDefault(item), () => LayoutScheduler.Request());
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal abstract TVisual CreateDefault(object item);
    }

    public enum ListViewSelectionMode
    {
        None,
        Single
    }

    public enum SeparatorVisibility
    {
        Default,
        None
    }

    public enum ListViewCachingStrategy
    {
        RetainElement,
        RecycleElement,
        RecycleElementAndDataTemplate
    }

    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }

        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1).Layout();
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false).Layout();
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).SetDecoration(o, n, true));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).SetDecoration(o, n, false));

        public const int DefaultRowHeight = 48;

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        /// <summary>
        /// This is settable and ignored here, while in MAUI the strategy is fixed at construction
        /// and governs cell reuse.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy { get; set; }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;


        internal override Cell CreateDefault(object item)
        {
            var content = ItemTemplate?.CreateContent();
            // Without a template each item becomes a ViewCell around a Label of its ToString,
            // where MAUI's ListView makes a TextCell.
            var cell = content as Cell ?? new ViewCell { View = content as View ?? new Label { Text = item?.ToString() } };
            cell.BindingContext = item;
            return cell;
        }

        void SetDecoration(object oldValue, object newValue, bool header)
        {
            if (oldValue is Element oldElement)
            {
                RemoveLogicalChild(oldElement);
                if (header)
                {
                    Realizer.FirstIndex = 0;
                }
            }
            if (newValue is View view)
            {
                if (header)
                {
                    InsertLogicalChild(0, view);
                    Realizer.FirstIndex = 1;
                }
                else
                {
                    AddLogicalChild(view);
                }
            }
        }

        void OnSelectedItemChanged(object item)
        {
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, item == null ? -1 : Realizer.IndexOf(item)));
        }

        public void NotifyRowTapped(object item)
        {
            var index = Realizer.IndexOf(item);
            if (index < 0 || !IsEnabled)
            {
                return;
            }
            if (SelectionMode != ListViewSelectionMode.None)
            {
                SelectedItem = item;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        // The item the app last scrolled to (the whole list is always shown; the screen marks this row).
        internal object ScrolledTo { get; private set; }

        /// <summary>
        /// Nothing scrolls here, and position and animated are ignored, unlike MAUI.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
            ScrolledTo = item;
        }

        IEnumerable<View> Rows()
        {
            if (Header is View header)
            {
                yield return header;
            }
            foreach (var r in Realizer.Realized.ToList())
            {
                if (r.Element is ViewCell cell && cell.View != null)
                {
                    yield return cell.View;
                }
            }
            if (Footer is View footer)
            {
                yield return footer;
            }
        }

        double RowHeightOf(View row, double width)
        {
            if (row == Header || row == Footer || HasUnevenRows)
            {
                return ItemsLayout.Natural(row, width);
            }
            return row.IsVisible ? (RowHeight > 0 ? RowHeight : DefaultRowHeight) : 0;
        }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint) => ItemsLayout.Measure(Rows(), RowHeightOf, widthConstraint, heightConstraint);

        internal override void ArrangeContent(Size size) => ItemsLayout.Arrange(Rows(), RowHeightOf, size);
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realizer.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realizer.Rebuild());

        internal readonly ItemsRealizer Realizer;

        protected ItemsView()
        {
            Realizer = new ItemsRealizer(this, CreateItemView, () => LayoutScheduler.Request());
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal IReadOnlyList<View> ItemViews => Realizer.Realized.Select(r => (View)r.Element).ToList();

        Element CreateItemView(object item)
        {
            var content = ItemTemplate?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }

        /// <summary>
        /// Does nothing here, where MAUI scrolls the item into view.
        /// </summary>
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
        }

        internal override Size MeasureContent(double widthConstraint, double heightConstraint) => ItemsLayout.Measure(ItemViews, ItemsLayout.Natural, widthConstraint, heightConstraint);

        internal override void ArrangeContent(Size size) => ItemsLayout.Arrange(ItemViews, ItemsLayout.Natural, size);
    }

    /// <summary>
    /// Models single selection only: there is no SelectedItems, and SelectionChanged lists at most
    /// one previous item and one current item.
    /// </summary>
    public class SelectableItemsView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(
                o == null ? Array.Empty<object>() : new[] { o }, n == null ? Array.Empty<object>() : new[] { n })));

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    public class CollectionView : SelectableItemsView
    {
    }
}
