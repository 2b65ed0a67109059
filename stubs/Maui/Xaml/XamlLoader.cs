// Stand-in for MAUI's XAML inflater (Microsoft.Maui.Controls.Xaml.XamlLoader, used by InitializeComponent/LoadFromXaml): finds the embedded .xaml of a class and builds its tree at run time.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.Maui.Controls.Xaml
{
    public static class XamlLoader
    {
        internal const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
        internal const string ToolkitNs = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
        internal const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";

        private static readonly Dictionary<Assembly, Dictionary<string, XDocument>> Documents = new Dictionary<Assembly, Dictionary<string, XDocument>>();
        private static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();
        private static readonly HashSet<string> Warned = new HashSet<string>();
        private static bool appAssembliesLoaded;

        // Builds the tree of the .xaml whose x:Class is xamlType onto root; returns the x:Name objects of the root namescope.
        public static IReadOnlyDictionary<string, object> Load(object root, Type xamlType)
        {
            ArgumentNullException.ThrowIfNull(root);
            var doc = FindXaml(xamlType)
                ?? throw new InvalidOperationException($"No embedded .xaml with x:Class=\"{xamlType.FullName}\" in {xamlType.Assembly.GetName().Name}.");
            var builder = new XamlBuilder(root, xamlType, null);
            builder.Fill(root, doc.Root, null);
            builder.RunDeferred();
            return builder.Names;
        }

        /// <summary>
        /// This stub finds a class's document by parsing every embedded resource ending in .xaml
        /// and matching its x:Class, cached per assembly; MAUI's loader instead maps the type to
        /// its resource through the assembly's XamlResourceId attributes.
        /// </summary>
        private static XDocument FindXaml(Type xamlType)
        {
            var assembly = xamlType.Assembly;
            lock (Documents)
            {
                if (!Documents.TryGetValue(assembly, out var byClass))
                {
                    byClass = new Dictionary<string, XDocument>();
                    foreach (var resource in assembly.GetManifestResourceNames())
                    {
                        if (!resource.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        try
                        {
                            using var stream = assembly.GetManifestResourceStream(resource);
                            var doc = XDocument.Load(stream);
                            var cls = (string)doc.Root.Attribute(XName.Get("Class", XNs));
                            if (cls != null)
                            {
                                byClass[cls] = doc;
                            }
                        }
                        catch (System.Xml.XmlException e)
                        {
                            Warn($"{resource}: {e.Message}");
                        }
                    }
                    Documents[assembly] = byClass;
                }
                return byClass.TryGetValue(xamlType.FullName, out var found) ? found : null;
            }
        }

        // Writes a loader warning to stderr, once per distinct message.
        internal static void Warn(string message)
        {
            lock (Warned)
            {
                if (!Warned.Add(message))
                {
                    return;
                }
            }
            Console.Error.WriteLine("XAML: " + message);
        }

        // Element type from its xmlns and name; null when no such type is loaded.
        internal static Type ResolveType(string xmlns, string name, Assembly xamlAssembly)
        {
            string key = xmlns + "|" + name + "|" + xamlAssembly.FullName;
            if (Types.TryGetValue(key, out var cached))
            {
                return cached;
            }
            var names = new List<string>();
            var preferred = new List<Assembly>();
            if (xmlns == MauiNs)
            {
                names.AddRange(new[] { "Microsoft.Maui.Controls.", "Microsoft.Maui.", "Microsoft.Maui.Graphics.", "Microsoft.Maui.Controls.Shapes." }.Select(n => n + name));
                preferred.Add(typeof(BindableObject).Assembly);
                preferred.Add(typeof(Microsoft.Maui.Graphics.Color).Assembly);
            }
            else if (xmlns == ToolkitNs)
            {
                names.AddRange(new[] { "CommunityToolkit.Maui.Behaviors.", "CommunityToolkit.Maui.Views.", "CommunityToolkit.Maui.Converters.", "CommunityToolkit.Maui." }.Select(n => n + name));
            }
            else if (xmlns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var parts = xmlns.Substring("clr-namespace:".Length).Split(';');
                names.Add(parts[0].Trim() + "." + name);
                var assemblyPart = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.Ordinal));
                if (assemblyPart != null)
                {
                    var named = TryLoad(new AssemblyName(assemblyPart.Substring("assembly=".Length)));
                    if (named != null)
                    {
                        preferred.Add(named);
                    }
                }
            }
            preferred.Add(xamlAssembly);
            preferred.AddRange(xamlAssembly.GetReferencedAssemblies().Select(TryLoad).Where(a => a != null));
            preferred.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            var found = Search(names, preferred);
            if (found == null && LoadAppAssemblies())
            {
                found = Search(names, AppDomain.CurrentDomain.GetAssemblies());
            }
            Types[key] = found; // misses too: a missing type is not searched for again
            return found;
        }

        private static Type Search(List<string> fullNames, IEnumerable<Assembly> assemblies)
        {
            return fullNames.SelectMany(n => assemblies.Select(a => a.GetType(n, false))).FirstOrDefault(t => t != null);
        }

        // Loads the app's own .dll files once (an xmlns may name a type whose assembly nothing has loaded yet); false when already done.
        private static bool LoadAppAssemblies()
        {
            lock (Types)
            {
                if (appAssembliesLoaded)
                {
                    return false;
                }
                appAssembliesLoaded = true;
            }
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    TryLoad(AssemblyName.GetAssemblyName(file));
                }
                catch (Exception)
                {
                    // not a managed assembly
                }
            }
            return true;
        }

        private static Assembly TryLoad(AssemblyName name)
        {
            try
            {
                return Assembly.Load(name);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
