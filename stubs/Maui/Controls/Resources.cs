// Stand-in for Microsoft.Maui.Controls styles, resources, brushes, shadows, behaviors, gestures and commands (not served here).
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        public void ApplyTo(BindableObject target)
        {
            foreach (var setter in Setters.ToList())
            {
                if (setter.Property == null)
                {
                    continue;
                }
                if (setter.Value is BindingBase binding)
                {
                    target.SetBindingCore(setter.Property, binding, ValueSource.Style);
                }
                else
                {
                    target.SetValueCore(setter.Property, ValueConverter.Convert(setter.Value, setter.Property.ReturnType), ValueSource.Style);
                }
            }
        }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>();
        internal Element Owner;

        public object this[string key]
        {
            get => items.TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set
            {
                items[key] = value;
                Changed(value);
            }
        }

        public ICollection<string> Keys => items.Keys;
        public ICollection<object> Values => items.Values;
        public int Count => items.Count;
        public bool IsReadOnly => false;

        public void Add(string key, object value)
        {
            items.Add(key, value);
            Changed(value);
        }

        public void Add(Style style)
        {
            items[style.TargetType.FullName] = style;
            Changed(style);
        }

        void Changed(object value)
        {
            if (value is Style && Owner != null)
            {
                Element.ApplyImplicitStyles(Owner);
            }
        }

        public bool ContainsKey(string key) => items.ContainsKey(key);
        public bool Remove(string key) => items.Remove(key);
        public bool TryGetValue(string key, out object value) => items.TryGetValue(key, out value);
        public void Clear() => items.Clear();
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)items).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)items).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)items).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public abstract class Brush : Element
    {
        public static implicit operator Brush(Color color) => color == null ? null : new SolidColorBrush(color);
    }

    public class SolidColorBrush : Brush
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SolidColorBrush), null);

        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        public override bool Equals(object obj) => obj is SolidColorBrush other && Equals(other.Color, Color);
        public override int GetHashCode() => Color?.GetHashCode() ?? 0;
    }

    public sealed class GradientStop : Element
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(GradientStop), null);
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(float), typeof(GradientStop), 0f);

        public GradientStop()
        {
        }

        public GradientStop(Color color, float offset)
        {
            Color = color;
            Offset = offset;
        }

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public float Offset { get => (float)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
    }

    public class GradientStopCollection : ObservableCollection<GradientStop>
    {
    }

    [ContentProperty(nameof(GradientStops))]
    public abstract class GradientBrush : Brush
    {
        protected GradientBrush()
        {
            GradientStops.CollectionChanged += (s, e) =>
            {
                foreach (GradientStop stop in e.OldItems ?? Array.Empty<GradientStop>())
                {
                    RemoveLogicalChild(stop);
                }
                foreach (GradientStop stop in e.NewItems ?? Array.Empty<GradientStop>())
                {
                    AddLogicalChild(stop);
                }
            };
        }

        public GradientStopCollection GradientStops { get; } = new GradientStopCollection();
    }

    /// <summary>
    /// This stub has no StartPoint or EndPoint, unlike MAUI, whose LinearGradientBrush runs from
    /// (0,0) to (1,1) by default.
    /// </summary>
    [ContentProperty(nameof(GradientStops))]
    public class LinearGradientBrush : GradientBrush
    {
    }

    public class Shadow : Element
    {
        public static readonly BindableProperty BrushProperty = BindableProperty.Create(nameof(Brush), typeof(Brush), typeof(Shadow), null);
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(Point), typeof(Shadow), default(Point));
        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(float), typeof(Shadow), 10f);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(float), typeof(Shadow), 1f);

        public Brush Brush { get => (Brush)GetValue(BrushProperty); set => SetValue(BrushProperty, value); }
        public Point Offset { get => (Point)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
        public float Radius { get => (float)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
        public float Opacity { get => (float)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
    }

    public abstract class Behavior : BindableObject
    {
        internal void AttachTo(BindableObject bindable) => OnAttachedTo(bindable);

        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable)
        {
        }

        protected virtual void OnDetachingFrom(BindableObject bindable)
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            OnAttachedTo((T)bindable);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            OnDetachingFrom((T)bindable);
            base.OnDetachingFrom(bindable);
        }

        protected virtual void OnAttachedTo(T bindable)
        {
        }

        protected virtual void OnDetachingFrom(T bindable)
        {
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        public event EventHandler<TappedEventArgs> Tapped;

        /// <summary>
        /// Command and Tapped always get a null parameter in this stub, whereas MAUI passes the
        /// recognizer's CommandParameter.
        /// </summary>
        public void SendTapped(View sender)
        {
            if (Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
            Tapped?.Invoke(sender, new TappedEventArgs(null));
        }
    }

    public sealed class Command : ICommand
    {
        readonly Action execute;

        public Command(Action execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute();

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
