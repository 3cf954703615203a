/*
 * Models one send step of an alarm reaction: its delay, its condition, its recipients (a To
 * string, a send kind and a list of GUIDs), a custom or default message template, and a preferred
 * channel. Every property setter goes through DoPropertyChange and is marked undoable, and the
 * attributes describe how the property grid shows it. ReadFromCore and WriteToCore persist each
 * setting as a named attribute or child object after the base ReactionModel data. The preferred
 * channel is kept in a SerializableReference exposed through IReferencing, so a resolver can
 * reconnect it after loading or pasting.
 */
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.AlarmServer.Messaging.DataModel.PropertyRules;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using RALROVO.AlarmServer.Messaging.DataModel.SpecialViews;
using RALROVO.AlarmServer.Messaging.DataModel.Validation;

namespace RALROVO.AlarmServer.Messaging.DataModel
{
    /// <summary>
    /// The class attributes list the properties the property grid shows, and give a custom editor
    /// view for the template, condition, GUID recipients and preferred channel.
    /// </summary>
    [Undoable]
    [SinglePropertyView("Delay")]
    [SinglePropertyView("To")]
    [SinglePropertyView("HasDefaultMessageTemplate")]
    [SinglePropertyView("MessageTemplate", PropertyViewType = typeof(MessageTemplatePropertyView))]
    [SinglePropertyView("Condition", PropertyViewType = typeof(ConditionPropertyView))]
    [SinglePropertyView("GOURecipient", PropertyViewType = typeof(GouRecipientPropertyView))]
    [SinglePropertyView("PreferredChannel", PropertyViewType = typeof(PreferredChannelPropertyView))]
    [SinglePropertyView("SendKind")]
    [SerializationGuid("5AA69654-42C0-4101-8F1F-1AC65F01FB84")]

    public class SendReactionModel : ReactionModel, IReferencing
    {
        #region Sending configuration
        protected TimeSpan m_Delay;
        private string m_MessageTemplate = string.Empty;
        /// <summary>
        /// A new reaction starts on the default template, so MessageTemplate stays empty until this
        /// is switched off; ReadFromCore uses the same true fallback.
        /// </summary>
        private bool m_DefaultMessageTemplate = true;
        private AndConditionModel m_Condition;
        private List<Guid> m_GouRecipient;

