/*
 * Loads a catalogue of Delta device definitions from XML once per process and answers lookups by
 * variant and type byte. The static constructor tries DeltaDevices.xml next to the executing
 * assembly, then an embedded resource, and leaves the catalogue without devices if both fail. Load
 * and Save round-trip the structures through XmlSerializer.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Delta;
using System.ComponentModel.Design.Serialization;

namespace RALROVO.AlvoTix.HW.Interface.Editors.Delta
{
    [Serializable()]
    public struct DeviceDefinitions
    {
        #region Members

        [NonSerialized()]
        private static readonly DeviceDefinitions m_DeviceDefinitions;

        public DeviceDefinition[] Devices;

        #endregion    
        /// <summary>
        /// Returns the first entry, in array order, whose variant list contains variant and whose
        /// type list contains type. For example, variant 3 and type 7 match an entry with
        /// supportedVariants {1,3} and supportedTypes {7}. With no match, or with no catalogue
        /// loaded, isKnownDevice is false and the result is a default struct with null Name and
        /// arrays.
        /// </summary>
        public static DeviceDefinition GetDeviceDefinition(byte variant, byte type, byte[] version, int dataLength, out bool isKnownDevice)
        {
            if (m_DeviceDefinitions.Devices != null)
            for (int deviceIdx = 0; deviceIdx < m_DeviceDefinitions.Devices.Length; deviceIdx++)
            {
                // Array.IndexOf throws on a null array, so every entry needs both lists present.
                if (Array.IndexOf<byte>(m_DeviceDefinitions.Devices[deviceIdx].Variant, variant) > -1 &&
                    Array.IndexOf<byte>(m_DeviceDefinitions.Devices[deviceIdx].Type, type) > -1)
                {
                    isKnownDevice = true;
                    return (DeviceDefinition)m_DeviceDefinitions.Devices[deviceIdx];
                }
            }
            isKnownDevice = false;
            return new DeviceDefinition();
        }

        public static DeviceDefinitions Load(Stream stream)
        {
            XmlSerializer ser = new XmlSerializer(typeof(DeviceDefinitions));

            XmlReaderSettings settings = new XmlReaderSettings();
            // Prohibiting DTDs and clearing the resolver stops the reader from expanding entities
            // or fetching external files. A document containing a DOCTYPE throws instead.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;

            using (XmlReader reader = XmlReader.Create(stream, settings))
                return (DeviceDefinitions)ser.Deserialize(reader);
        }

        public void Save(Stream stream)
        {
            XmlSerializer ser = new XmlSerializer(typeof(DeviceDefinitions));
            // The stream is left open and stays owned by the caller.
            ser.Serialize(stream, this);
        }

        internal static DeviceDefinition[] GetDevices()
        {
            return m_DeviceDefinitions.Devices;
        }

        static DeviceDefinitions()
        {
            try
            {
                // Resolves against the assembly's folder rather than the current working
                // directory.
                string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                using (FileStream stream = new FileStream(Path.Combine(path, "DeltaDevices.xml"), FileMode.Open, FileAccess.Read))
                    m_DeviceDefinitions = Load(stream);
            }
            catch
            {
                try
                {
                    // If the resource is missing this stream is null and Load fails, which lands
                    // in the catch below.
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RALROVO.AlvoTix.HW.Interface.Editors.Delta.Resources.DeltaDevices.xml"))
                        m_DeviceDefinitions = Load(stream);
                }
                catch
                {
                    // Swallowing both failures keeps type initialization from throwing. Lookups
                    // then report every device unknown, and GetDevices returns null.
                    m_DeviceDefinitions.Devices = null;
                }
            }
        }
    }

    [Serializable()]
    public struct DeviceDefinition
    {
        public string Name;
        /// <summary>
        /// These names set the XML element layout, so changing them breaks existing definition
        /// files.
        /// </summary>
        [XmlArray("supportedVariants")]
        [XmlArrayItem("variant")]
        public byte[] Variant;
        [XmlArrayItem("type")]
        [XmlArray("supportedTypes")]
        public byte[] Type;
        public int DataLength;
        public Guid DeviceToolGuid;
        public DeviceVariable[] Variables;
        public override string  ToString()
        {
            return this.Name;
        }
    }

    [Serializable()]
    public struct DeviceVariable
    {
        [XmlAttribute("name")]
        public String Name;
        [XmlAttribute("length")]
        public Int32 Length;
        [XmlAttribute("offset")]
        public Int32 Offset;
        [XmlAttribute("valueKind")]
        public ValueKind ValueKind;
        [XmlAttribute("requestType")]
        public RequestType RequestType;
        [XmlAttribute("command")]
        public Int32 Command;
        [XmlAttribute("subCommand")]
        public Int32 SubCommand;
        [XmlAttribute("readBlock")]
        public Boolean ReadBlock;
        [XmlAttribute("forceAddress")]
        public Int32 ForceAddress;
        [XmlAttribute("defaultValue")]
        public double DefaultValue;
        [XmlAttribute("unit")]
        public String Unit;
        /// <summary>
        /// The attributes are named K and Q in XML, not after the field names.
        /// </summary>
        [XmlAttribute("K")]
        public Double KTransform;
        [XmlAttribute("Q")]
        public Double QTransform;

        #region Overrides
        public override string ToString()
        {
            // Shows the name followed by the value kind in square brackets.
            return string.Format("{0} [{1}]", this.Name, this.ValueKind);
        }
        #endregion
    }
}
