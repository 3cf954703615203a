/*
 * Wraps a global search result for display, exposing its scope type text, path, and source object
 * name and type as read-only strings taken straight from the wrapped result.
 */
using System;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;

namespace RALROVO.SharkPLC.IDE.Views.GlobalSearch
{
    public class GlobalSearchResultView : ModelViewModel<GlobalSearchResult>
    {
        public GlobalSearchResultView(GlobalSearchResult model) : base("", model) { }

        /// <summary>
        /// Hides the base property so that it returns the concrete result type; both accessors only
        /// forward to the base.
        /// </summary>
        public new GlobalSearchResult WrappedItem
        {
            get => base.WrappedItem;
            set => base.WrappedItem = value;
        }

        public string Type => WrappedItem.ScopeTypeText;

        public string Path => WrappedItem.Path;
        public string ObjectName => WrappedItem.SourceObjectName;
        public string ObjectType => WrappedItem.SourceObjectType;
    }
}
