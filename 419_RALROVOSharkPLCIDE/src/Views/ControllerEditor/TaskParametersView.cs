/*
 * Provides editor view models for task parameters, one per task kind, each wrapping the model
 * object it edits. The cyclic view mirrors the model's period into an editable TimeSpanValue and
 * back. The event view exposes the trigger condition and a variable list whose selector depends on
 * that condition. Its Open command edits the list in a dialog and commits or discards the changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

using Ext = RALROVO.Core.Extensions;


namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    public class TaskParametersView : ModelViewModel<TaskParameters>
    {
        public TaskParametersView(TaskParameters parameters)
            : base("default", parameters)
        {
        }
    }

    public class TaskCyclicParametersView : TaskParametersView
    {
        public TimeSpanValue Period { get; set; }

        public TaskCyclicParametersView(TaskCyclicParameters parameters)
            : base(parameters)
        {
            Period = new TimeSpanValue(parameters.Period);

            // These two handlers keep Period and the model in step: a model change updates the
            // edit value, and an edit to its TimeSpan writes back to the model.
            parameters.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(TaskCyclicParameters.Period))
                    Period.TimeSpan = parameters.Period;
            };

            Period.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(TimeSpanValue.TimeSpan))
                    parameters.Period = Period.TimeSpan.Value;
            };
        }
    }

    public class TaskEventParametersView
        : TaskParametersView
        , ILocallyCommandable
    {
        public StringListView<LibraryElementView, LibraryElementView> VariableList { get; private set; }

        public SharkPLC.ExecutableImage.EventTaskTriggerCondition TriggerCondition
        {
            get { return ((TaskEventParameters)WrappedItem).TriggerCondition; }
            set
            {
                TaskEventParameters parameters = (TaskEventParameters)WrappedItem;
                // Equal values do nothing. This also stops re-entry if setting the model raises
                // PropertyChanged and the constructor's handler calls this setter again with the
                // same value.
                if (parameters.TriggerCondition != value)
                {
                    parameters.TriggerCondition = value;
                    // A new condition replaces the list: ChangedByCommunication allows any variable, every other
                    // condition only boolean ones. The old list view and its uncommitted edits are
                    // thrown away.
                    VariableList =
                        StringListViewFactory.CreateLibraryStringListView(
                            value == SharkPLC.ExecutableImage.EventTaskTriggerCondition.ChangedByCommunication ? 
                                    SelectorViewFactory.VariableViewSelector : SelectorViewFactory.BoolVariableViewSelector,
                            () => 
                                parameters.Variables = 
                                    VariableList.Children
                                        .Select(pou => pou.WrappedItem.WrappedItem)
                                        .ToList(),
                            () => parameters.Variables);
                }
            }
        }

        /// <summary>
        /// All defined trigger conditions, ordered by their underlying value.
        /// </summary>
        public Array TriggerConditions
        {
            get { return Enum.GetValues(typeof(SharkPLC.ExecutableImage.EventTaskTriggerCondition)); }
        }

        public TaskEventParametersView(TaskEventParameters parameters)
            : base(parameters)
        {
			// The Open command edits VariableList in a dialog. Accepting calls CommitChanges and
			// notifies bindings of VariableList, while cancelling discards the edits. The command
			// can always execute.
			CommandList.AddRange(
				new RoutedCommandModel<object>(
					ApplicationModel.Definitions.Commands.BaseCommands.Open,
					x =>
                    {
                        DialogLogicExtension.Show(
                            new StringListViewDialog(VariableList),
                            GT._("Edit"),
                            result =>
                            {
                                VariableList.CommitChanges();
                                RaisePropertyChanged(nameof(VariableList));
                            },
                            () => VariableList.DiscardChanges());
                    },
					x => true
				)
			);

            // Goes through the setter, which returns without effect here because the model already
            // holds this condition. That is why the list is built explicitly below.
            TriggerCondition = parameters.TriggerCondition;
            // Built as in the setter. The first delegate replaces parameters.Variables with the
            // children's references as a new list, and the second supplies the stored variables as
            // the starting content.
            VariableList =
                StringListViewFactory.CreateLibraryStringListView(
                    TriggerCondition == SharkPLC.ExecutableImage.EventTaskTriggerCondition.ChangedByCommunication ?
                        SelectorViewFactory.VariableViewSelector : SelectorViewFactory.BoolVariableViewSelector,
                    () =>
                        parameters.Variables =
                            VariableList.Children
                                .Select(pou => pou.WrappedItem.WrappedItem)
                                .ToList(),
                    () => parameters.Variables);

            parameters.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(TaskEventParameters.TriggerCondition))
                    TriggerCondition = parameters.TriggerCondition;
            };
        }
    }
}
