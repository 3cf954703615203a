/*
 * Registers, as a definition for StructuredValueEditor, a data-grid rules generator that adds one
 * value column for the editor's controller. Sensitivity joins an editing-mode-changed event
 * subscription and a global lookup subscription into one disposable, so the given action runs when
 * either fires. Rules reads the controller from the editor's root value model and shows each row's
 * variable through a ValueView bound to that controller.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.ItemProperty;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Properties;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    internal static class StructuredValueEditorDebug
    {
        #region Common

        /// <summary>
        /// Combines subscription factories: given an action, it calls each part with it and wraps
        /// all returned handles in one CompoundDisposable, so disposing it ends every part.
        /// </summary>
        private static Func<Action, IDisposable> BuildEventCompoundEventSubscription(params Func<Action, IDisposable>[] parts)
        {
            return action => CompoundDisposable.Create(parts.Select(part => part(action)));
        }
        private static Func<Action, IDisposable> BuildEventSubscription<T>(EventDefinition<T> @event)
        {
            // The event payload is ignored; only the action runs.
            return action => @event.Subscribe(oo => action());
        }
        private static Func<Action, IDisposable> BuildLookupSubscription<T>(LookupBase lookup, string key)
        {
            // Runs the action on any change under the global lookup's "solution_items" key,
            // ignoring the data and args.
            return action => GlobalContext.LookupManager.GlobalLookup.Subscribe<T>("solution_items", (data, args) => action());
        }
        #endregion

        #region ValueEditorRules

        [ItemDefinition, Definition(typeof(StructuredValueEditor))]
        private static IDefinitionChunk m_ValueEditorRules = new EnumeratedSimpleDataGridRulesGenerator()
        {
            Sensitivity = (target, action) =>
            {
                // The combined factory is invoked at once with the action, and the returned
                // disposable ends both subscriptions.
                return BuildEventCompoundEventSubscription(
                    BuildEventSubscription(ApplicationModel.Definitions.Events.ApplicationEvents.EditingModeChangedEvent),
                    BuildLookupSubscription<Item>(GlobalContext.LookupManager.GlobalLookup, "solution_items")
                    )(action);

            },
            Rules = target =>
            {
                var editor = target as StructuredValueEditor;
                var controller = editor.RootValueModel.Owner.ControllerRef.Element;
                // With no controller element there is nothing to show values for, so the grid gets
                // no value column.
                if (controller == null)
                    return Array.Empty<SimpleDataGridColumnRules>();

                return new SimpleDataGridColumnRules[]
                {
                    new ResourceColumnDataGridRules("VariableBrowser_Value")
                    {
                        Priority = 800,
                        ComparisonKey = Tuple.Create(ItemProperties.IdProperty.Get(controller), "VariableBrowser_Value"),
                        HeaderGenerator = () => SH.Format(GT._("{0} Value"), ItemProperties.NameProperty.Get(controller)),
                        UseCellViewCache = true,
                        CellViewGenerator = (rowmodel, rowview) =>
                        {
                            // Each row model is cast to VariableModel, so rows of any other type
                            // throw here; views are cached because UseCellViewCache is set.
                            return new ValueView((RALROVO.SharkPLC.IDE.Definitions.CodeModel.VariableModel)rowmodel, controller);
                        }
                    },
                };
            }
        };
        #endregion
    }
}
