using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public class AlarmPointGadgetView : StateMappedGadgetViewBase<StateEvaluatorBase>, ILinkedVariables
    {
        #region Fields

        protected SetValueAction<string> m_Part_MemoryAcknowledgedState_ResetAction;
        protected SetValueAction<string> m_Part_MemoryState_ResetAction;
        protected SetValueAction<string> m_Part_ActiveState_AcknowledgeAction;

        protected LinkedVariable m_AlarmPointLinkedVariable;
        protected LinkedVariable m_AlarmPointStateLinkedVariable;

        #endregion

        #region Construction

        public AlarmPointGadgetView(object parent)
            : this(new GadgetBase("alarmpoint"), parent)
        {
        }

        public AlarmPointGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
        }

        protected override void InitializeView()
        {
            base.InitializeView();

            m_Part_LayoutPanel.GadgetName = "alarmpoint";

            m_Part_ActiveState_AcknowledgeAction = CreateSetValueAction();
            (m_Part_ActiveState_AcknowledgeAction as OnEventAction).Event = "onLeftDown";
            // The confirmation text is read once here and refreshed in
            // OnWrappedItemPropertyChanged when the property changes.
            m_Part_ActiveState_AcknowledgeAction.ConfirmationMessage = GadgetProperties.ConfirmAlarmAcknowledgeProperty.Get(WrappedItem);
            // A left click on the active state writes "ack" to the alarm point variable; both
            // reset actions write "rst".
            m_Part_ActiveState_AcknowledgeAction.Value = "ack";

            m_Part_MemoryAcknowledgedState_ResetAction = CreateSetValueAction();
            (m_Part_MemoryAcknowledgedState_ResetAction as OnEventAction).Event = "onLeftDown";
            // Both reset actions share the reset confirmation property, so one setting governs
            // both remembered states.
            m_Part_MemoryAcknowledgedState_ResetAction.ConfirmationMessage = GadgetProperties.ConfirmAlarmResetProperty.Get(WrappedItem);
            m_Part_MemoryAcknowledgedState_ResetAction.Value = "rst";

            m_Part_MemoryState_ResetAction = CreateSetValueAction();
            (m_Part_MemoryState_ResetAction as OnEventAction).Event = "onLeftDown";
            m_Part_MemoryState_ResetAction.ConfirmationMessage = GadgetProperties.ConfirmAlarmResetProperty.Get(WrappedItem);
            m_Part_MemoryState_ResetAction.Value = "rst";

            // The variables and mappings are read after the actions exist, because later updates
            // assume the action fields are set.
            UpdateAlarmPointVariable();
            UpdateAlarmPointStateVariable();
            UpdateLocalStateMappings();

            // The layout panel is assigned as the view only after its actions and mappings are
            // prepared.
            View = m_Part_LayoutPanel;
        }

        #endregion

        #region IHmiDataWrapper implementation

        public override HmiElement GetHmiData()
        {
            if (m_AlarmPointLinkedVariable != null)
            {
                // Action targets are resolved here rather than when the variable changes, so the
                // exported element always carries the current link; with no link they are cleared
                // to null.
                m_Part_ActiveState_AcknowledgeAction.VariableReference = m_AlarmPointLinkedVariable.Uri;
                m_Part_MemoryAcknowledgedState_ResetAction.VariableReference = m_AlarmPointLinkedVariable.Uri;
                m_Part_MemoryState_ResetAction.VariableReference = m_AlarmPointLinkedVariable.Uri;
            }
            else
            {
                m_Part_ActiveState_AcknowledgeAction.VariableReference = null;
                m_Part_MemoryAcknowledgedState_ResetAction.VariableReference = null;
                m_Part_MemoryState_ResetAction.VariableReference = null;
            }

            if (m_AlarmPointStateLinkedVariable != null)
            {
                m_Part_StateEvaluator.VariableReference = m_AlarmPointStateLinkedVariable.Uri;
                // The metadata entry is always written, with a null Uri when no state variable is
                // linked.
                m_Part_LayoutPanel.AddMetadata<Uri>("alarmStatus", m_AlarmPointStateLinkedVariable.Uri);
            }
            else
            {
                m_Part_StateEvaluator.VariableReference = null;
                m_Part_LayoutPanel.AddMetadata<Uri>("alarmStatus", null);
            }

            // The layout panel's wrapped item is the exported element, so the action and evaluator
            // references set above travel with it.
            return m_Part_LayoutPanel.WrappedItem;
        }

        #endregion

        #region StateSelectorViewBase implementation

        protected override StateEvaluatorBase CreateStateEvaluator()
        {
            // With no mappings yet, the default state is the one for an integer equal to 0.
            if (m_LocalStateMappings == null)
            {
                return new IntStateEvaluator
                {
                    DefaultState = StateMappingHelper.GetStateId(new HmiGraphicStateMapping
                    {
                        MappingType = StateMappingType.IsEquals,
                        Value = 0
                    }, Compiler.STLib.ElementaryType.Int, false)
                };
            }

            return new IntStateEvaluator
            {
                DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), Compiler.STLib.ElementaryType.Int, false)
            };
        }

        /// <summary>
        /// Virtual so a derived view can supply another action type; all three actions are built
        /// through it.
        /// </summary>
        protected virtual SetValueAction<string> CreateSetValueAction()
        {
            return new AlarmPointSetValueAction();
        }

        protected virtual void UpdateAlarmPointVariable()
        {
            HmiLinkBase variableLink = GadgetProperties.VariableProperty.Get(WrappedItem);
            // A missing link gives a null field, which GetHmiData and LinkedVariables treat as "no
            // variable".
            m_AlarmPointLinkedVariable = variableLink == null ? null : new LinkedVariable(GadgetProperties.VariableProperty, variableLink, isWrite: true);
        }

        protected virtual void UpdateAlarmPointStateVariable()
        {
            HmiLinkBase variableLink = GadgetProperties.AlarmPointStateVariableProperty.Get(WrappedItem);
            m_AlarmPointStateLinkedVariable = variableLink == null ? null : new LinkedVariable(GadgetProperties.AlarmPointStateVariableProperty, variableLink, isWrite: true);
        }

        protected override void UpdateLocalStateMappings()
        {
            HmiGraphicStateMappings sharedStateMappings = GadgetProperties.AlarmStatesMappingProperty.Get(WrappedItem);
            // The mappings are cloned so that edits to the local copy never reach the shared
            // property value; a missing property leaves LocalStateMappings null.
            LocalStateMappings = (sharedStateMappings?.Clone()) as HmiGraphicStateMappings;
        }

        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);

            // The checks are independent ifs, so each property name is compared against every
            // case.
            if (propertyName.Equals(GadgetProperties.ConfirmAlarmAcknowledgeProperty.Name))
            {
                m_Part_ActiveState_AcknowledgeAction.ConfirmationMessage = GadgetProperties.ConfirmAlarmAcknowledgeProperty.Get(WrappedItem);
            }
            if (propertyName.Equals(GadgetProperties.ConfirmAlarmResetProperty.Name))
            {
                m_Part_MemoryAcknowledgedState_ResetAction.ConfirmationMessage = GadgetProperties.ConfirmAlarmResetProperty.Get(WrappedItem);
                m_Part_MemoryState_ResetAction.ConfirmationMessage = GadgetProperties.ConfirmAlarmResetProperty.Get(WrappedItem);
            }
            if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
            {
                UpdateAlarmPointVariable();
            }
            if (propertyName.Equals(GadgetProperties.AlarmPointStateVariableProperty.Name))
            {
                UpdateAlarmPointStateVariable();
            }
            if (propertyName.Equals(GadgetProperties.AlarmStatesMappingProperty.Name))
            {
                UpdateLocalStateMappings();
            }
        }

        /// <summary>
        /// Adds the click action for the alarm state a mapping describes; a state without content
        /// is returned unchanged.
        /// </summary>
        protected override SwitchState GetSwitchState(HmiGraphicStateMapping mapping)
        {
            var switchState = base.GetSwitchState(mapping);
            var wrappedContent = switchState?.Content;
            if (wrappedContent == null)
            {
                return switchState;
            }

            // The cast truncates the mapping value; only 1, 3 and 4 get a click action, so every
            // other state shows its picture without reacting to a click.
            switch ((int)mapping.Value)
            {
                case 1:
                    // The same action instance is added for each mapping with value 1, and each
                    // call to this method adds it again to the content it receives.
                    wrappedContent.Actions.Add(m_Part_ActiveState_AcknowledgeAction);
                    break;
                case 3:
                    wrappedContent.Actions.Add(m_Part_MemoryAcknowledgedState_ResetAction);
                    break;
                case 4:
                    wrappedContent.Actions.Add(m_Part_MemoryState_ResetAction);
                    break;
                default:
                    break;
            }

            return switchState;
        }

        #endregion

        #region ILinkedVariables implementation

        /// <summary>
        /// Yields the base files, then one entry per alarm state image; entries where Create gives
        /// no RelatedFileInfo are dropped by OfType.
        /// </summary>
        public override IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                foreach (var fileInfo in base.RelatedFiles)
                {
                    yield return fileInfo;
                }

                var alarmStatesMapping = GadgetProperties.AlarmStatesMappingProperty.Get(WrappedItem);
                // Without a mapping property only the base files are reported.
                if (alarmStatesMapping == null)
                {
                    yield break;
                }

                foreach (var fileInfo in alarmStatesMapping.Select(mapping => RelatedFileInfo.Create(mapping.ImageSource, GadgetProperties.AlarmStatesMappingProperty)).OfType<RelatedFileInfo>())
                {
                    yield return fileInfo;
                }
            }
        }

        /// <summary>
        /// Yields the alarm point variable first and the state variable second, skipping whichever
        /// is not linked; with neither, the sequence is empty.
        /// </summary>
        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                if (m_AlarmPointLinkedVariable != null)
                {
                    yield return m_AlarmPointLinkedVariable;
                }

                if (m_AlarmPointStateLinkedVariable != null)
                {
                    yield return m_AlarmPointStateLinkedVariable;
                }
            }
        }

        #endregion
    }
}
