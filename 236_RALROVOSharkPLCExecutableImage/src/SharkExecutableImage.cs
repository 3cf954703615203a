/*
 * Loads and saves a PLC executable image made of a fixed header followed by tagged,
 * length-prefixed sections. ReadFromStream builds an instance and lets an optional callback
 * prepare it. ReadContent then checks size and CRC, reads the header fields, and passes each
 * section, by its 32-bit marker, to a section object that parses its own payload. WriteToStream
 * writes a placeholder header, then each present section in a fixed order with a shared UidMapper,
 * then an EOF section, and finally patches the length and CRC into the header. The UidMapper is
 * rebuilt from the VM image whenever that section is read or assigned, so it must exist before
 * writing.
 */
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus;
using RALROVO.SharkPLC.ExecutableImage.History;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Drivers.SscpParser;
using System;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// Raised for structural problems found while reading or writing: a file that is too short, a
    /// CRC mismatch, a bad section length, or missing execution parameters.
    /// </summary>
    public class ExecutableImageException : Exception
    {
        public ExecutableImageException(string message) : base(message)
        {

        }
    }

    public class SharkExecutableImage : ImagePartBase
    {

        /// <summary>
        /// Section markers are 32-bit tags compared against SectionInformation.Marker in
        /// ReadContent; markers with no case there are skipped by length, so a new section type
        /// needs a case as well as a constant.
        /// </summary>
        public const UInt32 Marker_ExecParams = 0x4550524DU;
        /// <summary>
        /// Shared by every instance; each construction registers its endpoint and alarm-channel
        /// creators on this same factory.
        /// </summary>
        private static readonly SectionFactory m_SectionFactory = new SectionFactory(null);
        public static SectionFactory SectionFactory { get { return m_SectionFactory; } }

        public const uint Marker_VmImage = 0x564D4558U;
        public const UInt32 Marker_RealTimePartitionCommunications = 0x5254434DU;
        public const UInt32 Marker_SerialChannel = 0x43534552U;
        public const UInt32 Marker_GenericChannel = 0x4347454EU;
        public const UInt32 Marker_PiranhaChannel = 0x43504E48U;
        public const UInt32 Marker_UPLCInternalBusChannel = 0x43495442U;
        public const UInt32 Marker_TcpCallbackChannel = 0x43544350U;
        public const UInt32 Marker_CommUidMapping = 0x4349444DU;
        public const UInt32 Marker_ModbusRtu = 0x4D4F4452U;
        public const UInt32 Marker_ModbusTcp = 0x4D4F4454U;
        public const UInt32 Marker_Piranha = 0x504E4841U;
        public const UInt32 Marker_UPLCInternalBus = 0x44495442U;
        public const UInt32 Marker_IntegrationPartitionCommunications = 0x4954434DU;
        public const UInt32 Marker_Tasks = 0x54534B53U;
        public const UInt32 Marker_LcdMenu = 0x4C43444DU;
        public const UInt32 Marker_Eof = 0x20454F46;
        public const uint Marker_AlvoTix = 0x53504C31;
        public const UInt32 Marker_SscpTcp = 0x53435054U;
        public const UInt32 Marker_SscpSerial = 0x53435053U;
        public const UInt32 Marker_Mbus = 0x4D425553U;
        public const uint Marker_History = 0x48495354;
        public const uint Marker_Metadata = 0x4d455441;
        public const uint Marker_Alarms = 0x414C524Du;
        public const uint Marker_AlarmChannel_Smtp = 0x41535450u;
        public const uint Marker_AlarmChannel_Gsm = 0x4147534Du;
        public const UInt32 Marker_Iec6205621 = 0x49353632U;
        public const UInt32 Marker_ProfibusChannel = 0x43505242U;
        public const UInt32 Marker_ProfibusDriver = 0x44505242;
        public const UInt32 Marker_EnoceanDriver = 0x44454E4F;
        public const UInt32 Marker_NetDriver = 0x2E4E5444u;
        public const UInt32 Marker_NetDriverSignaling = 0x2E4E5453u;
        public const UInt32 Marker_NetDriverPortMonitor = 0x2E4E5450u;
        public const UInt32 Marker_UdpChannel = 0x43554450u;
        public const UInt32 Marker_VariableSaving = 0x56415356u;
        public const UInt32 Marker_EthSerialConverter = 0x45534356u;
        public const UInt32 Marker_ServerCommunications = 0x53525643u;
        public const UInt32 Marker_SimpleParser = 0x44535052u; // DSPR
        public const UInt32 Marker_PlatformIODriver = 0x4450494Fu; // DPIO
        public const UInt32 Marker_I2CChannel = 0x43493243U; // CI2C
        public const UInt32 Marker_OneWireChannel = 0x43315752U; // C1WR
        public const UInt32 Marker_SpiChannel = 0x43535049u; // CSPI
        public const UInt32 Marker_GpioChannel = 0x4347494Fu; // CGIO
        public const UInt32 Marker_Bacnet = 0x44424143U; // DBAC
        public const UInt32 Marker_Iec608705104 = 0x35313034U;
        public const UInt32 Marker_Mqtt_Tcp = 0x444D5154U;

        #region Header offsets

        /// <summary>
        /// Byte offsets of the header fields. ReadContent seeks with the literal values 4, 6, 8, 12
        /// and 20 rather than these names, so both must be kept in step.
        /// </summary>
        const int HeaderOffset_ImageCrc = 4;
        const int HeaderOffset_ImageEndianness = 6;
        const int HeaderOffset_ImageVersion = 8;
        const int HeaderOffset_ImageContentStart = 12;
        const int HeaderOffset_ImageLength = 16;
        const int HeaderOffset_ImageGuid = 20;
        const int HeaderOffset_ImageUniqueId = 36;

        //0    S 4 Security precaution
        //4    C 2 CRC16
        //6    E 2 Image endianness
        //8    C 4 Image format version (IMAGE_FORMAT_VERSION)
        //12    C 4 Start of content
        //16 L 4 Length of image file in bytes
        //20 C 16 VM image guid.
        #endregion

        #region Fields
        private UidMapper m_UidMapper;

        private Endianness m_Endianness;
        /// <summary>
        /// A fresh instance gets a random GUID and a unique id equal to the whole seconds since the
        /// Unix epoch in UTC, cast to 32 bits. The public constructor replaces both. ReadContent
        /// always replaces the GUID, but replaces the id only when the header is longer than 40
        /// bytes.
        /// </summary>
        private Guid m_ImageGuid = Guid.NewGuid();
        private UInt32 m_ImageUniqueId = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;

        private UInt32 m_Version;

        private ExecutionParamsSection m_ExecParamsSection;
        private VmImageSection m_VmImageSection;
        private CommunicationUidSection m_CommunicationUidSection = null;
        private RealTimeCommunicationSection m_RealTimePartitionCommunications = null;
        public const int IntegrationPartitionVersion = 1;
        private IntegrationCommunicationSection m_IntegrationPartitionCommunicationSection = null;

        private ServerCommunicationSection m_ServerCommunicationSection = null;

        private TasksSection m_TasksSection;
        private History.HistorySection m_HistorySection;
        private LcdMenuSection m_LcdMenuSection;
        private MetadataSection m_MetadataSection;
        private ImageSection m_AlarmsSection;
        private VariableSavingSection m_VariableSaving;
        private RALROVO.SharkPLC.ExecutableImage.Communications.EthSerialConverterSection m_EthSerialConverter;
        private readonly OemParametersStorage m_OemStorage;

        /// <summary>
        /// Accumulated through IncreaseMappedVariablesTotalCount by internal callers; starts at
        /// zero for each instance.
        /// </summary>
        private UInt32 m_MappedVariableTotalCount;
        public OemParametersStorage OemStorage
        {
            get { return m_OemStorage; }
        }
        public UInt32 MappedVariableTotalCount
        {
            get { return m_MappedVariableTotalCount; }
        }
        #endregion

        #region Properties

        public Endianness Endianness
        {
            get { return m_Endianness; }
        }

        public Guid ImageGuid
        {
            get { return m_ImageGuid; }
        }

        public UInt32 ImageUniqueId
        {
            get { return m_ImageUniqueId; }
        }

        public ExecutionParamsSection ExecParamsSection
        {
            get { return m_ExecParamsSection; }
            set { m_ExecParamsSection = value; }
        }

        public VmImageSection VmImageSection
        {
            get { return m_VmImageSection; }
            // Assigning a VM image rebuilds the UidMapper from it with strippedImage false, so the
            // mapper matches the new image before any Write uses it.
            set
            {
                m_VmImageSection = value;
                FillUidMapper(false);
            }
        }

        public CommunicationUidSection CommunicationUidSection
        {
            get { return m_CommunicationUidSection; }
            set { m_CommunicationUidSection = value; }
        }

        public RealTimeCommunicationSection RealTimePartitionCommunications
        {
            get { return m_RealTimePartitionCommunications; }
            set { m_RealTimePartitionCommunications = value; }
        }

        public IntegrationCommunicationSection IntegrationPartitionCommunications
        {
            get { return m_IntegrationPartitionCommunicationSection; }
            set { m_IntegrationPartitionCommunicationSection = value; }
        }

        public ServerCommunicationSection ServerCommunications
        {
            get { return m_ServerCommunicationSection; }
            set { m_ServerCommunicationSection = value; }
        }

        public TasksSection TasksSection
        {
            get { return m_TasksSection; }
            set { m_TasksSection = value; }
        }

        public LcdMenuSection LcdMenuSection
        {
            get { return m_LcdMenuSection; }
            set { m_LcdMenuSection = value; }
        }

        public History.HistorySection History
        {
            get { return m_HistorySection; }
            set { m_HistorySection = value; }
        }

        public MetadataSection Metadata
        {
            get { return m_MetadataSection; }
            set { m_MetadataSection = value; }
        }

        public ImageSection AlarmsDefinition
        {
            get { return m_AlarmsSection; }
            set { m_AlarmsSection = value; }
        }

        public VariableSavingSection VariableSaving
        {
            get { return m_VariableSaving; }
            set { m_VariableSaving = value; }
        }

        public Communications.EthSerialConverterSection EthSerialConverter
        {
            get { return m_EthSerialConverter; }
            set { m_EthSerialConverter = value; }
        }

        public UidMapper UidMapper
        {
            get { return m_UidMapper; }
        }
        #endregion
        /// <summary>
        /// Used when building an image to write. Chaining through the private constructors
        /// registers the factory creators and leaves OemStorage null.
        /// </summary>
        public SharkExecutableImage(Endianness endianess, UInt32 version, Guid imageGuid, UInt32 imageUniqueId) : this()
        {
            this.m_Endianness = endianess;
            this.m_Version = version;
            this.m_ImageGuid = imageGuid;
            this.m_ImageUniqueId = imageUniqueId;
        }

        private SharkExecutableImage() : this(null)
        {
            
        }

        /// <summary>
        /// ReadFromStream passes the caller's storage here; new images built for writing pass null.
        /// </summary>
        private SharkExecutableImage(OemParametersStorage oemStorage) : base(null)
        {
            m_OemStorage = oemStorage;
            if(m_SectionFactory!=null)
            {
                m_SectionFactory.RegisterEndpointCreator(new TpcUdpEndpointCreator());
                m_SectionFactory.RegisterCreator(new AlarmChannelsCreator());
            }
        }

        /// <summary>
        /// Lays out the header in a zero-filled 40-byte block, then seeks to each field to fill it.
        /// The CRC is set to 0xFFFF and the length to 0 as placeholders that FillUpHeaderGaps
        /// overwrites once all sections are written.
        /// </summary>
        private void CreateHeader(BinaryWriter bw)
        {
            //0    S 4 Security precaution  SEX 
            byte[] reserver = new byte[40];
            bw.Write(reserver);
            bw.Seek(0, SeekOrigin.Begin);
            GenericBitConverter.WriteUInt8(Endianness, (byte)'S', bw);
            GenericBitConverter.WriteUInt8(Endianness, (byte)'E', bw);
            GenericBitConverter.WriteUInt8(Endianness, (byte)'X', bw);
            GenericBitConverter.WriteUInt8(Endianness, (byte)' ', bw);
            //4	C	2	CRC16
            bw.Seek(HeaderOffset_ImageCrc, SeekOrigin.Begin);
            GenericBitConverter.WriteUInt16(Endianness, 0xFFFF, bw);

            bw.Seek(HeaderOffset_ImageEndianness, SeekOrigin.Begin);

            //6	E	2	Image endianness
            GenericBitConverter.WriteUInt8(Endianness, (byte)((Endianness == Endianness.Big) ? 'M' : 'I'), bw);

            bw.Seek(HeaderOffset_ImageVersion, SeekOrigin.Begin);
            //8	C	4	Image format version (IMAGE_FORMAT_VERSION)
            GenericBitConverter.WriteUInt32(Endianness, m_Version, bw);

            bw.Seek(HeaderOffset_ImageContentStart, SeekOrigin.Begin);
            //12	C	4	Start of content
            GenericBitConverter.WriteUInt32(Endianness, 48, bw);

            bw.Seek(HeaderOffset_ImageLength, SeekOrigin.Begin);
            //16	L	4	Length of image file in bytes
            GenericBitConverter.WriteUInt32(Endianness, 0, bw);

            bw.Seek(HeaderOffset_ImageGuid, SeekOrigin.Begin);
            // The GUID bytes are written in the order ToByteArray returns them, regardless of
            // image endianness, and are read back with new Guid from the same 16 bytes.
            GenericBitConverter.WriteBytes(m_ImageGuid.ToByteArray(), bw);

            bw.Seek(HeaderOffset_ImageUniqueId, SeekOrigin.Begin);
            GenericBitConverter.WriteUInt32(Endianness, m_ImageUniqueId, bw);
            // These two writes extend the header past the 40 reserved bytes to offset 44. A
            // recorded header size above 40 is what makes ReadContent read the unique id back.
            GenericBitConverter.WriteInt32(Endianness, 0, bw);

            // Leaves the writer at the end so the first section follows the header.
            bw.Seek(0, SeekOrigin.End);

            //Image crc is calculated at the end of image write
        }

        /// <summary>
        /// Parses a whole image starting from offset 0. The stream must be seekable, because header
        /// fields are read out of order and the data is passed over twice: once for the CRC and
        /// once for the sections.
        /// </summary>
        private void ReadContent(BinaryReader br, bool strippedImage)
        {
            Int64 sSize = br.BaseStream.Length;
            // Anything shorter than 30 bytes cannot hold the header fields read below.
            if (sSize < 30)
            {
                throw new ExecutableImageException("Invalid image");
            }

            // Endianness is read first because every multi-byte field, including the CRC, depends
            // on it.
            br.BaseStream.Seek(6, SeekOrigin.Begin);
            byte endian = br.ReadByte();
            m_Endianness = endian == 'I' ? Endianness.Little : Endianness.Big;

            br.BaseStream.Seek(4, SeekOrigin.Begin);
            UInt16 imageCrc = GenericBitConverter.ReadUInt16(m_Endianness, br);
            UInt16 calcCrc = 0xFFFF;
            // After the CRC is read the position is 6, so the checksum covers offset 6 to the end,
            // the same span FillUpHeaderGaps uses. The CRC is chained across 4096-byte chunks; a
            // 10000-byte file, for example, is read as 4096, 4096 and 1802 bytes.
            while (br.BaseStream.Position < sSize)
            {

                byte[] imageBytes = br.ReadBytes((int)Math.Min(4096, br.BaseStream.Length - br.BaseStream.Position));
                calcCrc = ModbusCrc.CalculateCrc(imageBytes, 0, imageBytes.Length, calcCrc);
            }
            if (imageCrc != calcCrc)
            {
                throw new ExecutableImageException("Invalid image CRC");
            }

            br.BaseStream.Seek(8, SeekOrigin.Begin);
            m_Version = GenericBitConverter.ReadUInt32(m_Endianness, br);

            br.BaseStream.Seek(12, SeekOrigin.Begin);
            uint headerSize = GenericBitConverter.ReadUInt32(m_Endianness, br);

            br.BaseStream.Seek(20, SeekOrigin.Begin);
            m_ImageGuid = new Guid(GenericBitConverter.ReadBytes(br, 16));

            // After the GUID the reader is at offset 36. Headers longer than 40 bytes carry the
            // unique id there; shorter ones keep the default.
            if (headerSize > 40)
            {
                m_ImageUniqueId = GenericBitConverter.ReadUInt32(m_Endianness, br);
            }

            br.BaseStream.Seek(headerSize, SeekOrigin.Begin);
            bool eofFound = false;

            do
            {
                SectionInformation si = ReadSectionInfo(m_Endianness, br, true);

                // SectionLength counts the 16-byte section header (marker, length, version), so
                // the payload is SectionLength - 16. A length of 48, for example, leaves 32
                // payload bytes, and these must fit in what remains of the stream.
                if ((long)si.SectionLength - 16 > sSize - br.BaseStream.Position)
                {
                    throw new ExecutableImageException("Invalid image.");
                }

                switch (si.Marker)
                {
                    case Marker_VmImage:
                        ReadVmImage(br, si,strippedImage);
                        break;
                    case Marker_CommUidMapping:
                        ReadCommUidMapping(br, si, strippedImage);
                        break;

                    case Marker_RealTimePartitionCommunications:
                        ReadRealTimePartitionCommunications(br, si, strippedImage);
                        break;
                    case Marker_IntegrationPartitionCommunications:
                        ReadIntegrationPartitionCommunications(br, si, strippedImage);
                        break;
                    case Marker_Metadata:
                        // A section already set, for example by the onInit callback, is reused.
                        // Otherwise the header version selects the class, and only versions 1 and
                        // 2 are recognised.
                        if (m_MetadataSection == null)
                        {
                            switch (si.SectionCustomDataLikeVersion)
                            {
                                case 1:
                                    m_MetadataSection = new MetadataSectionV1(this);
                                    break;
                                case 2:
                                    m_MetadataSection = new MetadataSectionV2(this, null);
                                    break;
                            }
                        }

                        if (m_MetadataSection != null)
                            m_MetadataSection.ReadContent(br, si.SectionLength - 16, strippedImage);
                        break;
                    case Marker_ExecParams:
                        ReadExecParamSection(br, si, strippedImage);
                        break;
                    case Marker_Tasks:
                        if (m_TasksSection == null)
                        {
                            m_TasksSection = new TasksSection(this, si.SectionCustomDataLikeVersion);
                        }
                        m_TasksSection.ReadContent(br, si.SectionLength - 16, strippedImage);

                        // Tasks are linked to execution parameters only if that section came
                        // earlier in the file; WriteToStream relinks them before writing either
                        // way.
                        if (m_ExecParamsSection != null)
                        {
                            m_ExecParamsSection.Tasks = m_TasksSection;
                        }
                        break;
                    case Marker_History:
                        if (m_HistorySection == null)
                        {
                            m_HistorySection = new History.HistorySection(this, si.SectionCustomDataLikeVersion);
                        }
                        m_HistorySection.ReadContent(br, si.SectionLength - 16, strippedImage);

                        break;
                    case Marker_LcdMenu:
                        {
                            // The LCD menu payload is kept as raw bytes and wrapped rather than
                            // parsed here, and a new object replaces any existing one.
                            byte[] lcdMenuImage = new byte[si.SectionLength - 16];
                            br.Read(lcdMenuImage, 0, (int)si.SectionLength - 16);
                            m_LcdMenuSection = new LcdMenuSection(this, si.SectionCustomDataLikeVersion, lcdMenuImage);

                            break;
                        }
                    case Marker_Alarms:
                        {
                            if(m_AlarmsSection == null)
                            {
                                // Header versions 4 and above use the newer alarms class; lower
                                // versions use the old one.
                                if (si.SectionCustomDataLikeVersion >= 4)
                                {
                                    m_AlarmsSection = new AlarmsSectionV4p(this, si.SectionCustomDataLikeVersion);
                                }
                                else
                                {
                                    //Old Images
                                    m_AlarmsSection = new AlarmsSection(this, si.SectionCustomDataLikeVersion);
                                }
                            }
                            m_AlarmsSection.ReadContent(br, si.SectionLength - 16, strippedImage);
                            break;
                        }
                    case Marker_VariableSaving:
                        if(m_VariableSaving == null)
                        {
                            m_VariableSaving = new VariableSavingSection(this, si.SectionCustomDataLikeVersion);
                        }
                        m_VariableSaving.ReadContent(br, si.SectionLength - 16, strippedImage);
                        break;
                    case Marker_EthSerialConverter:
                        if(m_EthSerialConverter == null)
                        {
                            m_EthSerialConverter = new Communications.EthSerialConverterSection(this, si.SectionCustomDataLikeVersion, 4000, TimeSpan.FromSeconds(60));
                        }
                        m_EthSerialConverter.ReadContent(br, si.SectionLength - 16, strippedImage);
                        break;
                    // EOF only sets a flag. The loop keeps reading while bytes remain, so sections
                    // after EOF are still handled, and it ends only once EOF has been seen and the
                    // stream is used up.
                    case Marker_Eof:
                        //read the EOF
                        eofFound = true;
                        break;

                    default:
                        // Unhandled markers are skipped over by their payload length.
                        br.BaseStream.Seek(si.SectionLength - 16, SeekOrigin.Current);
                        break;


                }
            } while (!eofFound || br.BaseStream.Position < sSize);


        }

        /// <summary>
        /// Rebuilds the name-to-UID map from the VM image, parsing the raw image when no parsed one
        /// is available. Variables and data types are keyed by their escaped full name, and exec
        /// sections by $module$.name. Entries with no module name, an empty name or UID 0 are left
        /// out.
        /// </summary>
        void FillUidMapper(Boolean strippedImage)
        {
            m_UidMapper = new UidMapper();

            Image img = m_VmImageSection.ParsedImage;

            if(img == null)
            {
                img = ImageParser.Image.Parse(m_VmImageSection.RawImageToParse, strippedImage);
            }


            foreach (Section s in img.Sections)
            {
                string name = "";
                uint uid = 0;

                if (s is VariableSection)
                {
                    VariableSection vs = s as VariableSection;
                    if (string.IsNullOrEmpty(ImageParser.Utilities.NameHelper.GetModuleName(vs)))
                    {
                        continue;
                    }

                    name = ImageParser.Utilities.NameHelper.GetStFullNameEscaped(vs);
                    uid = vs.UID;
                }
                else if (s is DataTypeSection)
                {
                    DataTypeSection dts = s as DataTypeSection;

                    if (string.IsNullOrEmpty(ImageParser.Utilities.NameHelper.GetModuleName(dts)))
                    {
                        continue;
                    }
                    name = ImageParser.Utilities.NameHelper.GetStFullNameEscaped(dts);
                    uid = dts.UID;
                }
                else if (s is ExecSection)
                {
                    ExecSection es = s as ExecSection;
                    string aName = ImageParser.Utilities.NameHelper.GetStFullNameEscaped(es);
                    string moduleName = ImageParser.Utilities.NameHelper.GetModuleName(es);

                    if (string.IsNullOrEmpty(moduleName))
                    {
                        continue;
                    }

                    name = @"$" + moduleName + @"$." + aName;
                    uid = es.UID;
                }

                if (name != "" && uid != 0)
                {
                    // Any exception from adding one entry is ignored, so a single failing entry
                    // does not stop the remaining ones.
                    try
                    {
                        m_UidMapper.AddUidByFqName(name, uid);
                    }catch
                    {
                    }
                }


            }

            // The ten elementary types get fixed UIDs 1 to 10 after the image entries; these adds
            // are outside the try block.
            m_UidMapper.AddUidByFqName("$uint8$", 1);
            m_UidMapper.AddUidByFqName("$sint8$", 2);
            m_UidMapper.AddUidByFqName("$uint16$", 3);
            m_UidMapper.AddUidByFqName("$sint16$", 4);
            m_UidMapper.AddUidByFqName("$uint32$", 5);
            m_UidMapper.AddUidByFqName("$sint32$", 6);
            m_UidMapper.AddUidByFqName("$uint64$", 7);
            m_UidMapper.AddUidByFqName("$sint64$", 8);
            m_UidMapper.AddUidByFqName("$float32$", 9);
            m_UidMapper.AddUidByFqName("$float64$", 10);


        }

        /// <summary>
        /// Each of these readers replaces its section with a new one built from the section
        /// header's version and lets it consume the payload length.
        /// </summary>
        void ReadCommUidMapping(BinaryReader br, SectionInformation sectionInfo, bool strippedImage)
        {
            m_CommunicationUidSection = new CommunicationUidSection(this, sectionInfo.SectionCustomDataLikeVersion);
            m_CommunicationUidSection.ReadContent(br, sectionInfo.SectionLength - 16, strippedImage);
        }

        void ReadRealTimePartitionCommunications(BinaryReader br, SectionInformation sectionInfo, bool strippedImage)
        {
            m_RealTimePartitionCommunications = new RealTimeCommunicationSection(this, sectionInfo.SectionCustomDataLikeVersion);
            m_RealTimePartitionCommunications.ReadContent(br, sectionInfo.SectionLength - 16, strippedImage);
        }

        void ReadIntegrationPartitionCommunications(BinaryReader br, SectionInformation sectionInfo, bool strippedImage)
        {
            m_IntegrationPartitionCommunicationSection =
                new IntegrationCommunicationSection(this);
            m_IntegrationPartitionCommunicationSection.ReadContent(br, sectionInfo.SectionLength - 16, strippedImage);
        }

        void ReadServerCommunications(BinaryReader br, SectionInformation sectionInfo, bool strippedImage)
        {
            m_ServerCommunicationSection = new ServerCommunicationSection(this, sectionInfo.SectionCustomDataLikeVersion);
            m_ServerCommunicationSection.ReadContent(br, sectionInfo.SectionLength - 16, strippedImage);

        }

        private void ReadVmImage(BinaryReader br, SectionInformation sectionInfo, bool strippedImage)
        {

            // The section receives a buffer of the payload size before reading. The UidMapper is
            // then rebuilt with the same stripped flag, since later writes pass it to every
            // section.
            m_VmImageSection = new VmImageSection(this, sectionInfo.SectionCustomDataLikeVersion, new byte[sectionInfo.SectionLength - 16], null, false);
            m_VmImageSection.ReadContent(br, sectionInfo.SectionLength - 16, strippedImage);

            FillUidMapper(strippedImage);
        }

        private void ReadExecParamSection(BinaryReader br, SectionInformation sectionInfo, bool strippedImage)
        {
            m_ExecParamsSection = new ExecutionParamsSection(this, sectionInfo.SectionCustomDataLikeVersion);
            m_ExecParamsSection.ReadContent(br, sectionInfo.SectionLength - 16, strippedImage);
        }

        /// <summary>
        /// Reads the 16-byte section header: marker, total length, and a 64-bit version-like value.
        /// With alignment on, the position is rounded up to a multiple of 8; for example, 45
        /// becomes 48 and 48 stays 48.
        /// </summary>
        public static SectionInformation ReadSectionInfo(Endianness endianness, BinaryReader br, bool alignTo8Bytes)
        {
            SectionInformation si = new SectionInformation();
            if (alignTo8Bytes)
            {
                //Align to 8 bytes.

                uint mod = ((uint)br.BaseStream.Position + 7);
                br.BaseStream.Position = mod - mod % 8;
            }


            si.Marker = GenericBitConverter.ReadUInt32(endianness, br);
            si.SectionLength = GenericBitConverter.ReadUInt32(endianness, br);

            // StringMarker spells the marker's four bytes as characters, from most to least
            // significant.
            char c1 = (char)((si.Marker >> 24) & 0xFF);
            char c2 = (char)((si.Marker >> 16) & 0xFF);
            char c3 = (char)((si.Marker >> 8) & 0xFF);
            char c4 = (char)((si.Marker >> 0) & 0xFF);

            si.StringMarker = string.Format("{0}{1}{2}{3}", c1, c2, c3, c4);

            // A length below 16 cannot even cover this header, so it is rejected before the
            // version is read.
            if (si.SectionLength < 16)
            {
                throw new ExecutableImageException("Invalid image.");
            }

            si.SectionCustomDataLikeVersion = GenericBitConverter.ReadUInt64(endianness, br);

            return si;
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. The FileStream is read-write, which
        /// FillUpHeaderGaps needs in order to read the written bytes back.
        /// </summary>
        public void WriteToFile(String fileName, bool writeImageToParseToImage)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            {
                WriteToStream(fs, writeImageToParseToImage);
            }
        }
        /// <summary>
        /// The stream must be writable, readable and seekable, because the header is patched and
        /// the bytes are read back for the CRC. The VM image, communication UID, real-time
        /// communication and tasks sections are written without null checks, so they must be set;
        /// the others are optional. A null Channels list keeps the integration section, because the
        /// null-conditional comparison is then false.
        /// </summary>
        public void WriteToStream(Stream stream, bool writeImageToParseToImage)
        {
            if (IntegrationPartitionCommunications != null)
            {
                if (IntegrationPartitionCommunications.Channels?.Count == 0)
                {
                    // Don't write communication section without communication channels.
                    IntegrationPartitionCommunications = null;
                }
            }
            // The BinaryWriter is not disposed, so the caller's stream stays open after writing.
            BinaryWriter bw = new BinaryWriter(stream);
            CreateHeader(bw);

            if (m_ExecParamsSection == null)
            {
                throw new ExecutableImageException("Exec Params Section NULL");
            }

            // Relinks the current tasks section into the execution parameters before they are
            // written, replacing any earlier link.
            m_ExecParamsSection.Tasks = m_TasksSection;

            if(m_MetadataSection != null)
            {
                m_MetadataSection.Write(bw, m_UidMapper);
            }

            m_ExecParamsSection.Write(bw, m_UidMapper);

            m_VmImageSection.WriteImageToParseToImage = writeImageToParseToImage;
            m_VmImageSection.Write(bw, m_UidMapper);

            m_CommunicationUidSection.Write(bw, m_UidMapper);
            m_RealTimePartitionCommunications.Write(bw, m_UidMapper);
            if (m_IntegrationPartitionCommunicationSection != null)
            {
                m_IntegrationPartitionCommunicationSection.Write(bw, m_UidMapper);
            }

            if (m_ServerCommunicationSection != null)
            {
                m_ServerCommunicationSection.Write(bw, m_UidMapper);
            }

            m_TasksSection.Write(bw, m_UidMapper);

            if (m_HistorySection != null)
            {
                m_HistorySection.Write(bw, m_UidMapper);
            }
            if (m_LcdMenuSection != null)
            {
                m_LcdMenuSection.Write(bw, m_UidMapper);
            }

            if (m_AlarmsSection != null)
            {
                m_AlarmsSection.Write(bw, m_UidMapper);
            }
            if(m_VariableSaving != null)
            {
                m_VariableSaving.Write(bw, m_UidMapper);
            }

            if(m_EthSerialConverter != null)
            {
                m_EthSerialConverter.Write(bw, m_UidMapper);
            }

            // Ends the section list; ReadContent does not stop before it has seen this marker.
            EofSection eof = new EofSection(this);
            eof.Write(bw, m_UidMapper);

            // Must run last, once every byte exists, because the length and CRC cover the whole
            // image.
            FillUpHeaderGaps(bw);
        }

        /// <summary>
        /// Writes the total length at offset 16, then reads bytes 6 to the end and writes their
        /// CRC, seeded with 0xFFFF, at offset 4. The length is patched first so that it is included
        /// in the checksum. The CRC field lies before offset 6 and is excluded, as in ReadContent.
        /// </summary>
        private void FillUpHeaderGaps(BinaryWriter bw)
        {
            //length
            long pos = bw.Seek(0, SeekOrigin.End);

            bw.Seek(HeaderOffset_ImageLength, SeekOrigin.Begin);
            GenericBitConverter.WriteUInt32(Endianness, (uint)pos, bw);

            //crc
            bw.BaseStream.Seek(6, SeekOrigin.Begin);


            byte[] imageBytes = new byte[pos - 6];
            bw.BaseStream.Read(imageBytes, 0, imageBytes.Length);

            UInt16 calcCrc = ModbusCrc.CalculateCrc(imageBytes, 0, imageBytes.Length, 0xFFFF);


            bw.Seek(4, SeekOrigin.Begin);
            GenericBitConverter.WriteUInt16(Endianness, calcCrc, bw);
        }

        /// <summary>
        /// FileMode.Open requires the file to exist; the file is closed after reading.
        /// </summary>
        public static SharkExecutableImage ReadFromFile(String fileName, bool strippedImage, Action<SharkExecutableImage> onInit = null)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                return ReadFromStream(fs, strippedImage, onInit);
            }
        }
        /// <summary>
        /// The onInit callback runs on the empty instance before parsing, so it can register
        /// creators or preset sections that ReadContent then reuses. Disposing the BinaryReader
        /// also closes the passed stream.
        /// </summary>
        public static SharkExecutableImage ReadFromStream(Stream stream, bool strippedImage, Action<SharkExecutableImage> onInit = null, OemParametersStorage oemStorage = null)
        {
            using (BinaryReader br = new BinaryReader(stream))
            {
                SharkExecutableImage imgFile = new SharkExecutableImage(oemStorage);

                if(onInit != null)
                {
                    onInit(imgFile);
                }

                imgFile.ReadContent(br, strippedImage);

                return imgFile;
            }
        }

        /// <summary>
        /// The lock keeps concurrent additions from losing updates to the running total.
        /// </summary>
        private object m_MappedVariableLock = new object();
        internal void IncreaseMappedVariablesTotalCount(uint add)
        {
            lock(m_MappedVariableLock)
            {
                m_MappedVariableTotalCount += add;
            }
        }
    }
}
