/*
 * Holds the OPC DA driver's four boolean switches, all false after construction, and persists them
 * through the shared legacy XML helper. LoadFromXML and SaveToXML each pass a newly created
 * OPCDAUpdateDriver along with this object to that helper. ReadFrom and WriteTo wrap those two
 * methods for the persistence reader and writer. The properties are plain backing-field accessors
 * with no validation or change notification.
 */
using System.Xml.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.OPCDA
{
    using Runtime.Shared.DataUpdating;

    public class OpcDriverParameters:IDriverParameters
    {
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new OPCDAUpdateDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new OPCDAUpdateDriver(), this, writer);
        public string DefaultName => "opcDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// Reflection GUID of the runtime type, so a subclass reports its own GUID.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);

        private bool m_UseServerTimestamp;
        public bool UseServerTimestamp { get { return m_UseServerTimestamp; } set { m_UseServerTimestamp = value; } }

        private bool m_UseJalmeDorTpgFormat;
        public bool UseJalmeDorTpgFormat
        {
            get { return m_UseJalmeDorTpgFormat; }
            set { m_UseJalmeDorTpgFormat = value; }
        }

        private bool m_SetCommErrorOnBadQuality;
        public bool SetCommErrorOnBadQuality {
            get { return m_SetCommErrorOnBadQuality; }
            set { m_SetCommErrorOnBadQuality = value; }
        }
        private bool m_ConvertValuesToNativeTypesOnWrite;
        public bool ConvertValuesToNativeTypesOnWrite {
            get { return m_ConvertValuesToNativeTypesOnWrite; }
            set { m_ConvertValuesToNativeTypesOnWrite = value; }
        }

        /// <summary>
        /// Sets every flag to false explicitly. These are also the CLR defaults for bool fields, so
        /// a parameters object that is never loaded behaves the same either way.
        /// </summary>
        public OpcDriverParameters()
        {
            m_UseServerTimestamp = false;
            m_UseJalmeDorTpgFormat = false;
            m_SetCommErrorOnBadQuality = false;
            m_ConvertValuesToNativeTypesOnWrite = false;
        }
    
    
    }

}
