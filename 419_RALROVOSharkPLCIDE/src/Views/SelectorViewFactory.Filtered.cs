using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// (written from its callers in 424 and 332: the type and variable selectors of the import tools and
    /// the data-point dialogs): a selector over what the type manager knows (types, variables, callables) that pass
    /// the caller's filter, in the caller's order; and one over the variable manager's variables that pass a filter.
    /// </summary>
    public static partial class SelectorViewFactory
    {
        public static ISelectorView<LibraryElement> CreateLibraryElement(Func<LibraryElement, bool> filter, IComparer<LibraryElement> comparer)
        {
            var manager = TypeManager.Current;
            return new SelectorView<LibraryElement>(x => x.NameIdentifier.Value)
            {
                ItemsSource = manager.Types.Cast<LibraryElement>().Concat(manager.Variables).Concat(manager.Calls)
                    .Where(filter).OrderBy(x => x, comparer).ToArray()
            };
        }

        public static ISelectorView<VariableModel> CreateVariableModel(Func<VariableModel, bool> filter)
        {
            return new SelectorView<VariableModel>(x => x.FullPath)
            {
                ItemsSource = VariableManager.Current.Children.OfType<VariableModel>().Where(filter).ToArray()
            };
        }
    }
}
