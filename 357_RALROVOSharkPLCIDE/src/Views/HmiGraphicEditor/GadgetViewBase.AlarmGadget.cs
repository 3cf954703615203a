/*
 * Edits an alarm gadget: reads its variable links, confirmation messages and state mappings from
 * the wrapped gadget item, and attaches click actions to the content of particular switch states.
 * InitializeView creates the reset and acknowledge actions, runs the base setup, then caches a
 * LinkedVariable per link and clones the state mappings. OnWrappedItemPropertyChanged keeps those
 * caches and the actions' confirmation messages current as properties change. GetHmiData copies
 * the cached URIs into the actions, the state evaluator and the layout panel metadata before
 * returning the panel's item. LinkedVariables exposes whichever cached links are set.
 */
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.HmiData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Represents a view for alarm gadget
    /// </summary>
    public class AlarmGadgetView : StateMappedGadgetViewBase<StateEvaluatorBase>, ILinkedVariables
    {
        /// <summary>
        /// Holds the reset alarm actions
        /// </summary>
        protected OnEventAction m_Part_ResetAlarmAction1;

        /// <summary>
        /// Holds the reset alarm actions
        /// </summary>
        protected OnEventAction m_Part_ResetAlarmAction2;

        /// <summary>
        /// Holds the acknowledge alarm action
        /// </summary>
        protected OnEventAction m_Part_AcknowledgeAlarmAction;

        /// <summary>
        /// Holds the alarm variable info
        /// </summary>
        protected LinkedVariable m_AlarmVariable;

        /// <summary>
        /// Holds the alarm status variable info
        /// </summary>
        protected LinkedVariable m_AlarmStatusVariable;

        /// <summary>
        /// Holds the alarm reset variable info
        /// </summary>
        protected LinkedVariable m_ResetVariable;

        /// <summary>
        /// Holds the alarm acknowledge variable info
        /// </summary>
        protected LinkedVariable m_AcknowledgeVariable;

        /// <summary>
        /// Initializes this instance
        /// </summary>
        /// <param name="parent">The object which is the view's parent</param>
        public AlarmGadgetView(object parent)
            : this(new GadgetBase("alarm"), parent)
        {
        }

        /// <summary>
        /// Initializes this instance
        /// </summary>
        /// <param name="gadgetBase">The gadget data</param>
        /// <param name="parent">The object which is the view's parent</param>
        public AlarmGadgetView(GadgetBase gadgetBase, object parent)
            : base(gadgetBase, parent)
        {
        }

        /// <summary>
        /// Gets or sets the state mappings for the gadget
        /// </summary>
        public HmiGraphicStateMappings StateMappings
        {
            // The value lives on WrappedItem through a GadgetProperties descriptor, so the view
            // holds no copy of it; the local clone is refreshed in OnWrappedItemPropertyChanged
            // when this property's name is reported.
            get
            {
                return GadgetProperties.AlarmStatesMappingProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.AlarmStatesMappingProperty.Set(WrappedItem,value);
            }
        }

        /// <summary>
        /// Gets or sets the variable that gives the status of the alarm
        /// </summary>
        public HmiLinkBase AlarmStatusVariable
        {
            // Setting this only changes the stored item; m_AlarmStatusVariable is rebuilt when the
            // matching property name reaches OnWrappedItemPropertyChanged.
            get
            {
                return GadgetProperties.AlarmStatusVariableProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.AlarmStatusVariableProperty.Set(WrappedItem, value);
            }
        }

        /// <summary>
        /// Gets or sets the reset variable for the alarm
        /// </summary>
        public HmiLinkBase ResetVariable
        {
            get
            {
                return GadgetProperties.ResetVariableProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ResetVariableProperty.Set(WrappedItem, value);
            }
        }

        /// <summary>
        /// Gets or sets the acknowledge variable for the alarm
        /// </summary>
        public HmiLinkBase AcknowledgeVariable
        {
            get
            {
                return GadgetProperties.AcknowledgeVariableProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.AcknowledgeVariableProperty.Set(WrappedItem, value);
            }
        }

        /// <summary>
        /// Gets or sets the variable for the alarm
        /// </summary>
        public HmiLinkBase Variable
        {
            get
            {
                return GadgetProperties.VariableProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.VariableProperty.Set(WrappedItem, value);
            }
        }

        /// <summary>
        /// Gets or sets the message which should be shown to confirm alarm reset
        /// </summary>
        public String ConfirmAlarmResetMessage
        {
            get
            {
                return GadgetProperties.ConfirmAlarmResetProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ConfirmAlarmResetProperty.Set(WrappedItem,value);
            }
        }

        /// <summary>
        /// Gets or sets the message which should be shown to confirm alarm acknowledge
        /// </summary>
        public String ConfirmAlarmAcknowledgeMessage
        {
            get
            {
                return GadgetProperties.ConfirmAlarmAcknowledgeProperty.Get(WrappedItem);
            }
            set
            {
                GadgetProperties.ConfirmAlarmAcknowledgeProperty.Set(WrappedItem, value);
            }
        }

        /// <summary>
        /// Gets the data
        /// </summary>
        /// <returns>The data</returns>
        public override HmiElement GetHmiData()
        {
            // The as-cast yields null if the field holds another OnEventAction type or is still
            // unset, and then neither the action nor the "alarmAck" metadata is touched.
            BoolSetValueAction ackAction = m_Part_AcknowledgeAlarmAction as BoolSetValueAction;
            if (ackAction != null)
            {
                // When no acknowledge link is cached, the reference and metadata are set to null
                // explicitly, so a URI left by an earlier call does not survive.
                if (m_AcknowledgeVariable != null)
                {
                    ackAction.VariableReference = m_AcknowledgeVariable.Uri;
                    m_Part_LayoutPanel.AddMetadata("alarmAck", m_AcknowledgeVariable.Uri);
                }
                else
                {
                    ackAction.VariableReference = null;
                    m_Part_LayoutPanel.AddMetadata<Uri>("alarmAck", null);
                }
            }
           
            // Both reset actions write the same reset variable; if either is not a
            // BoolSetValueAction, neither is updated and no "alarmReset" metadata is written.
            BoolSetValueAction resetAction1 = m_Part_ResetAlarmAction1 as BoolSetValueAction;
            BoolSetValueAction resetAction2 = m_Part_ResetAlarmAction2 as BoolSetValueAction;
            if (resetAction1 != null && resetAction2 != null)
            {
                if (m_ResetVariable != null)
                {
                    resetAction1.VariableReference = m_ResetVariable.Uri;
                    resetAction2.VariableReference = m_ResetVariable.Uri;
                    m_Part_LayoutPanel.AddMetadata("alarmReset", m_ResetVariable.Uri);
                }
                else
                {
                    resetAction1.VariableReference = null;
                    resetAction2.VariableReference = null;
                    m_Part_LayoutPanel.AddMetadata<Uri>("alarmReset", null);
                }
            }

            // The status link feeds the state evaluator, so the switch state shown follows that
            // variable; with no link the evaluator reference is cleared.
            if (m_AlarmStatusVariable != null)
            {
                m_Part_StateEvaluator.VariableReference = m_AlarmStatusVariable.Uri;
                m_Part_LayoutPanel.AddMetadata("alarmStatus", m_AlarmStatusVariable.Uri);
            }
            else
            {
                m_Part_StateEvaluator.VariableReference = null;
                m_Part_LayoutPanel.AddMetadata<Uri>("alarmStatus", null);
            }

            // The actions were changed in place and are the same instances attached to state
            // content, so the returned item carries the new references; m_AlarmVariable is not
            // written here and appears only through LinkedVariables.
            return m_Part_LayoutPanel.WrappedItem;
        }

        /// <summary>
        /// Creates a new state evaluator instance
        /// </summary>
        /// <returns>A new state evaluator instance</returns>
        protected override StateEvaluatorBase CreateStateEvaluator()
        {
            // Without local mappings, the default state id comes from a value mapping of 0 for the
            // Int type; otherwise from the mappings' own default mapping. Both cases build an
            // IntStateEvaluator.
            if (m_LocalStateMappings == null)
                return new IntStateEvaluator {DefaultState = StateMappingHelper.GetStateId(new HmiGraphicStateMapping{MappingType = StateMappingType.Value, Value = 0}, RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Int, false)};
            return new IntStateEvaluator { DefaultState = StateMappingHelper.GetStateId(m_LocalStateMappings.GetDefaultStateMapping(), RALROVO.SharkPLC.Compiler.STLib.ElementaryType.Int, false) };
        }

        /// <summary>
        /// Initializes this instance
        /// </summary>
        protected override void InitializeView()
        {
            // The actions are created before base.InitializeView so the fields are set when the
            // base setup runs; GetSwitchState adds these same instances to state content. The two
            // reset actions are separate objects because each goes to a different state.
            // Confirmation messages are copied now and refreshed later on property change.
            m_Part_ResetAlarmAction1 = new BoolSetValueAction{Event = "onLeftDown", ConfirmationMessage = ConfirmAlarmResetMessage, Value = true};
            m_Part_ResetAlarmAction2 = new BoolSetValueAction { Event = "onLeftDown", ConfirmationMessage = ConfirmAlarmResetMessage, Value = true};
            m_Part_AcknowledgeAlarmAction = new BoolSetValueAction { Event = "onLeftDown", ConfirmationMessage = ConfirmAlarmAcknowledgeMessage, Value = true };

            base.InitializeView();
            
            // The Update calls below assign a cache only when a link exists, so on a new instance
            // a missing link leaves its field null.
            m_Part_LayoutPanel.GadgetName = "alarm";
            UpdateAlarmVariable();
            UpdateAlarmStatusVariable();
            UpdateAcknowledgeVariable();
            UpdateResetVariable();
            UpdateLocalStateMappings();
            // The panel becomes the view only after the caches and the local mappings are filled.
            View = m_Part_LayoutPanel;
        }

        /// <summary>
        /// Updates the alarm variable
        /// </summary>
        protected virtual void UpdateAlarmVariable()
        {
            // Unlike the property-change handler, this does not clear m_AlarmVariable when the
            // link is null.
            HmiLinkBase linkBase = Variable;
            if (linkBase != null)
                m_AlarmVariable = new LinkedVariable(GadgetProperties.VariableProperty, linkBase, false);
        }

        /// <summary>
        /// Updates the alarm status variable
        /// </summary>
        protected virtual void UpdateAlarmStatusVariable()
        {
            HmiLinkBase linkBase = AlarmStatusVariable;
            if (linkBase != null)
                m_AlarmStatusVariable = new LinkedVariable(GadgetProperties.AlarmStatusVariableProperty, linkBase, false);
        }

        /// <summary>
        /// Updates the acknowledge variable
        /// </summary>
        protected virtual void UpdateAcknowledgeVariable()
        {
            HmiLinkBase linkBase = AcknowledgeVariable;
            if (linkBase != null)
                m_AcknowledgeVariable = new LinkedVariable(GadgetProperties.AcknowledgeVariableProperty, linkBase, true);
        }

        /// <summary>
        /// Updates the reset alarm variable
        /// </summary>
        protected virtual void UpdateResetVariable()
        {
            HmiLinkBase linkBase = ResetVariable;
            if (linkBase != null)
                m_ResetVariable = new LinkedVariable(GadgetProperties.ResetVariableProperty, linkBase, true);
        }
        /// <summary>
        /// Updates local state mappings
        /// </summary>
        protected override void UpdateLocalStateMappings()
        {
            // The mappings are cloned so the local copy can change without changing the stored
            // property; a null property gives null LocalStateMappings, and CreateStateEvaluator
            // then falls back to the value-0 default.
            HmiGraphicStateMappings stateMappings = GadgetProperties.AlarmStatesMappingProperty.Get(WrappedItem);
            LocalStateMappings = stateMappings?.Clone() as HmiGraphicStateMappings;
        }

        /// <summary>
        /// Each check is independent, so one name triggers at most the branch whose property name
        /// matches it. propertyName must not be null, as Equals is called on it.
        /// </summary>
        protected override void OnWrappedItemPropertyChanged(string propertyName)
        {
            base.OnWrappedItemPropertyChanged(propertyName);
            // Only the message is updated; because the same action object is already in the state
            // content, the new text applies without rebuilding states.
            if (propertyName.Equals(GadgetProperties.ConfirmAlarmAcknowledgeProperty.Name))
            {
                BoolSetValueAction ackAction = m_Part_AcknowledgeAlarmAction as BoolSetValueAction;
                if (ackAction != null)
                    ackAction.ConfirmationMessage = ConfirmAlarmAcknowledgeMessage;

            }

            // Both reset actions get the new message together, matching how GetHmiData treats them
            // as a pair.
            if (propertyName.Equals(GadgetProperties.ConfirmAlarmResetProperty.Name))
            {
                BoolSetValueAction action1 = m_Part_ResetAlarmAction1 as BoolSetValueAction;
                BoolSetValueAction action2 = m_Part_ResetAlarmAction2 as BoolSetValueAction;
                if (action1 != null && action2 != null)
                {
                    action1.ConfirmationMessage = ConfirmAlarmResetMessage;
                    action2.ConfirmationMessage = ConfirmAlarmResetMessage;
                }
            }

            if (propertyName.Equals(GadgetProperties.AlarmStatesMappingProperty.Name))
            {
                UpdateLocalStateMappings();
            }
            // Here a null link clears the cache, so removing a link drops it from LinkedVariables
            // and makes GetHmiData write null references and metadata.
            if (propertyName.Equals(GadgetProperties.VariableProperty.Name))
            {
                HmiLinkBase linkBase = Variable;
                m_AlarmVariable = linkBase == null ? null : new LinkedVariable(GadgetProperties.VariableProperty, linkBase, false);
            }
            if (propertyName.Equals(GadgetProperties.AlarmStatusVariableProperty.Name))
            {
                HmiLinkBase linkBase = AlarmStatusVariable;
                m_AlarmStatusVariable = linkBase == null ? null : new LinkedVariable(GadgetProperties.AlarmStatusVariableProperty, linkBase, false);
            }
            if (propertyName.Equals(GadgetProperties.ResetVariableProperty.Name))
            {
                HmiLinkBase linkBase = ResetVariable;
                m_ResetVariable = linkBase == null ? null : new LinkedVariable(GadgetProperties.ResetVariableProperty, linkBase, true);
            }
            if (propertyName.Equals(GadgetProperties.AcknowledgeVariableProperty.Name))
            {
                HmiLinkBase linkBase = AcknowledgeVariable;
                m_AcknowledgeVariable = linkBase == null ? null : new LinkedVariable(GadgetProperties.AcknowledgeVariableProperty, linkBase, true);
            }
        }

        /// <summary>
        /// The base builds the state, then the mapping value, cast to int, picks which action joins
        /// its content: 1280 adds the acknowledge action, 1536 the first reset action and 1024 the
        /// second. For example, a mapping with value 1536 gets m_Part_ResetAlarmAction1 in
        /// content.Actions; any other value leaves the content unchanged. Nothing is added when the
        /// base returns no state or the state has no content.
        /// </summary>
        protected override SwitchState GetSwitchState(HmiGraphicStateMapping mapping)
        {
            SwitchState result = base.GetSwitchState(mapping);
            if (result != null)
            {
                HmiElement content = result.Content;
                if (content != null)
                {
                    switch ((int)mapping.Value)
                    {
                        case 1280:
                            content.Actions.Add(m_Part_AcknowledgeAlarmAction);
                            break;
                        case 1536:
                            content.Actions.Add(m_Part_ResetAlarmAction1);
                            break;
                        case 1024:
                            content.Actions.Add(m_Part_ResetAlarmAction2);
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Yields the base files first, then one entry per state mapping image, tagged with the
        /// alarm states mapping property.
        /// </summary>
        public override IEnumerable<RelatedFileInfo> RelatedFiles
        {
            get
            {
                foreach (RelatedFileInfo fileInfo in base.RelatedFiles)
                {
                    yield return fileInfo;
                }

                // This reads the stored mappings rather than the local clone, and does so lazily,
                // at the time the sequence is enumerated.
                HmiGraphicStateMappings stateMappings = StateMappings;
                if (stateMappings != null)
                {
                    var images =
                        from mapping in stateMappings 
                        select RelatedFileInfo.Create(mapping.ImageSource, GadgetProperties.AlarmStatesMappingProperty);
                    // OfType drops null results, so mappings for which RelatedFileInfo.Create
                    // returns null add nothing.
                    foreach (RelatedFileInfo relatedFileInfo in images.OfType<RelatedFileInfo>())
                        yield return relatedFileInfo;


                }
            }
        }

        #region ILinkedVariables Members

        /// <summary>
        /// Yields in the order alarm, status, reset, acknowledge, skipping unset links; being an
        /// iterator, it reflects the fields at enumeration time, not at the time of the call.
        /// </summary>
        public IEnumerable<LinkedVariable> LinkedVariables
        {
            get
            {
                if (m_AlarmVariable != null)
                    yield return m_AlarmVariable;
                if (m_AlarmStatusVariable != null)
                    yield return m_AlarmStatusVariable;
                if (m_ResetVariable != null)
                    yield return m_ResetVariable;
                if (m_AcknowledgeVariable != null)
                    yield return m_AcknowledgeVariable;
            }
        }

        #endregion
    }
}
