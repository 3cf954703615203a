using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.FenteVo.UnitConfiguration
{
    /// <summary>
    /// Represents configuration table of FenteVo controllers.
    /// </summary>
    [SerializationGuid("37FC96BA-2556-4AEE-AEF4-EE28C94B3A3D")]
    public class ConfigurationTable : IRalrovoSerializable
    {
        #region const

        /// <summary>
        /// Sixteen bytes written first in every saved stream; DeserializeForWsv rejects any stream
        /// that does not begin with exactly these bytes.
        /// </summary>
        private static readonly byte[] MagicNumber = new Guid("EC5BDF16-13BE-4EA3-BE03-4FDDE33115D0").ToByteArray();

        private const string RootName = "configTable";

        /// <summary>
        /// COM number of internal variable for whole configuration table.
        /// </summary>
        public const ushort CoNum_CfgTable = 65000;

        /// <summary>
        /// COM number of internal variable with CRC of configuration block.
        /// </summary>
        public const ushort CoNum_CfgTableCrc = 24573;

        /// <summary>
        /// COM number of internal variable with length of configuration block.
        /// </summary>
        public const ushort CoNum_CfgTableLen = 24492;

        /// <summary>
        /// COM number of controller type description internal text.
        /// </summary>
        public const ushort CoNum_ControllerType = 24571;

        /// <summary>
        /// COM number of extended controller description internal text.
        /// </summary>
        public const ushort CoNum_ControllerExtended = 24400;

        /// <summary>
        /// COM number of branch description internal variable.
        /// </summary>
        public const ushort CoNum_ControllerBranch = 8707;

        /// <summary>
        /// COM number of version description internal variable.
        /// </summary>
        public const ushort CoNum_ControllerVersion = 8393;

        /// <summary>
        /// COM number of application description internal variable.
        /// </summary>
        public const ushort CoNum_ControllerApplication = 8480;

        /// <summary>
        /// Every attribute and list of all three serializable types uses this namespace, so
        /// changing it makes existing files unreadable.
        /// </summary>
        internal const string ConfigTableFileXmlNamespace = @"http://dev.jalmedor.eu/moxa";

        /// <summary>
        /// Maximum size of data in response frame.
        /// </summary>
        public const int MaxDataSizeInRspFrame = 1009;
        #endregion

        private uint m_Checksum;
        private uint m_Length;

        /// <summary>
        /// Default language used for first request.
        /// </summary>
        private string m_DefaultLanguage;

        /// <summary>
        /// Type of controller: 1-InteliLite, 10-InteliLite MRS, 2-Gen-Set, 9-Basic mains unit,
        /// 3-MainsUnit, 4-InteliSys, 5-InteliDrive, 6-CHP, 7-Plc, 8-IG-AMF, 11-SC.
        /// </summary>
        private uint m_ControllerType;

        /// <summary>
        /// Controller version number, [1;99]
        /// </summary>
        private byte m_ControllerVersion;

        /// <summary>
        /// Controller branch number, [0;99]
        /// </summary>
        private byte m_ControllerBranch;

        /// <summary>
        /// Controller application number, [0;99]
        /// </summary>
        private byte m_ControllerApplication;

        /// <summary>
        /// Mapping of communication object numbers to descriptions.
        /// </summary>
        private Dictionary<ushort, CommunicationObjectDescription> m_CommunicationsObjects;

        /// <summary>
        /// Mapping between history numbers and descriptions
        /// </summary>
        private Dictionary<uint, CommunicationObjectDescription> m_HistoryIdMap;

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationTable"/> class.
        /// </summary>
        public ConfigurationTable()
        {
            // Version 1 is the only format SerializeForWsv can write; any other value makes it
            // throw.
            m_Version = 1;
            m_DefaultLanguage = "en-US";
            m_CommunicationsObjects = new Dictionary<ushort, CommunicationObjectDescription>();
            m_HistoryIdMap = new Dictionary<uint, CommunicationObjectDescription>();
        }

        #endregion

        /// <summary>
        /// Checksum of configuration data.
        /// </summary>
        public uint Checksum
        {
            get
            {
                return m_Checksum;
            }

            set
            {
                m_Checksum = value;
            }
        }

        /// <summary>
        /// Length of all configuration data.
        /// </summary>
        public uint Length
        {
            get
            {
                return m_Length;
            }

            set
            {
                m_Length = value;
            }
        }

        /// <summary>
        /// Version of content.
        /// </summary>
        private byte m_Version;
        /// <summary>
        /// Gets version of data in configuration table.
        /// </summary>
        public byte Version
        {
            get
            {
                return m_Version;
            }

            set
            {
                m_Version = value;
            }
        }

        /// <summary>
        /// Default langauge
        /// </summary>
        public string DefaultLanguage
        {
            get
            {
                return m_DefaultLanguage;
            }

            set
            {
                m_DefaultLanguage = value;
            }
        }

        /// <summary>
        /// Gets controller type.
        /// </summary>
        public uint ControllerType
        {
            get
            {
                return m_ControllerType;
            }

            set
            {
                m_ControllerType = value;
            }
        }

        /// <summary>
        /// Gets controller version.
        /// </summary>
        public byte ControllerVersion
        {
            get
            {
                return m_ControllerVersion;
            }

            set
            {
                m_ControllerVersion = value;
            }
        }

        /// <summary>
        /// Gets controller branch number.
        /// </summary>
        public byte ControllerBranch
        {
            get
            {
                return m_ControllerBranch;
            }

            set
            {
                m_ControllerBranch = value;
            }
        }

        /// <summary>
        /// Gets controller application number.
        /// </summary>
        public byte ControllerApplication
        {
            get
            {
                return m_ControllerApplication;
            }

            set
            {
                m_ControllerApplication = value;
            }
        }

        /// <summary>
        /// Checks out endian.
        /// </summary>
        private static void CheckEndian()
        {
            // The length and checksum headers are written and read with BitConverter in machine
            // byte order, so the format is defined only on little-endian hosts.
            if (!BitConverter.IsLittleEndian)
            {
                throw new InvalidOperationException("Little endian required.");
            }
        }

        /// <summary>
        /// Get list historyIDs
        /// </summary>
        /// <returns>List of historyIDs</returns>
        public ushort[] GetHistoryCOs()
        {
            // Returns one entry per history ID, so a communication object mapped from several
            // history IDs appears several times; order follows the dictionary.
            if (m_HistoryIdMap != null)
            {
                List<ushort> retval = new List<ushort>(m_HistoryIdMap.Count);
                foreach (var map in m_HistoryIdMap.Values)
                {
                    retval.Add(map.ComObjNumber);
                }
                return retval.ToArray();
            }
            return null;
            
        }

        /// <summary>
        /// Adds description for communications object.
        /// </summary>
        /// <param name="desc">Description of communications object.</param>
        /// <remarks>
        /// This method can be used only when no content shall be loaded from file!
        /// </remarks>
        public void AddDescription(CommunicationObjectDescription desc)
        {
            // A description with an existing number replaces the old one without error.
            m_CommunicationsObjects[desc.ComObjNumber] = desc;
        }

        /// <summary>
        /// Adds description for communications object.
        /// </summary>
        /// <param name="desc">Description of communications object.</param>
        /// <param name="historyId">History ID</param> 
        public void AddDescription(CommunicationObjectDescription desc, uint historyId)
        {
            // Both maps share the same description instance; a later call with the same history ID
            // redirects it to the new description.
            m_CommunicationsObjects[desc.ComObjNumber] = desc;
            m_HistoryIdMap[historyId] = desc;
        }

        /// <summary>
        /// Checks whether description of given communications object was loaded.
        /// </summary>
        /// <param name="coNumber">Number of communications object.</param>
        /// <returns>True when the communications object was loaded.</returns>
        public bool CommunicationObjectIsDefined(ushort coNumber)
        {
            return m_CommunicationsObjects.ContainsKey(coNumber);
        }

        /// <summary>
        /// Determines whether the key is in configuration table
        /// </summary>
        /// <param name="historyId">History ID</param>
        /// <returns>True if key is found</returns>
        public bool HistoryId(uint historyId)
        {
            return m_HistoryIdMap.ContainsKey(historyId);
        }

        /// <summary>
        /// Gets all loaded communication objects.
        /// </summary>
        /// <returns>Descriptions of communication objects.</returns>
        public CommunicationObjectDescription[] GetCommunicationObjects()
        {
            return m_CommunicationsObjects.Values.ToArray();
        }

        /// <summary>
        /// Gets definition of communications object.
        /// </summary>
        /// <param name="coNumber">Communications object number.</param>
        /// <returns>Communications object.</returns>
        public CommunicationObjectDescription GetCommunicationObject(ushort coNumber)
        {
            // Throws KeyNotFoundException for an unknown number; check with
            // CommunicationObjectIsDefined first.
            return m_CommunicationsObjects[coNumber];
        }

        /// <summary>
        /// Gets definition of communications object
        /// </summary>
        /// <param name="historyId">History ID</param>
        /// <returns>Communications object.</returns>
        public CommunicationObjectDescription GetCommunicationObjectFromHistoryMap(uint historyId)
        {
            // Throws KeyNotFoundException for an unknown history ID; check with HistoryId first.
            return m_HistoryIdMap[historyId];
        }

        /// <summary>
        /// Serializes configuration table for FENTEVO WSV project.
        /// </summary>
        /// <param name="stream">Stream where content shall be saved.</param>
        public void SerializeForWsv(Stream stream)
        {
            // Layout: 16-byte magic, 1-byte version, 4-byte length, 4-byte checksum, then the
            // deflated XML.
            stream.Write(MagicNumber, 0, MagicNumber.Length);
            if (m_Version == 1)
            {
                SerializeVersion1ForWsv(stream);
            }
            
            else
            {
                throw new ArgumentException("Cannost serialize version: " + XmlConvert.ToString(m_Version));
            }
            
        }

        /// <summary>
        /// Deserializes configuration table for FENTEVO WSV project.
        /// </summary>
        /// <param name="stream">Stream from which content shall be read.</param>
        /// <returns>Loaded configuration table.</returns>
        public static ConfigurationTable DeserializeForWsv(Stream stream)
        {
            // A short read, for example a truncated file, is treated the same as wrong magic
            // bytes.
            byte[] magicNumberData = new byte[MagicNumber.Length];
            if (stream.Read(magicNumberData, 0, magicNumberData.Length) != MagicNumber.Length ||
                !magicNumberData.SequenceEqual(MagicNumber))
            {
                ThrowUnsupportedDataFormat();
            }

            // ReadByte returns -1 at end of stream, which falls into the unsupported-version
            // branch.
            var version = stream.ReadByte();
            if (version == 1)
            {
                return DeserializeVersion1ForWsv(stream);
            }
            
            else
            {
                throw new ArgumentException("Cannost deserialize version: " + XmlConvert.ToString(version));
            }
            
        }

        /// <summary>
        /// Translates st-type value into FenteVo-protocol specific type
        /// </summary>
        /// <param name="stType">Communication object type</param>
        /// <param name="stValue">Communication object value</param>
        /// <param name="historyId">History id</param>
        /// <param name="commObjNo">CommunicationsObject number from configuration table</param>
        /// <returns>Value of communication object in binary form - FenteVo representation</returns>
        public byte[] GetFenteVoValueFromStTypeValue(StType stType, byte[] stValue, uint historyId, out ushort commObjNo)
        {
            // Rejects values cast from integers outside StType, before any lookup or length check.
            if (!Enum.IsDefined(typeof(StType), stType))
            {
                throw new ArgumentException(string.Format(@"StType {0} is not suitable for conversion", stType));
            }

            // Throws KeyNotFoundException if the history ID was never mapped.
            var co = m_HistoryIdMap[historyId];
            commObjNo = co.ComObjNumber;

            var stTypeSize = DataTypesAux.GetStTypeLength(stType);
            var temp = stValue;

            // The input must have exactly the native size of the ST type, for example 4 bytes for
            // Real.
            if (stTypeSize != temp.Length)
            {
                throw new ArgumentException(string.Format(@"Value has wrong byte length for stType {0}", stType));
            }

            var typeSize = DataTypesAux.GetFenteVoTypeLength(co.Type);

            // Calculates decimal places (if float)
            if (stType == StType.Real)
            {
                float val = BitConverter.ToSingle(temp, 0);
                val *= ((float)Math.Pow(10, co.DecimalPlaces));
                temp = BitConverter.GetBytes((long)Math.Round(val, MidpointRounding.AwayFromZero));
            }
            else if (stType == StType.Lreal)
            {
                double val = BitConverter.ToDouble(temp, 0);
                val *= (Math.Pow(10, co.DecimalPlaces));
                temp = BitConverter.GetBytes((long)Math.Round(val, MidpointRounding.AwayFromZero));
            }

            // Keeps the low-order bytes, because the host is little-endian; larger values are
            // silently cut to the target width.
            var retval = new byte[typeSize];
            Buffer.BlockCopy(temp, 0, retval, 0, Math.Min(temp.Length, typeSize));

            // If the value has higher byte length than communication objects type, 
            // conversion is possible only for negatives - shorter than length of com-objects type - so we check sign bit
            if ((typeSize > temp.Length) 
                && (DataTypesAux.IsSignedStType(stType) == true) 
                && (DataTypesAux.IsFenteVoTypeSigned(co.Type) == true)
                )
            {
                // With little-endian order, the last source byte is the most significant, so its
                // top bit is the sign.
                var signBit = retval[temp.Length - 1] & (1 << 7);

                if (signBit == (1 << 7))
                {
                    for (int i = temp.Length; i < typeSize; i++)
                    {
                        retval[i] = 0xff;   // 0xff is all ones - continue extending the sign bit
                    }
                }
            }

            return retval;
        }

        private static void ThrowUnsupportedDataFormat()
        {
            throw new ArgumentException(@"Unsupported data format.");
        }

        /// <summary>
        /// Writes version and header and then compresses the XML; the header is filled in
        /// afterwards because length and checksum are known only after compression. The stream must
        /// support seeking, reading and SetLength.
        /// </summary>
        private void SerializeVersion1ForWsv(Stream stream)
        {
            CheckEndian();
            
            // version in file
            stream.WriteByte(m_Version);

            // patch this position again, when actual values are known 
            long checksumLengthPos = stream.Position;
            // Reserves 8 bytes, the size of the length and checksum uint values, that are patched
            // below.
            byte[] temp = BitConverter.GetBytes(0L);
            stream.Write(temp, 0, sizeof(ulong));

            long startPos = stream.Position;
            // The deflate stream must be disposed before measuring, since disposal flushes the
            // final compressed block; leaveOpen keeps the outer stream usable.
            using (DeflateStream deflate = new DeflateStream(stream, CompressionMode.Compress, leaveOpen: true))
            {
                RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(deflate);
                serializer.WriteRoot(ConfigTableFileXmlNamespace, RootName, this);
            }
            // Truncates anything left from earlier, longer content, so the measured length covers
            // only this payload.
            stream.SetLength(stream.Position);
            // The length counts compressed bytes only, not the magic number or header.
            Length = (uint)(stream.Position - startPos);
            temp = new byte[Length];
            stream.Position = startPos;
            stream.Read(temp, 0, temp.Length);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(temp);
                // The checksum packs bytes 1, 5, 10 and 15 of the MD5 hash of the compressed
                // payload, from most to least significant, into one uint.
                Checksum = (((uint)hash[01]) << 24) + (((uint)hash[05]) << 16) + (((uint)hash[10]) << 08) + (((uint)hash[15]) << 00);
            }

            // rewrite checksum and length on reserved position
            stream.Seek(checksumLengthPos, SeekOrigin.Begin);
            temp = BitConverter.GetBytes(Length);
            stream.Write(temp, 0, temp.Length);
            temp = BitConverter.GetBytes(Checksum);
            stream.Write(temp, 0, temp.Length);
        }

        /// <summary>
        /// The stored length and checksum are copied onto the table but are not compared against
        /// the data.
        /// </summary>
        private static ConfigurationTable DeserializeVersion1ForWsv(Stream stream)
        {
            CheckEndian();
            byte[] data = new byte[sizeof(uint)];
            // The result of the first read is not checked; only the second read's count is
            // checked.
            stream.Read(data, 0, sizeof(uint));
            uint length = BitConverter.ToUInt32(data, 0);
            int count = stream.Read(data, 0, sizeof(uint));
            if (count != sizeof(uint))
            {
                ThrowUnsupportedDataFormat();
            }
            uint checksum = BitConverter.ToUInt32(data, 0);
            // Decompresses straight from the current position; the stored length is not used to
            // limit reading.
            using (DeflateStream deflate = new DeflateStream(stream, CompressionMode.Decompress, leaveOpen: true))
            {
                RalrovoXmlSerializer serializer = new RalrovoXmlSerializer(deflate);
                ConfigurationTable retval = serializer.ReadRoot<ConfigurationTable>(ConfigTableFileXmlNamespace, RootName);
                retval.Length = length;
                retval.Checksum = checksum;
                return retval;
            }
        }

        /// <summary>
        /// Prefered root element name.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return "cfgTable";
            }
        }

        /// <summary>
        /// Gets type specific identifier.
        /// </summary>
        public Guid TypeId
        {
            get 
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <summary>
        /// Deserializes instance of object.
        /// </summary>
        /// <param name="reader">Reader of XML content.</param>
        public void ReadFrom(IReader reader)
        {
            // The version is taken from the XML attribute; a missing attribute gives 0, and then
            // SerializeForWsv would refuse the table.
            m_Version = reader.ReadValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"version", (byte)0);
            m_DefaultLanguage = reader.ReadValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"defaultLng", @"en-US");
            m_ControllerType = reader.ReadValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"cType", 0x00000100U);
            m_ControllerVersion = reader.ReadValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"cVersion", (byte)1);
            m_ControllerBranch = reader.ReadValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"cBranch", (byte)0);
            m_ControllerApplication = reader.ReadValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"cApp", (byte)0);
            // Replaces any existing objects, but the history map is not cleared, so a reused
            // instance keeps its old history entries.
            m_CommunicationsObjects = new Dictionary<ushort, CommunicationObjectDescription>(50);
            IList<CommunicationObjectDescription> comObjs = reader.ReadListOfObjects<CommunicationObjectDescription>(ConfigurationTable.ConfigTableFileXmlNamespace, @"comObjs", "co");
            IList<HistoryMapItem> historyMapList;

            if (comObjs != null)
            {
                // Entries with number 0, including those whose own read failed, are skipped. A
                // duplicate number throws ArgumentException from Add.
                foreach (CommunicationObjectDescription co in comObjs.Where(i => i.ComObjNumber != 0))
                {
                    m_CommunicationsObjects.Add(co.ComObjNumber, co);
                }
            }

            historyMapList = reader.ReadListOfObjects<HistoryMapItem>(ConfigurationTable.ConfigTableFileXmlNamespace, @"histMap", "hi");

            if (historyMapList != null)
            {
                foreach (var historyMapItem in historyMapList)
                {
                    // History entries that point at an unknown or skipped object are dropped
                    // silently. A duplicate history ID throws from Add.
                    if (m_CommunicationsObjects.TryGetValue(historyMapItem.ComObjNumber, out CommunicationObjectDescription comObj))
                    {
                        m_HistoryIdMap.Add(historyMapItem.HistoryId, comObj);
                    }
                }
            }
        }

        /// <summary>
        /// Serialze instance of object.
        /// </summary>
        /// <param name="writer">Writer for XML content.</param>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"version", m_Version);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"defaultLng", m_DefaultLanguage);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"cType", m_ControllerType);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"cVersion", m_ControllerVersion);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"cBranch", m_ControllerBranch);
            writer.WriteValueAsAttribute(ConfigurationTable.ConfigTableFileXmlNamespace, @"cApp", m_ControllerApplication);
            // Sorted by number so that the output is stable regardless of insertion order.
            writer.WriteListOfObjects(ConfigurationTable.ConfigTableFileXmlNamespace, @"comObjs", "co", m_CommunicationsObjects.Values.OrderBy(i => i.ComObjNumber));

            // Only history entries whose object is still in the table are written, which mirrors
            // the filter applied on load.
            var historyMapList = m_HistoryIdMap.Where(x => m_CommunicationsObjects.ContainsKey(x.Value.ComObjNumber))
                .Select(x => new HistoryMapItem(x.Key, x.Value.ComObjNumber));
            writer.WriteListOfObjects(ConfigurationTable.ConfigTableFileXmlNamespace, @"histMap", "hi", historyMapList);
        }
    }
}
