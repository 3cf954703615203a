/*
 * Pairs one history value provider with one set of history triggers and persists both through the
 * reader and writer under the history properties namespace. The type GUID from the attribute is
 * what TypeId reports, and the "vp" and "trs" names written by WriteTo must match the names
 * ReadFrom looks up.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.History.BasicPack;
using System;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack
{
    [SerializationGuid("FBF5C4AB-5858-4DEC-8C6B-C9513CFD79C2")]
    public class ProfileAssociation : IRalrovoSerializable
    {
        private HistoryValueProvider m_ValueProvider;
        public HistoryValueProvider ValueProvider
        {
            get { return m_ValueProvider; } 
            set { m_ValueProvider = value; }
        }

        private HistoryTriggers m_Triggers;
        public HistoryTriggers Triggers
        {
            get { return m_Triggers; }
            set { m_Triggers = value; }
        }

        /// <summary>
        /// The value provider reference is shared with the copy, not duplicated. Only the
        /// Conditions array is copied, and Array.Clone is shallow, so both copies hold the same
        /// TriggerCondition elements. Triggers and its Conditions must be non-null here, or the
        /// call throws.
        /// </summary>
        public virtual ProfileAssociation Clone()
        {
            return new ProfileAssociation()
            {
                ValueProvider = ValueProvider,
                Triggers = new HistoryTriggers()
                {
                    Conditions = (TriggerCondition[])Triggers.Conditions.Clone()
                }
            };
        }

        public virtual string DefaultName
        {
            get { return "profileAssoc"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public virtual void ReadFrom(IReader reader)
        {
            // The provider is declared abstract, so it is read through the abstract-object call,
            // and the cast requires the stored object to be a HistoryValueProvider.
            m_ValueProvider = (HistoryValueProvider)reader.ReadAbstractObject(PropertiesLibrary.HistoryPropertiesXmlNamespace, "vp");
            m_Triggers = reader.ReadObject<HistoryTriggers>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "trs");
        }

        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteAbstractObject(PropertiesLibrary.HistoryPropertiesXmlNamespace, "vp", m_ValueProvider);
            writer.WriteObject(PropertiesLibrary.HistoryPropertiesXmlNamespace, "trs", m_Triggers);
        }        
    }
}
