// Stand-in for MAUI's type converters (not served here): one public entry that converts bound values and parses the strings XAML sets.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Internals
{
    public static class ValueConverter
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static object Convert(object value, Type targetType)
        {
            if (TryConvert(value, targetType, out var result))
            {
                return result;
            }
            throw new InvalidCastException($"Cannot convert {(value == null ? "null" : value.GetType().Name + " '" + value + "'")} to {targetType.FullName}");
        }

        public static bool TryConvert(object value, Type targetType, out object result)
        {
            result = value;
            if (targetType == null || targetType == typeof(object))
            {
                return true;
            }
            var underlying = Nullable.GetUnderlyingType(targetType);
            if (value == null)
            {
                result = null;
                return underlying != null || !targetType.IsValueType;
            }
            if (underlying != null)
            {
                targetType = underlying;
            }
            if (targetType.IsInstanceOfType(value))
            {
                return true;
            }
            try
            {
                if (value is string s && TryParse(s.Trim(), targetType, out result))
                {
                    return true;
                }
                if (TryImplicit(value, targetType, out result))
                {
                    return true;
                }
                if (targetType == typeof(string))
                {
                    result = value is IFormattable f ? f.ToString(null, Inv) : value.ToString();
                    return true;
                }
                if (targetType.IsEnum)
                {
                    result = Enum.ToObject(targetType, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType))
                {
                    result = System.Convert.ChangeType(value, targetType, Inv);
                    return true;
                }
                var converter = TypeDescriptor.GetConverter(targetType);
                if (converter != null && converter.CanConvertFrom(value.GetType()))
                {
                    result = converter.ConvertFrom(null, Inv, value);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is NotSupportedException)
            {
            }
            result = null;
            return false;
        }

        static bool TryImplicit(object value, Type targetType, out object result)
        {
            var sourceType = value.GetType();
            foreach (var m in targetType.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(sourceType.GetMethods(BindingFlags.Public | BindingFlags.Static)))
            {
                if (m.Name != "op_Implicit" || m.ReturnType != targetType)
                {
                    continue;
                }
                var p = m.GetParameters()[0].ParameterType;
                if (p.IsInstanceOfType(value))
                {
                    result = m.Invoke(null, new[] { value });
                    return true;
                }
                if (p.IsPrimitive && value is IConvertible && !(value is string))
                {
                    result = m.Invoke(null, new[] { System.Convert.ChangeType(value, p, Inv) });
                    return true;
                }
            }
            result = null;
            return false;
        }

        static double D(string s) => double.Parse(s.Trim(), NumberStyles.Float, Inv);

        static double[] Numbers(string s) => s.Split(',').Select(D).ToArray();

        static bool TryParse(string s, Type t, out object result)
        {
            result = null;
            if (t == typeof(string))
            {
                result = s;
            }
            else if (t == typeof(bool))
            {
                result = bool.Parse(s);
            }
            else if (t.IsEnum)
            {
                result = Enum.Parse(t, s, true);
            }
            else if (t == typeof(double))
            {
                result = D(s);
            }
            else if (t == typeof(float))
            {
                result = (float)D(s);
            }
            else if (t == typeof(int))
            {
                result = (int)D(s);
            }
            else if (t == typeof(uint) || t == typeof(long) || t == typeof(decimal))
            {
                result = System.Convert.ChangeType(D(s), t, Inv);
            }
            else if (t == typeof(Color))
            {
                result = ParseColor(s);
            }
            else if (t == typeof(Brush) || t == typeof(SolidColorBrush))
            {
                // Every brush string becomes a solid colour here, whereas MAUI's
                // BrushTypeConverter also reads linear-gradient(...) and radial-gradient(...)
                // text.
                result = new SolidColorBrush(ParseColor(s));
            }
            else if (t == typeof(Thickness))
            {
                var n = Numbers(s);
                result = n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            else if (t == typeof(CornerRadius))
            {
                var n = Numbers(s);
                result = n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            else if (t == typeof(GridLength))
            {
                result = ParseGridLength(s);
            }
            else if (t == typeof(RowDefinitionCollection))
            {
                result = new RowDefinitionCollection(s.Split(',').Select(p => new RowDefinition(ParseGridLength(p.Trim()))).ToArray());
            }
            else if (t == typeof(ColumnDefinitionCollection))
            {
                result = new ColumnDefinitionCollection(s.Split(',').Select(p => new ColumnDefinition(ParseGridLength(p.Trim()))).ToArray());
            }
            else if (t == typeof(LayoutOptions))
            {
                var field = typeof(LayoutOptions).GetField(s.Replace("LayoutOptions.", ""), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                result = field?.GetValue(null) ?? throw new FormatException($"unknown LayoutOptions '{s}'");
            }
            else if (t == typeof(Point))
            {
                var n = Numbers(s);
                result = new Point(n[0], n[1]);
            }
            else if (t == typeof(Rect))
            {
                var n = Numbers(s);
                result = new Rect(n[0], n[1], n[2], n[3]);
            }
            else if (t == typeof(Size))
            {
                var n = Numbers(s);
                result = new Size(n[0], n.Length > 1 ? n[1] : n[0]);
            }
            else if (t == typeof(ImageSource) || t == typeof(FileImageSource))
            {
                // Every string becomes a file source here, whereas MAUI's ImageSourceConverter
                // turns an absolute URI that is not a file URI into a UriImageSource.
                result = ImageSource.FromFile(s);
            }
            else if (t == typeof(FormattedString))
            {
                result = (FormattedString)s;
            }
            else if (t == typeof(Type))
            {
                result = Type.GetType(s) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(s)).FirstOrDefault(x => x != null);
            }
            return result != null;
        }

        static Color ParseColor(string s)
        {
            if (s.StartsWith("Colors.", StringComparison.Ordinal))
            {
                s = s.Substring(7);
            }
            return Color.Parse(s) ?? throw new FormatException($"unknown color '{s}'");
        }

        static GridLength ParseGridLength(string s)
        {
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            {
                return GridLength.Auto;
            }
            if (s.EndsWith("*", StringComparison.Ordinal))
            {
                var n = s.TrimEnd('*').Trim();
                return new GridLength(n.Length == 0 ? 1 : D(n), GridUnitType.Star);
            }
            return new GridLength(D(s));
        }
    }
}
