/*
 * Supplies the three Modbus columns of the instance editor grid for the platform key
 * "modbuscommissioning": function, endianness and starting element. Each column is editable only
 * while the target supports editing and the default editing mode is current, and each is tied to
 * the editing-mode-changed event through its Sensitivity. Cells get a Modbus editor only for rows
 * whose view is an InstanceView wrapping a root node; all other rows show an undefined value.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.Definitions;
using System;
using RALROVO.ApplicationModel;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Platforms;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.DeployPlatforms
{
    #region [ Generators ]
    /// <summary>
    /// The registry maps this key to this generator; if another generator claimed the same key, the
    /// registry would throw.
    /// </summary>
    [PlatformSpecificGenerator("modbuscommissioning")]
    internal sealed class ModbusDataGridRulesGenerator : IPlatformDataGridRulesGenerator
    {
        public IEnumerable<SimpleDataGridColumnRules> Generate(InstanceEditorView target)
        {
            // Each call builds a new array, and new lambdas that capture target.
            return new SimpleDataGridColumnRules[]
            {
                // FUNCTION
                new ResourceColumnDataGridRules(FunctionKey)
                {
                    Priority = 300,
                    ComparisonKey = FunctionKey,
                    HeaderGenerator = () => GT._("Function"),
                    WriteabilityPredicate = () => target.SupportsEditing && EditingModes.Default.IsCurrent(),
                    UseCellViewCache = true,
                    CellViewGenerator = (dataModel, _) =>
                    {
                        // The second lambda argument is the row's view. Rows that are not instance
                        // views, or not root nodes, get the shared undefined view instead of an
                        // editor.
                        if (!IsRootInstanceView(_, out InstanceView instance))
                            return UndefinedValueView.Instance;

                        // Cell views are cached, and the editor keeps its subscriptions on the
                        // instance until it is disposed.
                        return new FunctionEditor(instance);
                    },
                    Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent),
                },

                // ENDIANNESS
                new ResourceColumnDataGridRules(EndiannessKey)
                {
                    Priority = 400,
                    ComparisonKey = EndiannessKey,
                    HeaderGenerator = () => GT._("Endianness"),
                    WriteabilityPredicate = () => target.SupportsEditing && EditingModes.Default.IsCurrent(),
                    UseCellViewCache = true,
                    CellViewGenerator = (dataModel, _) =>
                    {
                        if (!IsRootInstanceView(_, out InstanceView instance))
                            return UndefinedValueView.Instance;

                        return new EndiannessEditor(instance);
                    },
                    Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent),
                },

                // STARTING ELEMENT
                new ResourceColumnDataGridRules(StartingElementKey)
                {
                    Priority = 500,
                    ComparisonKey = StartingElementKey,
                    HeaderGenerator = () => GT._("Starting Element"),
                    WriteabilityPredicate = () => target.SupportsEditing && EditingModes.Default.IsCurrent(),
                    UseCellViewCache = true,
                    CellViewGenerator = (dataModel, _) =>
                    {
                        if (!IsRootInstanceView(_, out InstanceView instance))
                            return UndefinedValueView.Instance;

                        return new StartingElementEditor(instance);
                    },
                    Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent),
                },
            };
        }

        /// <summary>
        /// True only for an InstanceView whose wrapped item exists and is a root node; a null
        /// WrappedItem does not compare equal to true, so it fails.
        /// </summary>
        private static bool IsRootInstanceView(object view, out InstanceView instance)
        {
            if(view is InstanceView v && v.WrappedItem?.IsRootNode == true)
            {
                instance = v;
                return true;
            }

            instance = null;
            return false;
        }
        /// <summary>
        /// Adapts an application event to the Func&lt;Action, IDisposable&gt; shape of Sensitivity.
        /// The given action runs on every event, the event payload is discarded, and the returned
        /// object is whatever Subscribe returns.
        /// </summary>
        private static Func<Action, IDisposable> BuildEventSubscription<T>(EventDefinition<T> @event)
        {
            return action => @event.Subscribe(_ => action());
        }

        /// <summary>
        /// These keys serve both as resource column identifiers and as comparison keys.
        /// </summary>
        private const string FunctionKey = "InstanceEditorColumn_Modbus_Function";
        private const string StartingElementKey = "InstanceEditorColumn_Modbus_StartingElement";
        private const string EndiannessKey = "InstanceEditorColumn_Modbus_Endianness";
    }
    #endregion
}
