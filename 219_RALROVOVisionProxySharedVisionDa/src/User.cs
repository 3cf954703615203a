/*
 * Read-only record of a user name and two unsigned group rights values, filled only through
 * ReadFrom and written back with the same three attribute names.
 */
namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
    using RALROVO.Core.Persistence.Serialization;
    using System;

    [SerializationGuid("4B62BF27-1C99-443F-84B3-84ABBB829749")]

    public class User : IRalrovoSerializable
    {
        /// <summary>
        /// No setters exist, so these fields change only when ReadFrom runs; a new User has a null
        /// name and both rights at zero.
        /// </summary>
        private string m_Name;
        private uint m_GroupReadRights;
        private uint m_GroupWriteRights;

        public string Name
        {
            get
            {
                return m_Name;
            }
        }
        /// <summary>
        /// Raw uint values; this class attaches no meaning to their bits.
        /// </summary>
        public uint GroupReadRights
        {
            get
            {
                return m_GroupReadRights;
            }
        }
        public uint GroupWriteRights
        {
            get
            {
                return m_GroupWriteRights;
            }
        }

        public User()
        {
        }


        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "user"; }
        }

        /// <summary>
        /// Each read passes a fallback: an empty name and zero for both rights values.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Name = reader.ReadValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "name", string.Empty);
            m_GroupReadRights = reader.ReadValueAsAttribute<uint>(RwGlobal.RwGlobalXmlNamespace, "groupReadRights", 0);
            m_GroupWriteRights = reader.ReadValueAsAttribute<uint>(RwGlobal.RwGlobalXmlNamespace, "groupWriteRights", 0);
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Writes all three attributes unconditionally, under the same names ReadFrom reads.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "name", m_Name);
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "groupReadRights", m_GroupReadRights);
            writer.WriteValueAsAttribute(RwGlobal.RwGlobalXmlNamespace, "groupWriteRights", m_GroupWriteRights);
        }

        #endregion
    }
}
