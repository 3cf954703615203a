/*
 * Models a sequence node in an alarm reaction that holds its SendReactionModel steps as
 * successors, plus repeat, timing, state-bit and metadata filter settings. Most properties change
 * through DoPropertyChange and are undoable. RepeatCount and RepeatDelay instead assign directly
 * and report the old value through RaisePropertyChanged. ReadFromCore and WriteToCore persist
 * every setting as attributes after the base data, with the repeat delay stored as milliseconds
 * and the SMS filter written only when it is set. Pasting a send reaction links it as a successor
 * and then runs the reference resolver over the whole document, so the pasted step's channel
 * reference gets reconnected. While Disabled is set, validation is suppressed through
 * ISuppressValidation.
 */
using RALROVO.AlarmServer.Messaging.DataModel.HelperClasses;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using RALROVO.AlarmServer.Messaging.DataModel.SpecialViews;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;
using System;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// These attributes pick the grid views: an integer editor for RepeatCount, a three-state
    /// editor for SmsMetadataFilter, and a StatePropertyView for the class as a whole.
    /// </summary>
    [Undoable]
    [SinglePropertyView("RepeatCount", PropertyViewType = typeof(IntPropertyView))]
    [SinglePropertyView("RepeatDelay")]
    [SinglePropertyView("Trim")]
    [SinglePropertyView("RestartOnTrigger")]
    [SinglePropertyView("Condition", PropertyViewType = typeof(ConditionPropertyView))]
    [SinglePropertyView("SmsMetadataFilter", PropertyViewType = typeof(NullableBoolPropertyView))]
    [SinglePropertyView("BlockMetadataFilter")]
    [PropertyView(typeof(StatePropertyView))]
    [Core.Persistence.Serialization.SerializationGuid("72AED24B-4A08-455a-9E24-711D887F771A")]
    public class SequentialReactionModel : ReactionModel, IStatePropertyTarget, ISuppressValidation
    {
        private string m_Id = string.Empty;

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "EngineIdTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "EngineId", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupIdentification", Resources = typeof(PropertyControls))]
        public bool Disabled
        {
            get { return m_Disabled; }
            set { DoPropertyChange(ref m_Disabled, "Disabled", value); }
        }


        private State m_ActiveBits;
        [UndoableProperty]
        [PropertyViewInfo("Name", "SimFilter", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("ToolTip", "SimFilterTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupFilter", Resources = typeof(PropertyControls))]
        public State ActiveBits
        {
            get { return m_ActiveBits; }
            set { DoPropertyChange(ref m_ActiveBits, "ActiveBits", value); }
        }

        /// <summary>
        /// NonActiveBits has no view info of its own, but it is persisted alongside ActiveBits
        /// under its own attribute.
        /// </summary>
        [UndoableProperty]
        public State NonActiveBits
        {
            get { return m_NonActiveBits; }
            set { DoPropertyChange(ref m_NonActiveBits, "NonActiveBits", value); }
        }

        private bool? m_SmsMetadataFilter;

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SeqSmsFilterTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SeqSmsFilter", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupFilter", Resources = typeof(PropertyControls))]
        public bool? SmsMetadataFilter
        {
            get { return m_SmsMetadataFilter; }
            set { DoPropertyChange(ref m_SmsMetadataFilter, "SmsMetadataFilter", value); }
        }

        private bool m_BlockMetadataFilter;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SeqBlockFilterTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SeqBlockFilter", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupFilter", Resources = typeof(PropertyControls))]
        public bool BlockMetadataFilter
        {
            get { return m_BlockMetadataFilter; }
            set { DoPropertyChange(ref m_BlockMetadataFilter, "BlockMetadataFilter", value); }
        }

        private int m_RepeatCount;
        /// <summary>
        /// The 0 to 100 range comes only from the attached validation; the setter below stores any
        /// int.
        /// </summary>
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SeqRepeatCountTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SeqRepeatCount", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupOther", Resources = typeof(PropertyControls))]
        [PropertyValidation(typeof(RangedIntValidation), Parameters = new object[] { 0, 100 })]
        public int RepeatCount
        {
            get { return m_RepeatCount; }
            // Assigns without comparing values, so a change is reported even when the new count
            // equals the old one, and the previous value is passed along with the notification.
            set
            {
                var oldValue = m_RepeatCount;
                m_RepeatCount = value;
                RaisePropertyChanged("RepeatCount", oldValue);
            }
        }

        private bool m_Trim;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SeqTrimTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SeqTrim", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupOther", Resources = typeof(PropertyControls))]
        public bool Trim
        {
            get { return m_Trim; }
            set { DoPropertyChange(ref m_Trim, "Trim", value); }
        }

        private bool m_Restart;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SeqResonTrigTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SeqResonTrig", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupOther", Resources = typeof(PropertyControls))]
        public bool RestartOnTrigger
        {
            get { return m_Restart; }
            set { DoPropertyChange(ref m_Restart, "RestartOnTrigger", value); }
        }

        private TimeSpan m_RepeatDelay;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SeqRepeatDelayTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SeqRepeatDelay", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupOther", Resources = typeof(PropertyControls))]
        public TimeSpan RepeatDelay
        {
            get { return m_RepeatDelay; }
            // Like RepeatCount, this stores the value directly and reports the previous TimeSpan
            // to RaisePropertyChanged.
            set
            {
                var oldValue = m_RepeatDelay;
                m_RepeatDelay = value;
                RaisePropertyChanged("RepeatDelay", oldValue);
            }
        }

        private AndConditionModel m_Condition;
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SeqConditionTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SeqCondition", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupOther", Resources = typeof(PropertyControls))]
        public AndConditionModel Condition
        {
            get { return m_Condition; }
            set { DoPropertyChange(ref m_Condition, "Condition", value); }
        }

        private State m_NonActiveBits;
        private bool m_Disabled;

        /// <summary>
        /// Send steps hang off this node as successors; the sequence holds no separate list of
        /// them.
        /// </summary>
        public void AddReaction(SendReactionModel model)
        {
            AddSuccessor(model);
        }

        public void RemoveReaction(SendReactionModel model)
        {
            RemoveSuccessor(model);
        }

        /// <summary>
        /// SmsMetadataFilter starts unset (null). WriteToCore leaves it out in that state, and
        /// ReadFromCore falls back to null, so the unset state survives a save and reload.
        /// </summary>
        public SequentialReactionModel()
        {
            Condition = new AndConditionModel();
            this.BlockMetadataFilter = false;
            this.SmsMetadataFilter = null;
        }

        protected override void ReadFromCore(Core.Persistence.Serialization.IReader reader)
        {
            base.ReadFromCore(reader);
            RestartOnTrigger = reader.ReadValueAsAttribute("todo", "rot", false);
            // A missing trim attribute reads as true, even though a newly constructed instance has
            // Trim false.
            Trim = reader.ReadValueAsAttribute("todo", "trim", true);
            RepeatCount = reader.ReadValueAsAttribute("todo", "rep", 0);
            // The delay is stored as total milliseconds. For example, 2.5 seconds is written as
            // 2500 and rebuilt with TimeSpan.FromMilliseconds, and a missing attribute gives
            // TimeSpan.Zero.
            RepeatDelay = TimeSpan.FromMilliseconds(reader.ReadValueAsAttribute("todo", "repdel", 0));
            NonActiveBits = reader.ReadValueAsAttribute("todo", "nonact", default(State));
            ActiveBits = reader.ReadValueAsAttribute("todo", "act", default(State));
            SmsMetadataFilter = reader.ReadValueAsAttribute("todo", "sms", (bool?)null);
            BlockMetadataFilter = reader.ReadValueAsAttribute("todo", "block", false);
            Disabled = reader.ReadValueAsAttribute("todo", "disabled", false);
            // A direct cast is used here, so a stored condition of another type throws
            // InvalidCastException instead of becoming null.
            Condition = (AndConditionModel)reader.ReadAbstractObjectProperty("todo", "condition");
        }

        protected override void WriteToCore(Core.Persistence.Serialization.IWriter writer)
        {
            base.WriteToCore(writer);
            writer.WriteValueAsAttribute("todo", "rot", RestartOnTrigger);
            writer.WriteValueAsAttribute("todo", "trim", Trim);
            writer.WriteValueAsAttribute<int>("todo", "rep", RepeatCount);
            writer.WriteValueAsAttribute<double>("todo", "repdel", RepeatDelay.TotalMilliseconds);
            writer.WriteValueAsAttribute("todo", "nonact", NonActiveBits);
            writer.WriteValueAsAttribute("todo", "act", ActiveBits);
            // Omitting the attribute when the filter is null lets ReadFromCore's null fallback
            // restore the three-state value.
            if (SmsMetadataFilter.HasValue)
                writer.WriteValueAsAttribute("todo", "sms", SmsMetadataFilter);
            writer.WriteValueAsAttribute("todo", "block", BlockMetadataFilter);
            writer.WriteValueAsAttribute("todo", "disabled", Disabled);
            writer.WriteAbstractObjectProperty("todo", "condition", Condition);
        }

        public override Core.Persistence.Serialization.IRalrovoSerializable Copy()
        {
            return this;
        }

        public override bool CanCopy()
        {
            return true;
        }

        /// <summary>
        /// Only a SendReactionModel is accepted, the same test CanPaste applies; anything else
        /// throws ArgumentException.
        /// </summary>
        public override void Paste(Core.Persistence.Serialization.IRalrovoSerializable o)
        {
            if (o is SendReactionModel)
                AddReaction((SendReactionModel)o);
            else
                throw new ArgumentException();

            // After linking, references are resolved across the whole document so the pasted
            // step's preferred-channel reference, which SendReactionModel reports through
            // IReferencing, is filled in. This requires Context to be a ConfigurationDocument, or
            // the cast throws.
            ReferenceResolverVisitor.Resolve((ConfigurationDocument)Context);
        }

        public override bool CanPaste(Core.Persistence.Serialization.IRalrovoSerializable o)
        {
            return o is SendReactionModel;
        }

        public override void Delete()
        {
            // Deleting detaches this node from all of its predecessors by passing its own
            // Predecessors collection.
            RemovePredecesors(Predecessors);
        }

        public override bool CanDelete()
        {
            return true;
        }

        /// <summary>
        /// While the node is disabled, it asks for validation to be suppressed.
        /// </summary>
        bool ISuppressValidation.SuppressValidation
        {
            get { return Disabled; }
        }
    }
}
