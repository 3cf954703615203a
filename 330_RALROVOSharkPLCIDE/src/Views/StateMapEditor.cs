using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// The state map editor.
    /// </summary>
    public class StateMapEditor : ViewModelBase, ILocallyCommandable
    {
        /// <summary>
        /// The m_ state map, holds the whole state map list
        /// </summary>
        private StateMapItemEditor[] m_StateMap;
        /// <summary>
        /// The m_ selected property.
        /// </summary>
        private PropertyDefinitionBase m_SelectedProperty;
        /// <summary>
        /// The m_ hint message.
        /// </summary>
        private string m_HintMessage;

        /// <summary>
        /// Gets the state map list as an array.
        /// </summary>
        public StateMapItemEditor[] StateMap
        {
            get { return this.m_StateMap; }
            // The setter is private, so only the constructor and the commands replace the rows.
            // Each time it raises a change notification for StateMap.
            private set { this.DoPropertyChange(ref this.m_StateMap, "StateMap", value); }
        }

        /// <summary>
        /// Gets or sets the selected property.
        /// </summary>
        public PropertyDefinitionBase SelectedProperty
        {
            get { return this.m_SelectedProperty; }
            set { this.DoPropertyChange(ref this.m_SelectedProperty, "SelectedProperty", value); }
        }

        /// <summary>
        /// Gets or sets the hint message.
        /// </summary>
        public string HintMessage
        {
            get { return this.m_HintMessage; }
            set { this.DoPropertyChange(ref this.m_HintMessage, "HintMessage", value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMapEditor"/> class.
        /// </summary>
        /// <param name="targets">
        /// The targets.
        /// </param>
        private StateMapEditor(object[] targets)
        {
            // The row editors are a snapshot of the targets' state maps at this moment. Later
            // changes only show up through the rebuilds in the two commands.
            this.StateMap = StateMapItemEditor.CreateEditors(targets);

            this.CommandList.AddRange(new[] {
                    new RoutedCommandModel<object>(
                        HistoryCommands.AddStateToMap,
                        x =>
                        {
                            // Every target gets one new entry at the end of its list with value 0
                            // and empty text. This keeps the row positions of all targets lined up
                            // for CreateEditors.
                            foreach (var t in targets)
                            {
                                var stateMap = VariableProbeProperties.StateMapProperty.Get(t);
                                var stateList = new List<VariableProbeStateMap>();

                                // The current array is copied into a new list and a new array is
                                // written back. The stored array is never changed in place, so the
                                // property setter always receives a new value.
                                stateList.AddRange(stateMap);
                                stateList.Add(new VariableProbeStateMap() { Value = 0, StateText = String.Empty });
                                VariableProbeProperties.StateMapProperty.Set(t, stateList.ToArray());
                            }

                            // The rows are rebuilt from the stored maps after every change, since
                            // the row groups depend on each target's positions. Any row editor
                            // made before this call is discarded.
                            this.StateMap = StateMapItemEditor.CreateEditors(targets);
                        },
                        x =>
                        {
                            return true;
                        }),

                    new RoutedCommandModel<object>(
                        HistoryCommands.DelStateFromMap,
                        x =>
                        {
                            // The selected row carries the entries of every target at that
                            // position. Each target's list is searched for all of them, so only
                            // entries held by that target are removed and the others do not match.
                            var rowEntries = (x as StateMapItemEditor).Targets.Select(t => t);
                            foreach (var target in targets)
                            {
                                var stateMap = VariableProbeProperties.StateMapProperty.Get(target);
                                var stateList = new List<VariableProbeStateMap>();

                                stateList.AddRange(stateMap);
                                foreach (var entry in rowEntries)
                                {
                                    // Contains and Remove compare entries with the type's own
                                    // equality. Only the first matching entry is removed from each
                                    // list.
                                    if (stateList.Contains(entry))
                                    {
                                        stateList.Remove(entry);
                                    }
                                }
                                VariableProbeProperties.StateMapProperty.Set(target, stateList.ToArray());
                            }                            
                            this.StateMap = StateMapItemEditor.CreateEditors(targets);
                        },
                        x =>
                        {
                            // Deletion is only enabled when the command parameter is a row editor,
                            // so the cast above never yields null while the command can run.
                            return x is StateMapItemEditor;
                        })
                });            
        }

        /// <summary>
        /// The build editor.
        /// </summary>
        /// <param name="possibleMultiTarget">
        /// The possible multi target.
        /// </param>
        /// <returns>
        /// The <see cref="StateMapEditor"/>.
        /// </returns>
        public static StateMapEditor BuildEditor(object possibleMultiTarget)
        {
            // The unwrapped target is cast straight to an object array, so a single target must
            // already come back as an array from UnwrapTarget.
            return new StateMapEditor((object[])SimplePropertyGrid.UnwrapTarget(possibleMultiTarget));
        }
    }

    /// <summary>
    /// The editor of one state map row, holding properties to display inside the property grid,
    /// based on the shared state map entries of all targets
    /// </summary>
    public class StateMapItemEditor : ModelViewModel<VariableProbeMetadata>
    {
        /// <summary>
        /// The m_ value.
        /// </summary>
        private Lazy<IViewModel> m_Value;
        /// <summary>
        /// The m_ state text.
        /// </summary>
        private Lazy<IViewModel> m_StateText;

        /// <summary>
        /// Gets or sets the targets.
        /// </summary>
        public VariableProbeStateMap[] Targets { get; set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public IViewModel Value
        {
            get { return this.m_Value.Value; }
        }        

        /// <summary>
        /// Gets the state text.
        /// </summary>
        public IViewModel StateText
        {
            get { return this.m_StateText.Value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMapItemEditor"/> class.
        /// </summary>
        private StateMapItemEditor() : base("", (VariableProbeMetadata)null)
        {
            // Both fields are created on first read of Value or StateText, so Targets must already
            // be set by then. CreateEditors sets it in the object initializer, right after the
            // constructor returns and before any binding reads it.
            this.m_Value =
            new Lazy<IViewModel>(
                () =>
                    SimplePropertyGrid.GenerateSingle<object, VariableProbeStateMap, ulong>(null,
                        Targets,
                        "value",
                        x => x.Value,
                        (x, value) => x.Value = value,
                        0ul,
                        PropertyFlags.IsProperty | PropertyFlags.IsDataPointAdapting | PropertyFlags.IsEditable,
                        new CommonWrappingRules<object>(),
                        new SimplePropertyGridRules<ulong>() { View = new EditablePropertyViewWrapper<ulong>(new SimplePropertyView<ulong>(null, null)) }));

            this.m_StateText =
            new Lazy<IViewModel>(
                () =>
                    SimplePropertyGrid.GenerateSingle<object, VariableProbeStateMap, string>(null,
                        Targets,
                        "value",
                        x => x.StateText,
                        (x, value) => x.StateText = value,
                        String.Empty,
                        PropertyFlags.IsProperty | PropertyFlags.IsDataPointAdapting | PropertyFlags.IsEditable,
                        new CommonWrappingRules<object>(),
                        new SimplePropertyGridRules<string>() { View = new EditablePropertyViewWrapper<string>(new SimplePropertyView<string>(null, null)) }));
        }

        /// <summary>
        /// Raises the property change when the wrapped element changed.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            // Change notifications from the wrapped item are passed on under the same property
            // name.
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Creates editors.
        /// </summary>
        /// <param name="targets">
        /// The targets.
        /// </param>
        /// <returns></returns>
        public static StateMapItemEditor[] CreateEditors(object[] targets)
        {
            // Builds one row editor per row position, not per distinct entry. Row k groups the
            // k-th entry of every target, so with three targets holding 2, 4 and 3 entries there
            // are 4 rows, and row 3 (index 3) holds only the second target's entry. Editing a row
            // writes through to every entry in its group.
            return
                targets.SelectMany(t => ((VariableProbeStateMap[])VariableProbeProperties.StateMapProperty.Get(t)).Select((o, i) => new { prop = o, k = i }))
                    .GroupBy(a => a.k, a => a.prop)
                    .Select(s => s.ToArray())
                    .Select(props => new StateMapItemEditor() { Targets = props })
                    .ToArray();
        }
    }
}
