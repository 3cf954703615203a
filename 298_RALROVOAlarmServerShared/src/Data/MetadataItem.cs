/*
 * Key and value pair that serializes two ways. Its private fields are data members for WCF.
 * ReadFrom and WriteTo store the key as an attribute and the value as an element in the alarm
 * server namespace. MetadataSet keys its entries by Key.
 */
using System;
using System.Runtime.Serialization;

using RALROVO.AlarmServer.Shared.Configuration;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Represents attached metadata about the state of a point in plant.
    /// </summary>
    [SerializationGuid("4AF7FE3F-EC3C-4cf8-9A7A-4C7C315071B4")]
    [DataContract]
    public class MetadataItem
        : IRalrovoSerializable
    {
        [DataMember]
        private string m_Key;

        [DataMember]
        private string m_Value;

        public string Key
        {
            get
            {
                return m_Key;
            }
            set
            {
                m_Key = value;
            }
        }

        public string Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }

        public MetadataItem()
        {
        }

        public MetadataItem(string key, string value)
        {
            m_Key = key;
            m_Value = value;
        }

        /// <summary>
        /// Copies both strings into a new item; because strings are immutable, later changes to
        /// either item's properties do not affect the other.
        /// </summary>
        public MetadataItem Clone()
        {
            return new MetadataItem(Key, Value);
        }

        public string DefaultName
        {
            get
            {
                return "metaItem";
            }
        }

        /// <summary>
        /// A missing key or value reads as an empty string rather than null; MetadataSet.ReadFrom
        /// then drops items whose key is empty.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
        {
            m_Key = reader.ReadValueAsAttribute<string>(ServerConfiguration.AlarmServerFileXmlNamespace, "key", string.Empty);
            m_Value = reader.ReadValueAsElement<string>(ServerConfiguration.AlarmServerFileXmlNamespace, "value", string.Empty);
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Writes the fields exactly as they are, including null values.
        /// </summary>
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(ServerConfiguration.AlarmServerFileXmlNamespace, "key", m_Key);
            writer.WriteValueAsElement<string>(ServerConfiguration.AlarmServerFileXmlNamespace, "value", m_Value);
        }
    }
}
