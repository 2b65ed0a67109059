// Stand-in for Microsoft.Maui.Controls.BindableObject (not served here): property store, change notification, bindings, BindingContext.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls
{
    internal enum ValueSource
    {
        Local,
        Binding,
        Style,
        Inherited,
        Internal
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        sealed class Slot
        {
            public object Value;
            public bool IsSet;
            public ValueSource Source;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty property, bool create)
        {
            lock (slots)
            {
                if (slots.TryGetValue(property, out var slot))
                {
                    return slot;
                }
                if (!create && property.DefaultValueCreator == null)
                {
                    return null;
                }
                slot = new Slot { Value = property.DefaultValueCreator != null ? property.DefaultValueCreator(this) : property.DefaultValue };
                slots[property] = slot;
                return slot;
            }
        }

        public object GetValue(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            return slot != null ? slot.Value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, ValueSource.Local);

        public bool IsSet(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            return slot != null && slot.IsSet;
        }

        public void ClearValue(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            // Clearing a read-only property does nothing in this stub, whereas MAUI throws
            // InvalidOperationException.
            if (slot == null || property.IsReadOnly)
            {
                return;
            }
            var old = slot.Value;
            var value = property.DefaultValueCreator != null ? property.DefaultValueCreator(this) : property.DefaultValue;
            slot.IsSet = false;
            slot.Source = ValueSource.Local;
            Change(property, slot, old, value, ValueSource.Local);
        }

        internal void SetValueCore(BindableProperty property, object value, ValueSource source)
        {
            // A read-only property set from any source but Internal is silently ignored here,
            // whereas MAUI's SetValue throws InvalidOperationException for a read-only property.
            if (property.IsReadOnly && source != ValueSource.Internal)
            {
                return;
            }
            if (value != null && !property.ReturnType.IsInstanceOfType(value))
            {
                if (!ValueConverter.TryConvert(value, property.ReturnType, out var converted))
                {
                    if (source == ValueSource.Binding || source == ValueSource.Style)
                    {
                        Console.Error.WriteLine($"[maui] cannot convert {value.GetType().Name} '{value}' to {property.ReturnType.Name} for {GetType().Name}.{property.PropertyName}");
                        return;
                    }
                    throw new ArgumentException($"Value '{value}' is not valid for {property.PropertyName} ({property.ReturnType.Name})", nameof(value));
                }
                value = converted;
            }
            if (value == null && property.ReturnType.IsValueType && Nullable.GetUnderlyingType(property.ReturnType) == null)
            {
                value = Activator.CreateInstance(property.ReturnType);
            }
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
            {
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            }
            if (property.CoerceValue != null)
            {
                value = property.CoerceValue(this, value);
            }
            var slot = GetSlot(property, true);
            if (source == ValueSource.Style && slot.IsSet && slot.Source != ValueSource.Style)
            {
                return;
            }
            if (source == ValueSource.Inherited && slot.IsSet && slot.Source != ValueSource.Inherited)
            {
                return;
            }
            if (source == ValueSource.Local && slot.Binding != null
                && (slot.Binding.Mode == BindingMode.OneWay || slot.Binding.Mode == BindingMode.OneTime))
            {
                RemoveBinding(property);
            }
            var old = slot.Value;
            slot.IsSet = true;
            if (source != ValueSource.Binding || slot.Source == ValueSource.Inherited)
            {
                slot.Source = source == ValueSource.Binding ? ValueSource.Local : source;
            }
            Change(property, slot, old, value, source);
        }

        void Change(BindableProperty property, Slot slot, object old, object value, ValueSource source)
        {
            if (Equals(old, value))
            {
                return;
            }
            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            slot.Value = value;
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
            if (source != ValueSource.Binding)
            {
                slot.Binding?.TargetChanged();
            }
            if (property.AffectsLayout)
            {
                LayoutScheduler.Request();
            }
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBindingCore(targetProperty, binding, ValueSource.Local);

        internal void SetBindingCore(BindableProperty targetProperty, BindingBase binding, ValueSource source)
        {
            var slot = GetSlot(targetProperty, true);
            if (source == ValueSource.Style && (slot.Binding != null && !slot.Binding.FromStyle || slot.IsSet && slot.Source != ValueSource.Style))
            {
                return;
            }
            RemoveBinding(targetProperty);
            var expression = new BindingExpression(this, targetProperty, binding) { FromStyle = source == ValueSource.Style };
            slot.Binding = expression;
            if (source == ValueSource.Style)
            {
                slot.Source = ValueSource.Style;
            }
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot?.Binding != null)
            {
                slot.Binding.Detach();
                slot.Binding = null;
            }
        }

        internal BindingBase GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding?.Binding;

        internal void SetValueFromBinding(BindableProperty property, object value) => SetValueCore(property, value, ValueSource.Binding);

        internal static void SetInheritedBindingContext(BindableObject child, object value)
        {
            if (child != null)
            {
                child.SetValueCore(BindingContextProperty, value, ValueSource.Inherited);
            }
        }

        void BindingContextChangedCore()
        {
            List<BindingExpression> bindings;
            lock (slots)
            {
                bindings = slots.Values.Where(s => s.Binding != null).Select(s => s.Binding).ToList();
            }
            foreach (var binding in bindings)
            {
                if (binding.UsesBindingContext)
                {
                    binding.Apply();
                }
            }
            foreach (var child in BindingChildren())
            {
                SetInheritedBindingContext(child, BindingContext);
            }
            OnBindingContextChanged();
        }

        internal virtual IEnumerable<BindableObject> BindingChildren() => Array.Empty<BindableObject>();

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }
    }
}
