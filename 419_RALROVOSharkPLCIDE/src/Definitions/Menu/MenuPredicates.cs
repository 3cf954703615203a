/*
 * Builds a fixed set of named menu predicates over the current context items, from
 * PredicateSources.Contexts combined with item tests such as IsItem, Extends and Implements. Most
 * entries pair NotEmpty with an Any or All test, and a few are built from earlier entries with the
 * &, | and ! operators. Because these are static readonly fields, their initializers run in
 * declaration order, so an entry may only reference entries declared above it.
 */
using System;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.Console;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
    public static class MenuPredicates
    {
        #region Model items

        /// <summary>
        /// The base entries follow one pattern: NotEmpty combined with Any holds when at least one
        /// context item passes the test, whatever the other items are.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnySolution
            = PredicateSources.Contexts.NotEmpty() & PredicateSources.Contexts.Any(IsItem.Solution);

        public static readonly MenuEnumerablePredicate AnyProject = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Project);

        public static readonly MenuEnumerablePredicate AnyDirectory = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Directory);

        /// <summary>
        /// Built from two entries declared above it. Moving this line above them would read those
        /// fields before they are initialized, leaving null operands.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyProjectOrDirectory = AnyProject | AnyDirectory;

        public static readonly MenuEnumerablePredicate AnyCodeUnit = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.CodeUnit);

        public static readonly MenuEnumerablePredicate AnyController = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Controller);

        /// <summary>
        /// All entries need every context item to be a controller. NotEmpty keeps an empty context
        /// from passing, since an all-test over no items is true in the usual sense.
        /// </summary>
        public static readonly MenuEnumerablePredicate AllController = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(IsItem.Controller);

        public static readonly MenuEnumerablePredicate AnyTerminal = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Terminal);

        public static readonly MenuEnumerablePredicate AllTerminal = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(IsItem.Terminal);

        public static readonly MenuEnumerablePredicate AnyTerminalChannel = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.TerminalChannel);

        public static readonly MenuEnumerablePredicate AnyDeploy = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Deploy);

        public static readonly MenuEnumerablePredicate AnySavedVariablnorvaTia = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.SavedVariablnorvaTia);

        public static readonly MenuEnumerablePredicate AnySavedVariablesCollection = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.SavedVariablesCollection);

        public static readonly MenuEnumerablePredicate AnyConfiguration = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Configuration);

        public static readonly MenuEnumerablePredicate AnyChannel = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Channel);

        /// <summary>
        /// IsGeneric splits device items into the user entry and the library entry below. A device
        /// whose role is Attribute matches neither entry, whatever IsGeneric says.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyUserDevice = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.OfType("device") & (x =>
                                                                    !DeviceProperties.IsGeneric.Get(x)
                                                                    && DeviceProperties.DeviceRoleProperty.Get(x) !=
                                                                    DeviceRole.Attribute));

        public static readonly MenuEnumerablePredicate AnyLibraryDevice = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.OfType("device") & (x =>
                                                                    DeviceProperties.IsGeneric.Get(x) &&
                                                                    DeviceProperties.DeviceRoleProperty.Get(x) !=
                                                                    DeviceRole.Attribute));

        /// <summary>
        /// Hardware means any one of five item kinds. DataPoint counts here but is excluded again
        /// in AnyOpenEditorItem.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyHardware = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(IsItem.Controller | IsItem.Device | IsItem.Channel | IsItem.DataPoint
                                       | IsItem.Terminal);

        /// <summary>
        /// C# precedence makes this (AnyHardware &amp; !Any(...)) | Any(CodeUnit). For example, a
        /// controller plus a data point fails the first branch because a data point is present, so
        /// with no code unit the result is false. A lone code unit passes through the second
        /// branch.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyOpenEditorItem = AnyHardware
            & !PredicateSources.Contexts.Any(IsItem.Configuration | IsItem.CodeUnit | IsItem.DataPoint | IsItem.Group)
            | PredicateSources.Contexts.Any(IsItem.CodeUnit);

        /// <summary>
        /// Holds when any item is hardware, a configuration, a code unit or a directory. This is
        /// wider than AnyOpenEditorItem: a directory alone, for example, satisfies it.
        /// </summary>
        public static readonly MenuEnumerablePredicate HideAtBuild = AnyHardware | PredicateSources.Contexts
                .Any(IsItem.Configuration | IsItem.CodeUnit | IsItem.Directory);

        #endregion

        #region Views

        /// <summary>
        /// View entries test items by type through Extends&lt;T&gt; and Implements&lt;T&gt; instead
        /// of the IsItem kinds used above.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyPropertyGrid = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<PropertyView>.All);

        public static readonly MenuEnumerablePredicate AnyDialog = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Implements<IDialogLogic>.All);

        /// <summary>
        /// Every item must be a SolutionDocument, while AnySolutionDocument below needs only one.
        /// </summary>
        public static readonly MenuEnumerablePredicate AllSolutionDocuments = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(Extends<SolutionDocument>.All);

        public static readonly MenuEnumerablePredicate AnySolutionDocument = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<SolutionDocument>.All);

        public static readonly MenuEnumerablePredicate AnyVariableModel = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<VariableModel>.All);

        public static readonly MenuEnumerablePredicate AnyVariableBrowser = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<VariableBrowser>.All);

        public static readonly MenuEnumerablePredicate AnyWatch = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<Watch>.All);

        /// <summary>
        /// Each part is tested against the whole context, so the two parts may be met by different
        /// items. A context holding one VariableModel and one separate VariableBrowser passes.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyVariableModelAndVariableBrowser
            = AnyVariableModel & AnyVariableBrowser;

        /// <summary>
        /// Where narrows the context to VariableModel items before IsSingle is applied, so other
        /// kinds of items in the context do not change the count.
        /// </summary>
        public static readonly MenuEnumerablePredicate SingleVariableModel = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Where(Extends<VariableModel>.All).IsSingle();

        /// <summary>
        /// Every item must be a ResultsView. A context that mixes a ResultsView with any other item
        /// fails.
        /// </summary>
        public static readonly MenuEnumerablePredicate AllResultsView = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.All(Extends<ResultsView>.All);

        public static readonly MenuEnumerablePredicate AnyExecutableProjectsView = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<ExecutableProjectsView>.All);

        public static readonly MenuEnumerablePredicate AnyLibraryProjectsView = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<LibraryProjectsView>.All);

        public static readonly MenuEnumerablePredicate AnyProjectReferencesView = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<ProjectReferencesView>.All);

        /// <summary>
        /// Matches when at least one context item is a ModuleReference, following the same
        /// NotEmpty-and-Any pattern as the other view entries.
        /// </summary>
        public static readonly MenuEnumerablePredicate AnyModuleReference = PredicateSources.Contexts.NotEmpty()
            & PredicateSources.Contexts.Any(Extends<ModuleReference>.All);

        #endregion
    }
}