        private SendKind m_SendKind;
        private string m_To = "";

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SendDelayTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SendDelay", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupBehavior", Resources = typeof(PropertyControls))]
        public TimeSpan Delay
        {
            get { return m_Delay; }
            set { DoPropertyChange(ref m_Delay, "Delay", value); }
        }

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SendConditionTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SendCondition", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupBehavior", Resources = typeof(PropertyControls))]
        public AndConditionModel Condition
        {
            get { return m_Condition; }
            set { DoPropertyChange(ref m_Condition, "Condition", value); }
        }

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SendGouTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SendGou", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupRecipients", Resources = typeof(PropertyControls))]
        public List<Guid> GOURecipient
        {
            get { return m_GouRecipient; }
            set { DoPropertyChange(ref m_GouRecipient, "GOURecipient", value); }
        }

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SendTemplateTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SendTemplate", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupBehavior", Resources = typeof(PropertyControls))]
        [PropertyRules(typeof(MessageTemplateRules))]
        public string MessageTemplate
        {
            get { return m_MessageTemplate; }
            set { DoPropertyChange(ref m_MessageTemplate, "MessageTemplate", value); }
        }

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SendUseDefaultTemplateTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SendUseDefaultTemplate", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupBehavior", Resources = typeof(PropertyControls))]
        public bool HasDefaultMessageTemplate
        {
            get { return m_DefaultMessageTemplate; }
            set { DoPropertyChange(ref m_DefaultMessageTemplate, "HasDefaultMessageTemplate", value); }
        }



        /// <summary>
        /// PreferredChannel has no field of its own and lives only in this reference.
        /// IReferencing.References hands it to the resolver, and NeedsResolving reports when it is
        /// still empty.
        /// </summary>
        SerializableReference m_ref = new SerializableReference();

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SendPreferredChannelTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SendPreferredChannel", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupOther", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("InvalidTypeHint", "ValueEmpty", Resources = typeof(Messages))]
        [PropertyViewInfo("ValidationHint", "ChannelNotExist", Resources = typeof(Messages))]
        [PropertyValidation(typeof(PrefferedChannelValidation))]
        public ChannelBaseModel PreferredChannel
        {
            // Yields null both while the reference is unresolved and when it points at something
            // that is not a ChannelBaseModel.
            get { return m_ref.Reference as ChannelBaseModel; }
            set

            {
                // The previous channel is captured before m_ref is overwritten, so the change
                // notification still receives the old value.
                ChannelBaseModel oldRef = m_ref.Reference as ChannelBaseModel;
                m_ref.Reference = value;
                DoPropertyChange(ref oldRef, "PreferredChannel", value);
            }
        }

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SendKindTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SendKind", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupRecipients", Resources = typeof(PropertyControls))]
        public SendKind SendKind
        {
            get { return m_SendKind; }
            set { DoPropertyChange(ref m_SendKind, "SendKind", value); }
        }

        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "SendToTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "SendTo", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Group", "GroupRecipients", Resources = typeof(PropertyControls))]
        [PropertyValidation(typeof(RecipientValidation))]
        public string To
        {
            get { return m_To; }
            set { DoPropertyChange(ref m_To, "To", value); }
        }

        #endregion Sending configuration

        /// <summary>
        /// Condition and GOURecipient start non-null, because ReadFromCore appends the loaded GUIDs
        /// to the existing list instead of assigning a new one.
        /// </summary>
        public SendReactionModel()
        {
            Condition = new AndConditionModel();
            GOURecipient = new List<Guid>();
        }

        protected override void ReadFromCore(IReader reader)
        {
            base.ReadFromCore(reader);
            To = reader.ReadValueAsAttribute("todo", "to", string.Empty);
            // The fallback is the current SendKind, which on a freshly built instance is the
            // enum's default value.
            SendKind = reader.ReadValueAsAttribute("todo", "kind", SendKind);
            HasDefaultMessageTemplate = reader.ReadValueAsAttribute("todo", "defMessage", true);
            MessageTemplate = reader.ReadValueAsAttribute("todo", "message", string.Empty);
            Delay = reader.ReadValueAsAttribute("todo", "delay", TimeSpan.Zero);
            // The as cast gives null rather than an exception if the stored condition is some
            // other type.
            Condition = reader.ReadAbstractObjectProperty("todo", "condition") as AndConditionModel;
            // The GUIDs are stored boxed in ValueTypeSerializableBox because the list is written
            // as objects (see WriteToCore), and here they are unboxed back.
            var _internalGou = reader.ReadListOfObjects<ValueTypeSerializableBox<Guid>>("todo", "gou_");
            // AddRange appends to the list, so reading into an instance that already has
            // recipients would keep the old entries alongside the loaded ones.
            GOURecipient.AddRange(ValueTypeSerializableBox<Guid>.ToList(_internalGou));
            // The reference read here replaces the one built at field initialisation, and it may
            // still need resolving before PreferredChannel returns a channel.
            m_ref = reader.ReadObject<SerializableReference>("todo", "ref");
        }

        protected override void WriteToCore(IWriter writer)
        {
            base.WriteToCore(writer);
            writer.WriteValueAsAttribute("todo", "to", To);
            writer.WriteValueAsAttribute("todo", "kind", SendKind);
            writer.WriteValueAsAttribute("todo", "message", MessageTemplate);
            writer.WriteValueAsAttribute("todo", "defMessage", HasDefaultMessageTemplate);
            writer.WriteAbstractObjectProperty("todo", "condition", Condition);
            writer.WriteValueAsAttribute("todo", "delay", Delay);
            // Each GUID is wrapped so the list can go through WriteListOfObjects; ReadFromCore
            // reverses this with ToList.
            writer.WriteListOfObjects("todo", "gou_", ValueTypeSerializableBox<Guid>.FromList(GOURecipient));
            writer.WriteObject("todo", "ref", m_ref);
        }

        public override IRalrovoSerializable Copy()
        {
            return this;
        }

        public override bool CanCopy()
        {
            return true;
        }

        /// <summary>
        /// CanPaste returns false, so callers that check it first never reach this throw.
        /// </summary>
        public override void Paste(IRalrovoSerializable o)
        {
            throw new ApplicationException();
        }

        public override bool CanPaste(IRalrovoSerializable o)
        {
            return false;
        }

        /// <summary>
        /// Yields exactly one reference, the preferred-channel slot.
        /// </summary>
        IEnumerable<SerializableReference> IReferencing.References
        {
            get { yield return m_ref; }
        }

        bool IReferencing.NeedsResolving
        {
            // True while no channel is attached, for example right after loading, until a resolver
            // fills in Reference.
            get { return m_ref.Reference == null; }
        }

    }
}
