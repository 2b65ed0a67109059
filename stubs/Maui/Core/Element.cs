// Stand-in for Microsoft.Maui.Controls.Element/NavigableElement/VisualElement/View (not served here): the logical tree and common view properties.
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public abstract class Element : BindableObject, IElement
    {
        readonly List<Element> logicalChildren = new List<Element>();
        Element parent;
        Style implicitStyle;

        public IReadOnlyList<Element> LogicalChildren => logicalChildren;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                {
                    return;
                }
                OnPropertyChanging(nameof(Parent));
                parent = value;
                if (parent != null)
                {
                    SetInheritedBindingContext(this, parent.BindingContext);
                }
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
                if (parent != null)
                {
                    ApplyImplicitStyles(this);
                }
            }
        }

        protected virtual void OnParentSet()
        {
        }

        internal void AddLogicalChild(Element child) => InsertLogicalChild(logicalChildren.Count, child);

        internal void InsertLogicalChild(int index, Element child)
        {
            if (child == null)
            {
                return;
            }
            lock (logicalChildren)
            {
                logicalChildren.Insert(Math.Min(index, logicalChildren.Count), child);
            }
            child.Parent = this;
            LayoutScheduler.Request();
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null)
            {
                return;
            }
            bool removed;
            lock (logicalChildren)
            {
                removed = logicalChildren.Remove(child);
            }
            if (removed && child.Parent == this)
            {
                child.Parent = null;
            }
            LayoutScheduler.Request();
        }

        internal void ClearLogicalChildren()
        {
            foreach (var child in logicalChildren.ToList())
            {
                RemoveLogicalChild(child);
            }
        }

        internal override IEnumerable<BindableObject> BindingChildren() => logicalChildren.ToList();

        internal virtual ResourceDictionary ResourcesOrNull => null;

        internal bool TryFindResource(string key, out object value)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var resources = e.ResourcesOrNull;
                if (resources != null && resources.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            value = null;
            return Application.Current?.ResourcesOrNull?.TryGetValue(key, out value) == true;
        }

        internal static void ApplyImplicitStyles(Element root)
        {
            // Only a style keyed by the element's exact type name is found; Maui also applies
            // implicit styles of base types that are marked ApplyToDerivedTypes.
            if (root is VisualElement ve && !ve.IsSet(VisualElement.StyleProperty) && root.implicitStyle == null
                && root.TryFindResource(root.GetType().FullName, out var found) && found is Style style)
            {
                root.implicitStyle = style;
                style.ApplyTo(root);
            }
            foreach (var child in root.logicalChildren.ToList())
            {
                ApplyImplicitStyles(child);
            }
        }
    }

    public abstract class NavigableElement : Element
    {
        NavigationProxy navigation;

        public INavigation Navigation => navigation ??= new NavigationProxy(this);
    }

    public abstract class VisualElement : NavigableElement, IAnimatable, IView
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true).Layout();
        /// <summary>
        /// There is no coercion here, so any value is stored as given; Maui clamps Opacity into the
        /// range 0 to 1.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), null);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => SetInheritedBindingContext(n as BindableObject, b.BindingContext));
        public static readonly BindableProperty ShadowProperty = BindableProperty.Create(nameof(Shadow), typeof(Shadow), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => SetInheritedBindingContext(n as BindableObject, b.BindingContext));
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0).Layout();
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0).Layout();
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1.0).Layout();
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1.0).Layout();
        public static readonly BindableProperty MaximumWidthRequestProperty = BindableProperty.Create(nameof(MaximumWidthRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity).Layout();
        public static readonly BindableProperty MaximumHeightRequestProperty = BindableProperty.Create(nameof(MaximumHeightRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity).Layout();
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), -1.0).ReadOnly();
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), -1.0).ReadOnly();
        public static readonly BindableProperty XProperty = BindableProperty.Create(nameof(X), typeof(double), typeof(VisualElement), 0.0).ReadOnly();
        public static readonly BindableProperty YProperty = BindableProperty.Create(nameof(Y), typeof(double), typeof(VisualElement), 0.0).ReadOnly();
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0.0);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0.0);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0.0);
        public static readonly BindableProperty ZIndexProperty = BindableProperty.Create(nameof(ZIndex), typeof(int), typeof(VisualElement), 0);
        /// <summary>
        /// Only the new style is applied, so setters of the old style stay in force; Maui unapplies
        /// the previous style first.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => (n as Style)?.ApplyTo(b));

        ResourceDictionary resources;
        ObservableCollection<Behavior> behaviors;
        Rect frame = new Rect(0, 0, -1, -1);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Shadow Shadow { get => (Shadow)GetValue(ShadowProperty); set => SetValue(ShadowProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double MaximumWidthRequest { get => (double)GetValue(MaximumWidthRequestProperty); set => SetValue(MaximumWidthRequestProperty, value); }
        public double MaximumHeightRequest { get => (double)GetValue(MaximumHeightRequestProperty); set => SetValue(MaximumHeightRequestProperty, value); }
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public int ZIndex { get => (int)GetValue(ZIndexProperty); set => SetValue(ZIndexProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary { Owner = this };
            set
            {
                resources = value;
                if (value != null)
                {
                    value.Owner = this;
                    ApplyImplicitStyles(this);
                }
            }
        }

        internal override ResourceDictionary ResourcesOrNull => resources;

        public IList<Behavior> Behaviors
        {
            get
            {
                if (behaviors == null)
                {
                    behaviors = new ObservableCollection<Behavior>();
                    behaviors.CollectionChanged += (s, e) =>
                    {
                        // Clear raises a Reset with no OldItems, so cleared behaviors are never
                        // detached here; Maui's behavior collection detaches each item when
                        // cleared.
                        foreach (Behavior b in e.OldItems ?? Array.Empty<Behavior>())
                        {
                            b.DetachFrom(this);
                        }
                        foreach (Behavior b in e.NewItems ?? Array.Empty<Behavior>())
                        {
                            b.AttachTo(this);
                        }
                    };
                }
                return behaviors;
            }
        }

        public event EventHandler SizeChanged;

        internal override IEnumerable<BindableObject> BindingChildren()
        {
            var list = base.BindingChildren().ToList();
            if (Background != null)
            {
                list.Add(Background);
            }
            if (Shadow != null)
            {
                list.Add(Shadow);
            }
            return list;
        }

        internal void SetFrame(Rect bounds)
        {
            if (frame == bounds)
            {
                return;
            }
            var resized = frame.Width != bounds.Width || frame.Height != bounds.Height;
            frame = bounds;
            SetValueCore(XProperty, bounds.X, ValueSource.Internal);
            SetValueCore(YProperty, bounds.Y, ValueSource.Internal);
            SetValueCore(WidthProperty, bounds.Width, ValueSource.Internal);
            SetValueCore(HeightProperty, bounds.Height, ValueSource.Internal);
            if (resized)
            {
                SizeAllocated(bounds.Width, bounds.Height);
            }
        }

        void SizeAllocated(double width, double height)
        {
            OnSizeAllocated(width, height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        internal double MeasureCacheWidth = double.NaN, MeasureCacheHeight = double.NaN;
        internal Size MeasureCacheResult;
        internal int MeasureCachePass = -1;

        internal virtual Size MeasureContent(double widthConstraint, double heightConstraint) => new Size(0, 0);

        internal virtual void ArrangeContent(Size size)
        {
        }

        /// <summary>
        /// Does nothing here, and BatchCommit likewise; in Maui these count nested batches and the
        /// last BatchCommit raises BatchCommitted.
        /// </summary>
        public void BatchBegin()
        {
        }

        public void BatchCommit()
        {
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness)).Layout();
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill).Layout();
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill).Layout();

        ObservableCollection<IGestureRecognizer> gestureRecognizers;

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers
        {
            get
            {
                if (gestureRecognizers == null)
                {
                    gestureRecognizers = new ObservableCollection<IGestureRecognizer>();
                    gestureRecognizers.CollectionChanged += (s, e) =>
                    {
                        foreach (var g in e.NewItems?.OfType<BindableObject>() ?? Enumerable.Empty<BindableObject>())
                        {
                            SetInheritedBindingContext(g, BindingContext);
                        }
                    };
                }
                return gestureRecognizers;
            }
        }

        internal override IEnumerable<BindableObject> BindingChildren()
        {
            var list = base.BindingChildren().ToList();
            if (gestureRecognizers != null)
            {
                list.AddRange(gestureRecognizers.OfType<BindableObject>());
            }
            return list;
        }
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public static bool operator ==(LayoutOptions a, LayoutOptions b) => a.Equals(b);
        public static bool operator !=(LayoutOptions a, LayoutOptions b) => !a.Equals(b);
    }
}
