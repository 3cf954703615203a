/*
 * HistoryValueProvider holds optional forced read and write value types and persists each as an
 * attribute that is written only when set. DpValuePropertyValueProvider adds the name of the
 * property to store, which defaults to "Output" when it is absent from stored data. Its
 * GetHistoryValue ignores the item and always returns the default of T.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;
using System;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack
{
    [SerializationGuid("3EE5136F-D34B-4568-911C-51433C36276F")]
    public abstract class HistoryValueProvider : IRalrovoSerializable
    {
        protected HistoryValueType? m_ForcedReadValueType = default;
        public HistoryValueType? ForcedReadValueType
        {
            get { return m_ForcedReadValueType; }
            set { m_ForcedReadValueType = value; }
        }

        protected HistoryValueType? m_ForcedWriteValueType = default;
        public HistoryValueType? ForcedWriteValueType
        {
            get { return m_ForcedWriteValueType; }
            set { m_ForcedWriteValueType = value; }
        }

        public abstract T GetHistoryValue<T>(ValueItem valItem);

        public virtual string DefaultName
        {
            get { return "hvp"; }
        }

        public virtual Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public virtual void ReadFrom(IReader reader)
        {
            // An absent attribute reads back as null, which means no forced type.
            m_ForcedReadValueType = reader.ReadValueAsAttribute<HistoryValueType?>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "forcedReadType", default(HistoryValueType?));
            m_ForcedWriteValueType = reader.ReadValueAsAttribute<HistoryValueType?>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "forcedWriteType", default(HistoryValueType?));
        }

        public virtual void WriteTo(IWriter writer)
        {
            // Null values are not written, so an unset type reads back as null.
            if (m_ForcedReadValueType.HasValue)
            {
                writer.WriteValueAsAttribute<HistoryValueType>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "forcedReadType", m_ForcedReadValueType);
            }

            if (m_ForcedWriteValueType.HasValue)
            {
                writer.WriteValueAsAttribute<HistoryValueType>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "forcedWriteType", m_ForcedWriteValueType);
            }
        }
    }


    [SerializationGuid("BEF61945-4855-4CA2-BC26-D36F6A3DBD36")]
    public class DpValuePropertyValueProvider : HistoryValueProvider
    {
        /// <summary>
        /// Null until it is assigned or read, and ReadFrom supplies "Output" when the attribute is
        /// missing.
        /// </summary>
        protected string m_NameOfPropertyToStore = default;
        public string NameOfPropertyToStore
        {
            get { return m_NameOfPropertyToStore; }
            set { m_NameOfPropertyToStore = value; }
        }

        /// <summary>
        /// Returns default(T) for every item, for example 0 for an int or null for a reference
        /// type.
        /// </summary>
        public override T GetHistoryValue<T>(ValueItem valItem)
        {            
            return default(T);
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            m_NameOfPropertyToStore = reader.ReadValueAsAttribute<string>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "prop", "Output");            
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // Passes the same "Output" default that ReadFrom uses, so both sides agree on the
            // value assumed when the attribute is absent.
            writer.WriteValueAsAttribute<string>(PropertiesLibrary.HistoryPropertiesXmlNamespace, "prop", m_NameOfPropertyToStore, "Output");
        }        
    }
}
