using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Views.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// (written from its callers in 419: the task, mapping and data-point editors, the add-watch dialog): the
    /// selectors the editors offer, each a new selector over what the type manager knows (its variables and callables)
    /// or over the solution's controllers, matched by name.
    /// </summary>
    public static partial class SelectorViewFactory
    {
        /// <summary>Every variable the type manager knows (a data-triggered task's variables).</summary>
        public static ISelectorView<LibraryElementView> VariableViewSelector => LibraryElementViewSelector(() => TypeManager.Current.Variables);

        /// <summary>The global variables.</summary>
        public static ISelectorView<LibraryElementView> GlobalVariableViewSelector
            => LibraryElementViewSelector(() => TypeManager.Current.Variables.OfType<Variable>().Where(v => v.VarKind == Variable.Kind.Global));

        /// <summary>The BOOL variables (the other task triggers).</summary>
        public static ISelectorView<LibraryElementView> BoolVariableViewSelector
            => LibraryElementViewSelector(() => TypeManager.Current.Variables.OfType<Variable>().Where(v => v.Type?.GetTypeBaseType() == ElementaryType.Bool));

        /// <summary>The programs (a task's programs to run).</summary>
        public static ISelectorView<LibraryElementView> ProgramViewSelector => LibraryElementViewSelector(() => TypeManager.Current.Calls.OfType<Program>());

        /// <summary>The solution's controllers.</summary>
        public static ISelectorView<Item> ControllerSelector => new ItemSelectorView(x => x.IsItem("controller"));

        /// <summary>The controllers, as views (a history probe's controller, 330).</summary>
        public static ISelectorView<SolutionModel.ItemView> ControllerViewSelector => ControllerSelector.ToViewSelector().Value;

        /// <summary>The controllers and data sources, as views (an SSCP device's source, 424).</summary>
        public static ISelectorView<SolutionModel.ItemView> ControllerAndDataSourceViewSelector
            => new ItemSelectorView(x => x.IsAnyItemOf("controller", "dataSource")).ToViewSelector().Value;

        private static ISelectorView<LibraryElementView> LibraryElementViewSelector(Func<IEnumerable<LibraryElement>> elements)
        {
            return new SelectorView<LibraryElement>(x => x.NameIdentifier.Value) { ItemsSource = elements().ToArray() }.ToViewSelector().Value;
        }
    }
}
