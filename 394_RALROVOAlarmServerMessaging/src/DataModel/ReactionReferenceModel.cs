/*
 * Reaction that points to another reaction instead of acting itself. The target lives in a
 * SerializableReference, which also tracks the target's InternalId. Through IReferencing the model
 * exposes that single reference and reports it unresolved while no target object is set.
 * Serialization writes the base Id first and then the reference object under "ref".
 */
using System.Collections.Generic;

using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using RALROVO.AlarmServer.Messaging.DataModel.Validation;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;


namespace RALROVO.AlarmServer.Messaging.DataModel
{
    [Undoable]
    [SerializationGuid("23330B58-A0E1-4263-89C6-9BBDDA306DBA")]
    [SinglePropertyView("Reference", PropertyViewType = typeof(EnumeratedPropertyView<ReactionModel>))]
    public class ReactionReferenceModel : ReactionModel, IReferencing, ICopyPaste, IDeletable
    {

        #region Reference
        /// <summary>
        /// Replaced wholesale by ReadFromCore, so nothing else should keep a handle to this
        /// instance.
        /// </summary>
        private SerializableReference m_Ref = new SerializableReference();
        [UndoableProperty]
        [PropertyViewInfo("ToolTip", "ReactionReferenceTooltip", Resources = typeof(PropertyControls))]
        [PropertyViewInfo("Name", "ReactionReference", Resources = typeof(PropertyControls))]
        [PropertyValidation(typeof(ReactionRefValidation))]
        public ReactionModel Reference
        {
            get
            {
                // A target that is not a ReactionModel reads as null because of the as cast.
                return m_Ref.Reference as ReactionModel;
            }
            set
            {
                // The previous target is copied into a local because the real storage is m_Ref.
                // DoPropertyChange is given that local to compare old and new and raise the
                // change, while m_Ref has already been updated on the line before.
                NodeDataModel old = m_Ref.Reference as ReactionModel;
                m_Ref.Reference = value;
                DoPropertyChange(ref old, "Reference", value);
            }
        }
        #endregion

        #region IReferencing Members
        IEnumerable<SerializableReference> IReferencing.References
        {
            get
            {
                yield return m_Ref;
            }
        }
        bool IReferencing.NeedsResolving
        {
            get
            {
                // True after a copy-mode read, since SerializableReference then restores only the
                // target's id and leaves Reference unset.
                return m_Ref.Reference == null;
            }
        }
        #endregion


        public ReactionReferenceModel() : base()
        {
        }

        protected override void ReadFromCore(IReader reader)
        {
            base.ReadFromCore(reader);
            // Runs after the base read, matching WriteToCore, which writes the Id before the
            // reference.
            m_Ref = reader.ReadObject<SerializableReference>("todo", "ref");            
        }
        protected override void WriteToCore(IWriter writer)
        {
            base.WriteToCore(writer);
            writer.WriteObject("todo", "ref", m_Ref);
        }

    }
}
