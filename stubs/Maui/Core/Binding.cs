// Stand-in for Microsoft.Maui.Controls.Binding/BindingBase (not served here): path bindings with INotifyPropertyChanged tracking.
using System.ComponentModel;
using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public string Path { get; set; }
        public object Source { get; set; }

        public Binding()
        {
        }

        /// <summary>
        /// Maui throws for a null or blank path here; this stub stores it, and BindingExpression
        /// then treats it like "." and binds to the source object itself.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, object source = null, string stringFormat = null)
        {
            Path = path;
            Mode = mode;
            Source = source;
            StringFormat = stringFormat;
        }
    }

    internal sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly string[] parts;
        readonly List<INotifyPropertyChanged> listened = new List<INotifyPropertyChanged>();
        PropertyInfo leafProperty;
        object leafOwner;
        bool applying;
        bool detached;
        int applyingThread;
        bool changedWhileApplying;

        public readonly Binding Binding;
        public bool FromStyle;
        public BindingMode Mode { get; }
        public bool UsesBindingContext => Binding.Source == null;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            this.target = target;
            this.property = property;
            // Maui also evaluates other BindingBase kinds such as MultiBinding; this stub throws
            // for anything but Binding.
            Binding = binding as Binding ?? throw new NotSupportedException("only Binding is supported");
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
            var path = (Binding.Path ?? "").Trim();
            parts = path == "" || path == "." ? Array.Empty<string>() : path.Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        object SourceObject => Binding.Source ?? target.BindingContext;

        public void Apply()
        {
            if (detached)
            {
                return;
            }
            Unsubscribe();
            var current = SourceObject;
            leafOwner = null;
            leafProperty = null;
            var resolved = current != null;
            for (int i = 0; i < parts.Length && current != null; i++)
            {
                if (Mode != BindingMode.OneTime && Mode != BindingMode.OneWayToSource && current is INotifyPropertyChanged npc)
                {
                    npc.PropertyChanged += OnSourceChanged;
                    listened.Add(npc);
                }
                // A step like Items[0] is looked up as a property named exactly that and is not
                // found, so the default value is used; Maui parses such indexer steps.
                var info = FindProperty(current.GetType(), parts[i]);
                if (info == null)
                {
                    resolved = false;
                    current = null;
                    break;
                }
                if (i == parts.Length - 1)
                {
                    leafOwner = current;
                    leafProperty = info;
                }
                current = info.GetIndexParameters().Length == 0 ? info.GetValue(current) : null;
            }
            if (Mode == BindingMode.OneWayToSource)
            {
                TargetChanged();
                return;
            }
            var value = resolved ? current : property.DefaultValue;
            // The format is applied whatever the target property's type; Maui applies StringFormat
            // only when the target is a string.
            if (resolved && value != null && Binding.StringFormat != null)
            {
                value = string.Format(Binding.StringFormat, value);
            }
            lock (listened)
            {
                applying = true;
                applyingThread = Environment.CurrentManagedThreadId;
            }
            try
            {
                target.SetValueFromBinding(property, value);
            }
            finally
            {
                bool again;
                lock (listened)
                {
                    applying = false;
                    again = changedWhileApplying;
                    changedWhileApplying = false;
                }
                // the source changed on another thread while this thread applied the value it had read before: read it again
                if (again)
                {
                    UiLoop.Post(Apply);
                }
            }
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info;
                }
            }
            return type.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(p => p != null);
        }

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            lock (listened)
            {
                if (applying)
                {
                    changedWhileApplying |= applyingThread != Environment.CurrentManagedThreadId;
                    return;
                }
            }
            if (string.IsNullOrEmpty(e.PropertyName) || parts.Contains(e.PropertyName) || e.PropertyName == "Item[]")
            {
                if (UiLoop.IsUiThread)
                {
                    Apply();
                }
                else
                {
                    UiLoop.Post(Apply);
                }
            }
        }

        public void TargetChanged()
        {
            if (applying || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
            {
                return;
            }
            if (leafProperty == null || leafOwner == null || !leafProperty.CanWrite)
            {
                return;
            }
            var value = target.GetValue(property);
            if (!ValueConverter.TryConvert(value, leafProperty.PropertyType, out var converted))
            {
                return;
            }
            applying = true;
            try
            {
                leafProperty.SetValue(leafOwner, converted);
            }
            finally
            {
                applying = false;
            }
        }

        void Unsubscribe()
        {
            foreach (var npc in listened)
            {
                npc.PropertyChanged -= OnSourceChanged;
            }
            listened.Clear();
        }

        public void Detach()
        {
            detached = true;
            Unsubscribe();
            leafOwner = null;
            leafProperty = null;
        }
    }
}
