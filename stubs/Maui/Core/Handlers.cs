// Stand-in for Microsoft.Maui handlers/hosting types the code names (not served here): mappers that store and never run their actions.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public interface IPropertyMapper<out TVirtualView, out TViewHandler> where TVirtualView : IElement
    {
    }

    public class PropertyMapper<TVirtualView, TViewHandler> : IPropertyMapper<TVirtualView, TViewHandler> where TVirtualView : IElement
    {
        internal readonly List<(string Key, Delegate Method)> Appended = new List<(string, Delegate)>();
    }

    public static class PropertyMapperExtensions
    {
        public static void AppendToMapping<TVirtualView, TViewHandler>(this IPropertyMapper<TVirtualView, TViewHandler> propertyMapper,
            string key, Action<TViewHandler, TVirtualView> method) where TVirtualView : IElement
        {
            (propertyMapper as PropertyMapper<TVirtualView, TViewHandler>)?.Appended.Add((key, method));
        }
    }
}

namespace Microsoft.Maui.Handlers
{
    public interface IEntryHandler
    {
        dynamic PlatformView { get; }
    }

    public interface IEditorHandler
    {
        dynamic PlatformView { get; }
    }

    public static class EntryHandler
    {
        public static IPropertyMapper<IEntry, IEntryHandler> Mapper = new PropertyMapper<IEntry, IEntryHandler>();
    }

    public static class EditorHandler
    {
        public static IPropertyMapper<IEditor, IEditorHandler> Mapper = new PropertyMapper<IEditor, IEditorHandler>();
    }
}

namespace Microsoft.Maui.Hosting
{
    public interface IMauiHandlersCollection
    {
    }

    public static class MauiHandlersCollectionExtensions
    {
        /// <summary>
        /// Registers nothing and hands the collection back unchanged; in Maui this maps the view
        /// type to the handler type.
        /// </summary>
        public static IMauiHandlersCollection AddHandler(this IMauiHandlersCollection handlersCollection, Type virtualView, Type handler) => handlersCollection;
    }
}
