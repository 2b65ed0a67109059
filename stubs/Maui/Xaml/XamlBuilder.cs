// Stand-in for MAUI's run-time XAML tree building (Microsoft.Maui.Controls.Xaml): elements, properties, markup extensions, styles, templates and event handlers.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Xaml
{
    internal sealed class XamlBuilder
    {
        private const BindingFlags AnyStatic = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly;
        private static readonly object Unset = new object();
        private static readonly ConcurrentDictionary<(Type, string), BindableProperty> Bindables = new ConcurrentDictionary<(Type, string), BindableProperty>();

        private readonly object root;
        private readonly Type xamlType;
        private readonly XamlBuilder outer;
        private readonly List<Action> deferred = new List<Action>();
        private bool finishing;

        // outer: the namescope a DataTemplate's content falls back to for x:Reference.
        public XamlBuilder(object root, Type xamlType, XamlBuilder outer)
        {
            this.root = root;
            this.xamlType = xamlType;
            this.outer = outer;
        }

        public Dictionary<string, object> Names { get; } = new Dictionary<string, object>();

        // Applies the attributes and children of el to obj; scope holds the resources of the XAML ancestors.
        public void Fill(object obj, XElement el, Scope scope)
        {
            var name = (string)el.Attribute(XName.Get("Name", XamlLoader.XNs));
            if (name != null)
            {
                Names[name] = obj;
            }
            var children = el.Elements().ToList();
            var resources = children.Where(c => IsPropertyElement(c) && PropertyName(c) == "Resources").ToList();
            foreach (var child in resources)
            {
                SetChildren(obj, "Resources", child, child.Elements().ToList(), scope);
            }
            if (resources.Count > 0 && FindProperty(obj.GetType(), "Resources")?.GetValue(obj) is ResourceDictionary dictionary)
            {
                scope = new Scope(dictionary, scope);
            }
            // Implicit styles are applied by Element when it gets its parent, as in MAUI.
            foreach (var attribute in el.Attributes())
            {
                SetAttribute(obj, attribute, el, scope);
            }
            var content = new List<XElement>();
            foreach (var child in children)
            {
                if (!IsPropertyElement(child))
                {
                    content.Add(child);
                }
                else if (PropertyName(child) != "Resources")
                {
                    SetChildren(obj, PropertyName(child), child, child.Elements().ToList(), scope);
                }
            }
            if (content.Count > 0)
            {
                var contentProperty = ContentPropertyName(obj.GetType());
                if (contentProperty != null)
                {
                    SetChildren(obj, contentProperty, el, content, scope);
                }
                else
                {
                    foreach (var child in content)
                    {
                        var item = CreateElement(child, scope);
                        if (item != null)
                        {
                            AddItem(obj, item, child);
                        }
                    }
                }
            }
        }

        // Re-runs the attribute sets that referred to an x:Name declared later in the file.
        public void RunDeferred()
        {
            finishing = true;
            foreach (var action in deferred)
            {
                action();
            }
            deferred.Clear();
        }

        private object CreateElement(XElement el, Scope scope)
        {
            var type = XamlLoader.ResolveType(el.Name.NamespaceName, el.Name.LocalName, xamlType.Assembly);
            if (type == null)
            {
                // An unknown element is skipped with a warning and loading goes on. MAUI's XAML
                // loader throws a XamlParseException instead.
                XamlLoader.Warn($"{xamlType.Name}: unknown element <{el.Name.LocalName}> in {el.Name.NamespaceName}, skipped");
                return null;
            }
            if (type == typeof(DataTemplate))
            {
                return CreateTemplate(el, scope);
            }
            if (type == typeof(Style))
            {
                return CreateStyle(el, scope);
            }
            object obj;
            try
            {
                obj = Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            catch (MissingMethodException)
            {
                // MAUI can build such types through x:Arguments or x:FactoryMethod. Neither is
                // read here, so these elements are dropped with a warning.
                XamlLoader.Warn($"{xamlType.Name}: {type.FullName} has no public parameterless constructor, skipped");
                return null;
            }
            Fill(obj, el, scope);
            return obj;
        }

        private DataTemplate CreateTemplate(XElement el, Scope scope)
        {
            var content = el.Elements().Where(c => !IsPropertyElement(c)).ToList();
            if (content.Count != 1)
            {
                XamlLoader.Warn($"{xamlType.Name}: a DataTemplate needs exactly one element");
                return new DataTemplate();
            }
            return new DataTemplate(() =>
            {
                var builder = new XamlBuilder(root, xamlType, this);
                var item = builder.CreateElement(content[0], scope);
                builder.RunDeferred();
                return item;
            });
        }

        private Style CreateStyle(XElement el, Scope scope)
        {
            var targetText = (string)el.Attribute("TargetType");
            var target = targetText == null ? null : ParseNow(targetText, el, scope) as Type ?? ResolveTypeName(targetText, el);
            if (target == null)
            {
                XamlLoader.Warn($"{xamlType.Name}: Style without a known TargetType ({targetText}), skipped");
                return null;
            }
            var style = new Style(target);
            foreach (var attribute in el.Attributes().Where(a => a.Name != "TargetType"))
            {
                SetAttribute(style, attribute, el, scope);
            }
            foreach (var child in el.Elements())
            {
                foreach (var setterElement in IsPropertyElement(child) ? child.Elements() : new[] { child })
                {
                    var setter = CreateSetter(setterElement, target, scope);
                    if (setter != null)
                    {
                        style.Setters.Add(setter);
                    }
                }
            }
            return style;
        }

        private Setter CreateSetter(XElement el, Type target, Scope scope)
        {
            var propertyName = (string)el.Attribute("Property") ?? "";
            BindableProperty property;
            int dot = propertyName.IndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveTypeName(propertyName.Substring(0, dot), el);
                property = owner == null ? null : FindBindableProperty(owner, propertyName.Substring(dot + 1));
            }
            else
            {
                property = FindBindableProperty(target, propertyName);
            }
            if (property == null)
            {
                XamlLoader.Warn($"{xamlType.Name}: Setter: {target.Name} has no bindable property '{propertyName}'");
                return null;
            }
            object value = Unset;
            var valueText = (string)el.Attribute("Value");
            if (valueText != null)
            {
                value = ParseNow(valueText, el, scope);
            }
            else if (el.Elements().FirstOrDefault() is XElement valueElement)
            {
                var inner = IsPropertyElement(valueElement) ? valueElement.Elements().FirstOrDefault() : valueElement;
                value = inner == null ? Unset : CreateElement(inner, scope) ?? Unset;
            }
            value = NamedFontSize(property.PropertyName, value);
            if (value == Unset || (!(value is BindingBase) && !TryConvert(value, property.ReturnType, el, out value)))
            {
                return null;
            }
            return new Setter { Property = property, Value = value };
        }

        private void SetAttribute(object obj, XAttribute attribute, XElement el, Scope scope)
        {
            var ns = attribute.Name.NamespaceName;
            if (attribute.IsNamespaceDeclaration || ns == XamlLoader.XNs || ns.Contains("PlatformConfiguration"))
            {
                return; // x:Name/x:Key/x:Class/x:DataType are read elsewhere; ios:/android: platform-specifics do nothing here
            }
            var local = attribute.Name.LocalName;
            Type owner = null;
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                owner = XamlLoader.ResolveType(ns.Length > 0 ? ns : el.GetDefaultNamespace().NamespaceName, local.Substring(0, dot), xamlType.Assembly);
                if (owner == null)
                {
                    XamlLoader.Warn($"{xamlType.Name}: unknown attached property owner in '{local}'");
                    return;
                }
                if (owner.IsInstanceOfType(obj))
                {
                    owner = null; // e.g. Grid.RowSpacing written on a Grid: its own property
                }
                local = local.Substring(dot + 1);
            }
            SetText(obj, owner, local, attribute.Value, el, scope);
        }

        private void SetText(object obj, Type owner, string member, string text, XElement el, Scope scope)
        {
            object value;
            try
            {
                value = ParseValue(text, el, scope);
            }
            catch (ForwardReference)
            {
                deferred.Add(() => SetText(obj, owner, member, text, el, scope));
                return;
            }
            if (value != Unset)
            {
                SetMember(obj, owner, member, value, el);
            }
        }

        // Sets obj.member (or the attached owner.member) to a string, an object or a Binding.
        private void SetMember(object obj, Type owner, string member, object value, XElement el)
        {
            value = NamedFontSize(member, value);
            var type = owner ?? obj.GetType();
            var property = owner == null ? FindProperty(type, member) : null;
            var bindableProperty = FindBindableProperty(type, member);
            if (bindableProperty != null && obj is BindableObject bindable)
            {
                if (value is BindingBase binding)
                {
                    bindable.SetBinding(bindableProperty, binding);
                }
                else if (property != null && property.SetMethod?.IsPublic != true && !(property.GetValue(obj) is IList))
                {
                    // read-only (Entry Height="40"): ignored
                }
                else if (TryConvert(value, bindableProperty.ReturnType, el, out var converted))
                {
                    bindable.SetValue(bindableProperty, converted);
                }
                return;
            }
            if (property != null)
            {
                if (value is BindingBase)
                {
                    XamlLoader.Warn($"{xamlType.Name}: {type.Name}.{member} is not bindable");
                }
                else if (property.SetMethod?.IsPublic == true)
                {
                    if (TryConvert(value, property.PropertyType, el, out var converted))
                    {
                        property.SetValue(obj, converted);
                    }
                }
                else if (property.GetValue(obj) is IList list && TryConvert(value, property.PropertyType, el, out var items) && items is IEnumerable source)
                {
                    var copy = source.Cast<object>().ToList();
                    list.Clear();
                    copy.ForEach(item => list.Add(item));
                }
                return;
            }
            if (owner == null && type.GetEvent(member) is EventInfo ev)
            {
                WireEvent(obj, ev, value as string);
                return;
            }
            if (owner != null)
            {
                var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "Set" + member && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(obj));
                if (setter != null)
                {
                    if (TryConvert(value, setter.GetParameters()[1].ParameterType, el, out var converted))
                    {
                        Invoke(setter, null, obj, converted);
                    }
                    return;
                }
            }
            if (member != "CachingStrategy") // a ListView constructor argument in MAUI
            {
                // An unknown member only logs a warning here and the rest of the element still
                // loads. MAUI throws a XamlParseException for a property it cannot assign.
                XamlLoader.Warn($"{xamlType.Name}: {type.Name} has no property '{member}'");
            }
        }

        // Property element or content children: a single assignable object is set, otherwise each child is added to the collection.
        private void SetChildren(object obj, string member, XElement context, List<XElement> elements, Scope scope)
        {
            var type = obj.GetType();
            var property = FindProperty(type, member);
            var bindableProperty = FindBindableProperty(type, member);
            var propertyType = property?.PropertyType ?? bindableProperty?.ReturnType;
            if (propertyType == null)
            {
                XamlLoader.Warn($"{xamlType.Name}: {type.Name} has no property '{member}'");
                return;
            }
            var items = new List<(XElement Element, object Value)>();
            foreach (var element in elements)
            {
                var value = CreateElement(element, scope);
                if (value != null)
                {
                    items.Add((element, value));
                }
            }
            if (items.Count == 1 && propertyType.IsInstanceOfType(items[0].Value))
            {
                SetMember(obj, null, member, items[0].Value, context);
                return;
            }
            var collection = property != null ? property.GetValue(obj) : (obj as BindableObject)?.GetValue(bindableProperty);
            if (collection == null)
            {
                if (propertyType.IsAbstract || propertyType.IsInterface || propertyType.GetConstructor(Type.EmptyTypes) == null)
                {
                    XamlLoader.Warn($"{xamlType.Name}: {type.Name}.{member} is null and cannot be created");
                    return;
                }
                collection = Activator.CreateInstance(propertyType);
                SetMember(obj, null, member, collection, context);
            }
            foreach (var (element, value) in items)
            {
                AddItem(collection, value, element);
            }
        }

        private void AddItem(object collection, object item, XElement element)
        {
            if (collection is ResourceDictionary resources)
            {
                var key = (string)element.Attribute(XName.Get("Key", XamlLoader.XNs));
                if (key != null)
                {
                    resources[key] = item;
                }
                else if (item is Style style)
                {
                    resources.Add(style);
                }
                else
                {
                    XamlLoader.Warn($"{xamlType.Name}: resource <{element.Name.LocalName}> without x:Key");
                }
                return;
            }
            var add = collection.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>) && i.GetGenericArguments()[0].IsInstanceOfType(item))
                .Select(i => i.GetMethod("Add"))
                .FirstOrDefault()
                ?? collection.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(item));
            if (add != null)
            {
                Invoke(add, collection, item);
            }
            else if (collection is IList list)
            {
                list.Add(item);
            }
            else
            {
                XamlLoader.Warn($"{xamlType.Name}: cannot add <{element.Name.LocalName}> to {collection.GetType().Name}");
            }
        }

        private void WireEvent(object target, EventInfo ev, string handler)
        {
            for (var t = root.GetType(); t != null; t = t.BaseType)
            {
                foreach (var method in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(m => m.Name == handler))
                {
                    var del = Delegate.CreateDelegate(ev.EventHandlerType, root, method, false);
                    if (del != null)
                    {
                        ev.AddEventHandler(target, del);
                        return;
                    }
                }
            }
            // A missing handler only logs a warning here and the event stays unwired. MAUI throws
            // a XamlParseException when no method of that name with a matching signature is found.
            XamlLoader.Warn($"{xamlType.Name}: no handler method '{handler}' for event {ev.Name}");
        }

        private bool TryConvert(object value, Type type, XElement el, out object result)
        {
            try
            {
                if (value != null && type.IsInstanceOfType(value))
                {
                    result = value;
                }
                else if (value is string text && type == typeof(Type))
                {
                    result = ResolveTypeName(text, el) ?? throw new FormatException("unknown type");
                }
                else
                {
                    result = ValueConverter.Convert(value, type);
                }
                return true;
            }
            catch (Exception e)
            {
                // A failed conversion leaves the property at its earlier value and loading goes
                // on. MAUI throws a XamlParseException for a value it cannot convert.
                XamlLoader.Warn($"{xamlType.Name}: cannot convert '{value}' to {type.Name}: {e.Message}");
                result = null;
                return false;
            }
        }

        // Attribute text: a literal, or a markup extension evaluated now.
        private object ParseValue(string text, XElement el, Scope scope)
        {
            if (text.StartsWith("{}", StringComparison.Ordinal))
            {
                return text.Substring(2);
            }
            if (!text.StartsWith("{", StringComparison.Ordinal))
            {
                return text;
            }
            int i = 0;
            return Evaluate(Markup.Parse(text, ref i), el, scope);
        }

        private object ParseNow(string text, XElement el, Scope scope)
        {
            try
            {
                return ParseValue(text, el, scope);
            }
            catch (ForwardReference)
            {
                XamlLoader.Warn($"{xamlType.Name}: x:Reference to a later element in '{text}' is not supported here");
                return Unset;
            }
        }

        private object Evaluate(Markup markup, XElement el, Scope scope)
        {
            var args = markup.Args.Select(a => a is Markup inner ? Evaluate(inner, el, scope) : a).ToList();
            var named = markup.Named.ToDictionary(kv => kv.Key, kv => kv.Value is Markup inner ? Evaluate(inner, el, scope) : kv.Value);
            object First(string key) => named.TryGetValue(key, out var v) ? v : args.FirstOrDefault();
            switch (ExtensionName(markup.Name, el))
            {
                case "Binding":
                    var binding = new Binding { Path = args.Count > 0 ? args[0] as string : Binding.SelfPath };
                    foreach (var kv in named.Where(kv => kv.Value != Unset))
                    {
                        SetMember(binding, null, kv.Key, kv.Value, el);
                    }
                    return binding;
                case "StaticResource":
                    return FindResource(First("Key") as string, scope);
                case "x:Static":
                    return ResolveStatic(First("Member") as string, el);
                case "x:Type":
                    return ResolveTypeName(First("TypeName") as string, el) ?? Unset;
                case "x:Reference":
                    return LookupName(First("Name") as string);
                case "x:Null":
                    return null;
                case "OnIdiom":
                    return Pick(named, HostSettings.Idiom.ToString());
                case "OnPlatform":
                    return Pick(named, HostSettings.Platform.ToString());
                // DynamicResource, TemplateBinding, AppThemeBinding and other extensions MAUI
                // supports are not evaluated here. They give Unset, so the property keeps its
                // earlier value, where MAUI would set a live resource reference, a template
                // binding or a theme-dependent value.
                default:
                    XamlLoader.Warn($"{xamlType.Name}: unsupported markup extension {{{markup.Name}}}");
                    return Unset;
            }
        }

        // FontSize="Small" etc. (MAUI's FontSizeConverter; sizes of MAUI on Android).
        private static object NamedFontSize(string member, object value)
        {
            if (member != "FontSize" || !(value is string text))
            {
                return value;
            }
            return text switch
            {
                "Micro" => 10.0,
                "Small" or "Default" => 14.0,
                "Medium" => 17.0,
                "Large" => 22.0,
                "Body" or "Subtitle" => 16.0,
                "Caption" => 12.0,
                "Title" => 24.0,
                "Header" => 96.0,
                _ => value,
            };
        }

        private static object Pick(Dictionary<string, object> values, string current)
        {
            foreach (var kv in values)
            {
                if (string.Equals(kv.Key, current, StringComparison.OrdinalIgnoreCase))
                {
                    return kv.Value;
                }
            }
            return values.TryGetValue("Default", out var fallback) ? fallback : Unset;
        }

        private static string ExtensionName(string name, XElement el)
        {
            int colon = name.IndexOf(':');
            var local = colon < 0 ? name : name.Substring(colon + 1);
            if (local.EndsWith("Extension", StringComparison.Ordinal))
            {
                local = local.Substring(0, local.Length - "Extension".Length);
            }
            return colon >= 0 && el.GetNamespaceOfPrefix(name.Substring(0, colon))?.NamespaceName == XamlLoader.XNs ? "x:" + local : local;
        }

        private object FindResource(string key, Scope scope)
        {
            for (var s = scope; s != null; s = s.Parent)
            {
                if (s.Resources.TryGetValue(key, out var found))
                {
                    return found;
                }
            }
            var application = Application.Current?.Resources;
            if (application != null && application.TryGetValue(key, out var appFound))
            {
                return appFound;
            }
            // MAUI throws a XamlParseException for a missing StaticResource key. Here only a
            // warning is logged, and Unset leaves the property as it was.
            XamlLoader.Warn($"{xamlType.Name}: StaticResource '{key}' not found");
            return Unset;
        }

        private object LookupName(string name)
        {
            for (var b = this; b != null; b = b.outer)
            {
                if (b.Names.TryGetValue(name, out var found))
                {
                    return found;
                }
            }
            if (!finishing)
            {
                throw new ForwardReference();
            }
            XamlLoader.Warn($"{xamlType.Name}: x:Reference '{name}' not found");
            return null;
        }

        private object ResolveStatic(string member, XElement el)
        {
            int dot = member?.LastIndexOf('.') ?? -1;
            var type = dot > 0 ? ResolveTypeName(member.Substring(0, dot), el) : null;
            var name = member?.Substring(dot + 1);
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.GetField(name, AnyStatic) is FieldInfo field)
                {
                    return field.GetValue(null);
                }
                if (t.GetProperty(name, AnyStatic) is PropertyInfo property)
                {
                    return property.GetValue(null);
                }
            }
            XamlLoader.Warn($"{xamlType.Name}: x:Static {member} not found");
            return Unset;
        }

        // "prefix:Name" or "Name" (default xmlns) to a type.
        private Type ResolveTypeName(string name, XElement el)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            int colon = name.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(name.Substring(0, colon));
            var type = ns == null ? null : XamlLoader.ResolveType(ns.NamespaceName, name.Substring(colon + 1), xamlType.Assembly);
            if (type == null)
            {
                XamlLoader.Warn($"{xamlType.Name}: unknown type '{name}'");
            }
            return type;
        }

        private static BindableProperty FindBindableProperty(Type type, string name)
        {
            return Bindables.GetOrAdd((type, name), key =>
            {
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    var field = t.GetField(key.Item2 + "Property", AnyStatic);
                    if (field != null && typeof(BindableProperty).IsAssignableFrom(field.FieldType))
                    {
                        return (BindableProperty)field.GetValue(null);
                    }
                }
                return null;
            });
        }

        // The most derived public instance property of that name, preferring one with a public setter.
        private static PropertyInfo FindProperty(Type type, string name)
        {
            PropertyInfo first = null;
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property == null || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                if (property.SetMethod?.IsPublic == true)
                {
                    return property;
                }
                first ??= property;
            }
            return first;
        }

        private static string ContentPropertyName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attribute = t.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (attribute != null)
                {
                    return attribute.Name;
                }
            }
            return null;
        }

        private static bool IsPropertyElement(XElement el) => el.Name.LocalName.Contains('.');

        private static string PropertyName(XElement el) => el.Name.LocalName.Substring(el.Name.LocalName.LastIndexOf('.') + 1);

        private static void Invoke(MethodInfo method, object target, params object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // The resource dictionaries of the XAML ancestors, innermost first.
        internal sealed class Scope
        {
            public Scope(ResourceDictionary resources, Scope parent)
            {
                Resources = resources;
                Parent = parent;
            }

            public ResourceDictionary Resources { get; }

            public Scope Parent { get; }
        }

        private sealed class ForwardReference : Exception
        {
        }

        // A parsed "{Name arg, Key=Value, Key={Nested ...}}".
        private sealed class Markup
        {
            public string Name;
            public List<object> Args = new List<object>();
            public Dictionary<string, object> Named = new Dictionary<string, object>();

            public static Markup Parse(string s, ref int i)
            {
                i++; // '{'
                SkipSpace(s, ref i);
                int start = i;
                while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',')
                {
                    i++;
                }
                var markup = new Markup { Name = s.Substring(start, i - start) };
                while (i < s.Length)
                {
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] == '}')
                    {
                        i++;
                        return markup;
                    }
                    if (s[i] == ',')
                    {
                        i++;
                        continue;
                    }
                    var first = ReadValue(s, ref i);
                    SkipSpace(s, ref i);
                    if (i < s.Length && s[i] == '=' && first is string key)
                    {
                        i++;
                        SkipSpace(s, ref i);
                        markup.Named[key] = ReadValue(s, ref i);
                    }
                    else
                    {
                        markup.Args.Add(first);
                    }
                }
                throw new FormatException($"unterminated markup extension: {s}");
            }

            private static object ReadValue(string s, ref int i)
            {
                if (i < s.Length && s[i] == '{')
                {
                    return Parse(s, ref i);
                }
                var sb = new StringBuilder();
                if (i < s.Length && s[i] == '\'')
                {
                    for (i++; i < s.Length && s[i] != '\''; i++)
                    {
                        sb.Append(s[i]);
                    }
                    i++;
                    return sb.ToString();
                }
                for (; i < s.Length && s[i] != ',' && s[i] != '}' && s[i] != '='; i++)
                {
                    if (s[i] == '\\' && i + 1 < s.Length)
                    {
                        i++;
                    }
                    sb.Append(s[i]);
                }
                return sb.ToString().Trim();
            }

            private static void SkipSpace(string s, ref int i)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                {
                    i++;
                }
            }
        }
    }
}
