using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Views
{
    public static partial class SelectorViewFactory
    {
        /// <summary>
        /// (369's type, variable and box selectors of a code unit's diagram): the selector over what the
        /// type manager knows (every module's types, variables and callables; the code unit does not narrow it)
        /// that passes the filter, ordered by the sort key (by name without one), made when first asked.
        /// </summary>
        public static Lazy<ISelectorView<LibraryElement>> CreateLibraryElement(Item codeUnit, Func<LibraryElement, bool> filter, Func<LibraryElement, string> sortKey = null)
        {
            var key = sortKey ?? (x => x.NameIdentifier.Value);
            return new Lazy<ISelectorView<LibraryElement>>(() => CreateLibraryElement(filter,
                Comparer<LibraryElement>.Create((a, b) => string.Compare(key(a), key(b), StringComparison.OrdinalIgnoreCase))));
        }
    }
}
