/*
 * Declares two routed commands for string list views and builds a StringListView for library
 * elements. The commands are published with [Export] so other components can import them. The
 * factory uses LibraryElementView as both the item type and the suggestion type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    public static class StringListViewCommands
    {
        /// <summary>
        /// BaseCommands is passed as the command's owner type.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddItem = new RoutedCommand("RALROVO.SharkPLC.IDE.Views.StringListView.AddItem", typeof(BaseCommands));

        [Export]
        public static readonly RoutedCommand Delete = new RoutedCommand("RALROVO.SharkPLC.IDE.Views.StringListView.Delete", typeof(BaseCommands));
    }

    public static class StringListViewFactory
    {
        /// <summary>
        /// Two of the lambdas pass views through unchanged, and one shows FullNamePlain as the
        /// text. Another rebuilds a view from a reference created from the given view. The last one
        /// calls originalValueProvider each time it runs and wraps every reference in a new
        /// LibraryElementView, returning an array.
        /// </summary>
        public static StringListView<LibraryElementView, LibraryElementView> CreateLibraryStringListView(ISelectorView<LibraryElementView> suggestions, Action commitChange, Func<IEnumerable<LibraryElementReference>> originalValueProvider)
        {
            return new StringListView<LibraryElementView, LibraryElementView>(suggestions,
                le => le,
                lev => lev,
                le => le.FullNamePlain,
                lev => new LibraryElementView(LibraryElementReference.Create(lev)),
                commitChange,
                () => originalValueProvider().Select(x => new LibraryElementView(x)).ToArray());
        }
    }
}
