/*
 * Declares the context-menu parts for refactoring. These are a Refactor folder, dynamic Rename,
 * Change Definition and Remove Definition items under it, a rule that also shows the folder in the
 * variable browser, and a Make Initial Value item in the specific section. Each dynamic item is
 * rebuilt when its lambda runs. The lambda reads the global lookup's "IContext" entry and passes
 * the DeferredReference objects found there as the command's targets. Visibility comes from the
 * predicates in RefactorMenuPredicates, combined with | and &.
 */
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using static RALROVO.Core.Gettext.GT;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
	/// <summary>
	/// Holds only static readonly menu definitions, so the only code that runs here is the field
	/// initializers and the lambdas of the dynamic items.
	/// </summary>
	internal static class RefactorMenu
	{
		static readonly MenuPartDefinition[] m_EmptyDefinitions = new MenuPartDefinition[] { };


        /// <summary>
		/// Context menu lables for - Refactor
		/// </summary>
		[Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_Refactor_MenuFolder =
            MenuPart.Define
            (
                RefactorMenuPaths.CM_Refactor,
                _("Refactor"),
                string.Empty,
                icon: null,
                compound: true,
                expanded: true,
                visibilityPredicates: new MenuEnumerablePredicate[]
                {
                    RefactorMenuPredicates.PredicateDeferredReference | RefactorMenuPredicates.PredicateCodeUnitDocument,
                }
            );

        /// <summary>
        /// Context menu labels for - Subitems of Refactor
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_Refactor_Rename_MenuDynamicItem =
            MenuPart.Define(
                () =>
                {
                    // The cast assumes the "IContext" lookup entry is an IEnumerable<object>.
                    // OfType keeps only DeferredReference objects, so when none are present the
                    // command receives an empty array. The folder shows for a deferred reference
                    // or a code-unit document, while this item needs a deferred reference.
                    return new MenuPartDefinition[]
                    {
                        MenuPart.Define(
                            MenuPath.Create(RefactorMenuPaths.CM_Refactor, new[] { "1 Rename" }),
                            ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup
                            [
                                "IContext"
                            ])
                            .OfType<DeferredReference>()
                            .ToArray(),
                            RefactorCommands.Rename,
                            _("Rename")
                        ),
                    };
                },
                RefactorMenuPredicates.PredicateDeferredReference
            );

        /// <summary>
        /// Context menu labels for - Subitems of Refactor
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_Refactor_ChangeDefinition_MenuDynamicItem =
            MenuPart.Define(
                () =>
                {
                    // Built the same way as Rename, but it is gated by PredicateGlobalVariable. It
                    // therefore shows only when every deferred reference in the contexts points to
                    // a global Variable.
                    return new MenuPartDefinition[]
                    {
                        MenuPart.Define(
                            MenuPath.Create(RefactorMenuPaths.CM_Refactor, new[] { "4 Change Definition" }),
                            ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup
                            [
                                "IContext"
                            ])
                            .OfType<DeferredReference>()
                            .ToArray(),
                            RefactorCommands.ChangeDefinition,
                            _("Change Definition")
                        ),
                    };
                },
                RefactorMenuPredicates.PredicateGlobalVariable
            );

        /// <summary>
        /// Removes a global definition through RefactorCommands.RemoveGlobal. It uses the same
        /// visibility rule as Change Definition, and its path segment uses the same "4 " prefix.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_Refactor_RemoveDefinition_MenuDynamicItem =
            MenuPart.Define(
                () =>
                {
                    // The target array is collected from the "IContext" lookup exactly as for the
                    // other dynamic items.
                    return new MenuPartDefinition[]
                    {
                        MenuPart.Define(
                            MenuPath.Create(RefactorMenuPaths.CM_Refactor, new[] { "4 Remove Definition" }),
                            ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup
                            [
                                "IContext"
                            ])
                            .OfType<DeferredReference>()
                            .ToArray(),
                            RefactorCommands.RemoveGlobal,
                            _("Remove Definition")
                        )
                    };
                },
                RefactorMenuPredicates.PredicateGlobalVariable
            );

        /// <summary>
        /// Shows the Refactor folder for variables in the variable browser
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_Refactor_ModifyShowMenuFolder =
            MenuPart.ModifyShow
            (
                RefactorMenuPaths.CM_Refactor,
                RefactorMenuPredicates.PredicateVariable & RefactorMenuPredicates.PredicateVariableBrowser
            );

        /// <summary>
        /// Passes null as the arguments, so no targets are attached here. The first predicate needs
        /// a context that is a VariableModel with a null or empty FieldPath and at least one
        /// non-null entry in its GetParentsAndSelf chain. The second needs a VariableBrowser in the
        /// contexts. The two Any checks are independent, so different context objects can satisfy
        /// them.
        /// </summary>
        [Menu(MenuType = MenuType.ContextMenu)]
        static readonly MenuPartDefinition m_Context_MakeInitialValueMenuItem =
            MenuPart.Define(
            MenuPath.Create(BaseMenuPaths.CM_Specific, new[] { "04 MakeInitialValue" }),
            null,
            RefactorCommands.MakeInitialValue,
            _("Make Initial Value"),
            PredicateSources.Contexts.Any(x => x is VariableModel && string.IsNullOrEmpty((x as VariableModel).FieldPath) && VariableModel.GetParentsAndSelf(x as VariableModel).ToArray().Any(p => p != null))
            & PredicateSources.Contexts.Any(x => x is Views.VariableBrowser.VariableBrowser));
    }
}
