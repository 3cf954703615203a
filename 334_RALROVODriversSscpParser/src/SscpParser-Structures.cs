/*
 * Holds the data the SSCP parser reads and writes: metadata requests and results, transfer
 * properties, alarm items, device identity, endpoints, statistics, debug stacks and history
 * values. Nearly all are plain structs or classes whose constructors copy arguments into public
 * fields. The real logic is in the two version classes, which unpack bit-packed 32-bit words and
 * compare field by field, and in PlcBasicInfo, whose constructors fill different sets of defaults.
 * The static Empty members of classes (PlcBasicInfo, PlcStatistics) are single shared mutable
 * objects, while the struct Empty members are default values copied on each read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace RALROVO.Drivers.SscpParser
{
    public struct VariableMetadataRequest
    {
        public uint Uid;
        /// <summary>
        /// Stores the caller's array itself, not a copy, so later edits to that array show through
        /// the request.
        /// </summary>
        public VariableMetadataId[] Metadata;

        public VariableMetadataRequest(uint uid, VariableMetadataId[] metadata)
        {
            Uid = uid;
            Metadata = metadata;
        }
    }

    public struct VariableMetadataStruct
    {
        public uint Uid;
        public VariableMetadataId MetadataId;
        public ErrorCodes Status;
        /// <summary>
        /// Status is kept per uid and metadata id, alongside RawValue, so each entry carries its
        /// own outcome; RawValue is left undecoded here.
        /// </summary>
        public byte[] RawValue;

        public VariableMetadataStruct(uint uid, VariableMetadataId metadataId, ErrorCodes status, byte[] rawValue)
        {
            Uid = uid;
            MetadataId = metadataId;
            Status = status;
            RawValue = rawValue;
        }
    }

    public struct ProjectMetadataStruct
    {
        public ProjectMetadataId MetadataId;
        public ErrorCodes Status;
        public byte[] RawValue;

        public ProjectMetadataStruct(ProjectMetadataId metadataId, ErrorCodes status, byte[] rawValue)
        {
            MetadataId = metadataId;
            Status = status;
            RawValue = rawValue;
        }
    }

    public struct DataTransferProperties
    {
        public uint Size;
        public DateTime TimeStamp;
        public ushort Crc;
        public ushort CalculatedCrc;

        public DataTransferProperties(uint size, DateTime timeStamp, ushort crc)
        {
            Size = size;
            TimeStamp = timeStamp;
            Crc = crc;
            // Not taken from the caller: it starts at 0xffff whatever Crc is, so Crc and
            // CalculatedCrc match straight after construction only when Crc is 0xffff.
            CalculatedCrc = 0xffff;
        }
    }

    public struct AlarmIdentification
    {
        public uint Uid;
        public uint Offset;

        public AlarmIdentification(uint uid, uint offset)
        {
            Uid = uid;
            Offset = offset;
        }
    }

    public struct AlarmCommandDefinition
    {
        public uint Uid;
        public uint Offset;
        public AlarmCommand Command;

        public AlarmCommandDefinition(uint uid, uint offset, AlarmCommand command)
        {
            Uid = uid;
            Offset = offset;
            Command = command;
        }
    }

    public struct AlarmLogItem
    {
        public DateTime Timestamp;
        public string Identification;
        public uint CommUid;
        public uint Offset;
        public uint State;
        public string ClientIdentification;
        public string Note;

        public override string ToString()
        {
            // Placeholders 5 and 6 put CommUid and Offset in parentheses after Identification,
            // e.g. 'Ident: Pump (12-3)'; Timestamp uses the current culture's DateTime format.
            return string.Format("Time: {0}, Ident: {1} ({5}-{6}), State: {2}, ClientId: {3}, Note: {4}", this.Timestamp.ToString(), this.Identification, this.State, this.ClientIdentification, this.Note, this.CommUid, this.Offset);
        }
    }

    /// <summary>
    /// Runtime version made of five unsigned fields fixed at construction; Empty is true only when
    /// all five are zero, as new PlcBasicInfoVersion(0) gives.
    /// </summary>
    public class PlcBasicInfoVersion
    {
        private uint m_Major;
        private uint m_Minor;
        private uint m_Day;
        private uint m_Month;
        private uint m_Revision;

        public uint Major { get { return m_Major; } }
        public uint Minor { get { return m_Minor; } }
        public uint Day { get { return m_Day; } }
        public uint Month { get { return m_Month; } }
        public uint Revision { get { return m_Revision; } }

        public bool Empty { get { return Major == 0 && Minor == 0 && Day == 0 && Month == 0 && Revision == 0; } }

        /// <summary>
        /// (375's runtime upload warns when the device's or the IDE's runtime is one): a night build is a
        /// version without its release date (day and month 0), not the empty one. No part gives the rule: chosen.
        /// </summary>
        public bool IsNightBuild { get { return !Empty && Day == 0 && Month == 0; } }

        public string VersionString
        {
            get
            {
                // Day and month are padded to two digits and joined without a dot, so major 1,
                // minor 2, day 5, month 3, revision 7 prints '1.2.0503.7'.
                return Major.ToString() + "." + Minor.ToString() + "." + Day.ToString("D2") + Month.ToString("D2") + "." + Revision.ToString();
            }
        }

        /// <summary>
        /// Parses classic 4-bit version (Version.R.DDMM)
        /// </summary>
        /// <param name="rawVersion">4-bit version</param>
        public PlcBasicInfoVersion(uint rawVersion)
        {
            // Bits from the top: major 29–31, minor 26–28, day 21–25, month 17–20, revision 0–16.
            // Example: 0x28A60007 gives major 1, minor 2, day 5, month 3, revision 7.
            m_Major = rawVersion >> 29;
            m_Minor = (rawVersion >> 26) & 0x7;
            m_Day = (rawVersion >> 21) & 0x1f;
            m_Month = (rawVersion >> 17) & 0xf;
            m_Revision = rawVersion & 0x1ffff;
        }

        /// <summary>
        /// Parses extended 5-bit version (Version.MR.DDMM) combined from main 4-bit version and 5-bit extended version
        /// </summary>
        /// <param name="rawVersion">4-bit version</param>
        /// <param name="extendedVersion">5-bit version</param>
        public PlcBasicInfoVersion(uint rawVersion, uint extendedVersion)
        {
            m_Major = rawVersion >> 29;
            // Minor takes its bits 3–7 from the extended word's bits 27–31 and its low three bits
            // from the raw word; revision takes bits 17–19 from extended bits 24–26. With raw
            // 0x28A60007 and extended 0x09000000, minor is 8|2 = 10 and revision is 0x20000 + 7 =
            // 131079.
            m_Minor = ((extendedVersion >> 24) & 0xf8) | ((rawVersion >> 26) & 0x7);
            m_Day = (rawVersion >> 21) & 0x1f;
            m_Month = (rawVersion >> 17) & 0xf;
            m_Revision = ((extendedVersion >> 7) & 0xe0000) | (rawVersion & 0x1ffff);
        }

        /// <summary>
        /// Takes the fields as given with no range check, so values wider than the packed layout (a
        /// minor above 7, say) are kept whole.
        /// </summary>
        public PlcBasicInfoVersion(uint major, uint minor, uint day, uint month, uint revision)
        {
            m_Major = major;
            m_Minor = minor;
            m_Day = day;
            m_Month = month;
            m_Revision = revision;
        }

        /// <summary>
        /// Returns 1, 0 or -1, comparing major, then minor, then revision, then month, then day, so
        /// revision outranks the release date. A minor of 0 on either side skips the minor test:
        /// 1.0 revision 9 against 1.5 revision 3 returns 1. A smaller nonzero minor, or any field
        /// smaller at its turn, falls through to -1. compareTo must not be null.
        /// </summary>
        public int Compare(PlcBasicInfoVersion compareTo)
        {
            if (this.Major > compareTo.Major)
            {
                return 1;
            }
            if (this.Major == compareTo.Major)
            {
                if (this.Minor > compareTo.Minor && this.Minor != 0 && compareTo.Minor != 0)
                {
                    return 1;
                }
                if (this.Minor == compareTo.Minor || this.Minor == 0 || compareTo.Minor == 0)
                {
                    if (this.Revision > compareTo.Revision)
                    {
                        return 1;
                    }
                    if (this.Revision == compareTo.Revision)
                    {
                        if (this.Month > compareTo.Month)
                        {
                            return 1;
                        }
                        if (this.Month == compareTo.Month)
                        {
                            if (this.Day > compareTo.Day)
                            {
                                return 1;
                            }
                            if (this.Day == compareTo.Day)
                            {
                                return 0;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        public override string ToString()
        {
            return VersionString;
        }
    }

    public class PlcBasicInfoFwVersion
    {
        private byte m_PartA;
        private byte m_PartB;
        private byte m_PartC;
        private ushort m_PartD;
        private PlcBasicInfoFwMaturity m_Maturity;
        /// <summary>
        /// True only when the constructor's packed word was 0; VersionString then prints '?' even
        /// though every part is zero.
        /// </summary>
        private bool m_UnknownFlag;

        public byte PartA { get { return m_PartA; } }
        public byte PartB { get { return m_PartB; } }
        public byte PartC { get { return m_PartC; } }
        public ushort PartD { get { return m_PartD; } }
        public PlcBasicInfoFwMaturity Maturity { get { return m_Maturity; } }
        /// <summary>
        /// One shared instance built from 0; the class exposes no setters, and PlcBasicInfo's
        /// parameterless constructor uses it as the default firmware version.
        /// </summary>
        private static PlcBasicInfoFwVersion m_Unknown = new PlcBasicInfoFwVersion(0);
        public static PlcBasicInfoFwVersion Unknown { get { return m_Unknown; } }

        public string VersionString
        {
            get
            {
                if (m_UnknownFlag)
                {
                    return "?";
                }

                string maturity;

                // The maturity nibble can hold 0–15, but only 0, 5, 0xa and 0xf are named; any
                // other value prints '?'.
                switch (Maturity)
                {
                    case PlcBasicInfoFwMaturity.Alpha:
                        maturity = "a";
                        break;
                    case PlcBasicInfoFwMaturity.Beta:
                        maturity = "b";
                        break;
                    case PlcBasicInfoFwMaturity.RC:
                        maturity = "rc";
                        break;
                    case PlcBasicInfoFwMaturity.Final:
                        maturity = "f";
                        break;
                    default:
                        maturity = "?";
                        break;
                };

                return string.Format("{0}.{1}.{2}.{3}{4}", PartA, PartB, PartC, PartD, maturity);
            }
        }

        public PlcBasicInfoFwVersion(uint version)
        {
            m_UnknownFlag = (version == 0);
            m_PartA = (byte)(version >> 28);
            m_PartB = (byte)((version >> 22) & 0x3F);
            m_PartC = (byte)((version >> 14) & 0xFF);
            m_PartD = (ushort)((version >> 4) & 0x3FF);
            m_Maturity = (PlcBasicInfoFwMaturity)(version & 0xF);
        }

        public PlcBasicInfoFwVersion(byte a, byte b, byte c, ushort d, PlcBasicInfoFwMaturity maturity)
        {
            m_UnknownFlag = false;
            m_PartA = a;
            m_PartB = b;
            m_PartC = c;
            m_PartD = d;
            m_Maturity = maturity;
        }

        public int Compare(PlcBasicInfoFwVersion compareTo)
        {
            if (this.PartA > compareTo.PartA)
            {
                return 1;
            }
            if (this.PartA == compareTo.PartA)
            {
                if (this.PartB > compareTo.PartB)
                {
                    return 1;
                }
                if (this.PartB == compareTo.PartB)
                {
                    if (this.PartC > compareTo.PartC)
                    {
                        return 1;
                    }
                    if (this.PartC == compareTo.PartC)
                    {
                        if (this.PartD > compareTo.PartD)
                        {
                            return 1;
                        }
                        if (this.PartD == compareTo.PartD)
                        {
                            if (this.Maturity > compareTo.Maturity)
                            {
                                return 1;
                            }
                            if (this.Maturity == compareTo.Maturity)
                            {
                                return 0;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        public override string ToString()
        {
            return VersionString;
        }
    }

    public class PlcIPEndpoint : IPlcEndpoint
    {
        /// <summary>
        /// Typed as EndPoint, so any endpoint kind can be stored; both it and the SSL flag stay
        /// settable after construction.
        /// </summary>
        private EndPoint m_IPEndPoint;
        private bool m_SSL;

        public System.Net.EndPoint IPEndPoint
        {
            get { return m_IPEndPoint; }
            set { m_IPEndPoint = value; }
        }
        public bool SSL { get { return m_SSL; } set { m_SSL = value; } }

        public PlcIPEndpoint(EndPoint ipEndPoint, bool ssl)
        {
            m_IPEndPoint = ipEndPoint;
            m_SSL = ssl;
        }
    }

    public class PlcSerialEndpoint : IPlcEndpoint
    {
        private string m_PortName;
        private int m_BaudRate;

        public string PortName { get { return m_PortName; } set { m_PortName = value; } }
        public int BaudRate { get { return m_BaudRate; } set { m_BaudRate = value; } }

        public PlcSerialEndpoint(string portName, int baudRate)
        {
            m_PortName = portName;
            m_BaudRate = baudRate;
        }
    }

    public class PlcBasicInfo
    {
        /// <summary>
        /// Set together only by the seven-argument constructor; the length is stored beside the
        /// array and not checked against it.
        /// </summary>
        public byte[] Configuration;
        public int ConfigurationLength;

        public uint MaxSupportedHwConfigurationVersion { get; set; }
        public uint MaxServerDataSize { get; set; }
        public Int64 SerialNumber { get; set; }
        public bool BigEndian { get; set; }
        public PlatformId PlatformId { get; set; }
        public int DeviceNumericId { get; set; }
        public PlcBasicInfoVersion RuntimeVersion { get; set; }
        public string Name { get; set; }
        public PlcBasicInfoFwVersion FirmwareVersion { get; set; }
        public DeviceClass[] Classes { get; set; }
        public byte SlaveAddress { get; set; }
        public ushort TcpServerPort { get; set; }
        public ushort SslServerPort { get; set; }
        public IPlcEndpoint EndPoint { get; set; }
        public string DnsHostname { get; set; }
        public LicenseStatus LicenseStatus { get; set; }

        /// <summary>
        /// Set true only by the constructors with arguments; the parameterless one, and so Empty,
        /// leaves it false.
        /// </summary>
        public bool Valid;

        public PlcBasicInfo()
        {
            this.Configuration = null;
            this.ConfigurationLength = 0;

            this.MaxSupportedHwConfigurationVersion = 1;
            this.MaxServerDataSize = 150;
            this.SerialNumber = 0;
            this.BigEndian = false;
            this.PlatformId = PlatformId.Unknown;
            this.DeviceNumericId = 0;
            this.Classes = null;
            this.SlaveAddress = 0;
            this.TcpServerPort = 12346;
            this.SslServerPort = 12347;
            this.EndPoint = null;
            this.DnsHostname = string.Empty;
            this.RuntimeVersion = new PlcBasicInfoVersion(0);
            this.FirmwareVersion = PlcBasicInfoFwVersion.Unknown;
            this.LicenseStatus = LicenseStatus.Unknown;
        }

        /// <summary>
        /// Chains to the full constructor with a null configuration and length 0.
        /// </summary>
        public PlcBasicInfo(Int64 serialNumber, IPlcEndpoint endPoint, bool bigEndian, PlatformId platformId, int devNumId)
            : this(serialNumber, endPoint, bigEndian, platformId, devNumId, null, 0)
        {
        }

        /// <summary>
        /// Sets identity, endpoint and configuration only. MaxServerDataSize,
        /// MaxSupportedHwConfigurationVersion and both ports stay 0, and Name, DnsHostname,
        /// FirmwareVersion and Classes stay null. The parameterless constructor instead gives 150,
        /// 1, 12346, 12347, an empty string and PlcBasicInfoFwVersion.Unknown. LicenseStatus stays
        /// 0, which is LicenseStatus.Unknown.
        /// </summary>
        public PlcBasicInfo(Int64 serialNumber, IPlcEndpoint endPoint, bool bigEndian, PlatformId platformId, int devNumId, byte[] configuration, int configurationLength)
        {
            this.Configuration = configuration;
            this.ConfigurationLength = configurationLength;
            this.BigEndian = bigEndian;
            this.PlatformId = platformId;
            this.DeviceNumericId = devNumId;
            this.EndPoint = endPoint;
            this.SerialNumber = serialNumber;
            this.RuntimeVersion = new PlcBasicInfoVersion(0);
            this.Valid = true;
        }

        public string PlatformString
        {
            get
            {
                // Enum name and numeric id, e.g. Linux with id 18 gives 'Linux/18'. A value with
                // several names (Linux and Linux_Intel) prints whichever name Enum.ToString picks,
                // and a value with no name prints as a number.
                return this.PlatformId.ToString() + "/" + this.DeviceNumericId.ToString();
            }
        }

        /// <summary>
        /// A single mutable object: assigning its properties changes what every reader of Empty
        /// sees; its Valid is false.
        /// </summary>
        public static readonly PlcBasicInfo Empty = new PlcBasicInfo();
    }

    public struct VariableDefinition
    {
        public uint Uid;
        public uint Offset;
        public uint Length;

        public VariableDefinition(uint uid, uint offset, uint length)
        {
            Uid = uid;
            Offset = offset;
            Length = length;
        }

        public override string ToString()
        {
            return string.Format("UID: {0}, Ofs: {1}, Len: {2}", Uid, Offset, Length);
        }
    }

    public struct RawHiLoValue
    {
        public VariableDefinition VariableItem;
        public byte[] Data;

        public RawHiLoValue(VariableDefinition identification, byte[] data)
        {
            VariableItem = identification;
            Data = data;
        }

        public override string ToString()
        {
            // Data prints through Object.ToString, which for a byte array gives its type name
            // rather than its bytes; a null array prints NULL.
            return string.Format("UID: {0}, Ofs: {1}, Len: {2} = Data: {3}", VariableItem.Uid, VariableItem.Offset, VariableItem.Length, (Data != null) ? Data.ToString() : "NULL");
        }
    }

    public class PlcStatisticsTorsaRix
    {
        public TcpClientStatus Status;
        public UInt32 RecordsSaved;
        public DateTime LastSaveTime;
        public DateTime LastRequestTime;
        public HistoryStorage ActualStorage;
        public DateTime LastSavedRecordTime;
    }

    public class PlcStatisticsProxy
    {
        public TcpClientStatus Status;
        public string ProxyId;
        public byte SlotsTotal;
        public byte SlotsFree;
    }

    public class PlcStatistics
    {
        public int Version;
        public byte NormalTaskCount;
        public byte MaxTaskId;
        public TimeSpan Uptime;
        public ulong RunningTasksMask;
        public ulong FailedTasksMask;
        public EvaluatorState EvalState;
        public RunMode RunMode;
        /// <summary>
        /// Kept as the raw UInt32; converting to the StartupFlags enum, whose base type is int,
        /// needs an unchecked cast for ColdStart's top bit 0x80000000.
        /// </summary>
        public UInt32 StartupFlags;
        public LicenseStatus LicenseStatus;

        public bool ContainsMemoryUsage;
        public UInt16 TotalHeap;
        public UInt16 FreeHeapBeforeLoad;
        public UInt16 FreeHeap;
        public UInt16 TotalCodeSpace;
        public UInt16 FreeCodeSpace;
        public UInt16 RetainSize;
        public UInt16 SectionVmexTotal;
        public UInt16 SectionRtcmTotal;
        public UInt16 SectionOtherTotal;
        public UInt16 AllocatorTotalSize;
        public UInt16 AllocatorFreeSpace;

        /// <summary>
        /// Null unless filled in, as in a new PlcStatistics; check for null before reading their
        /// fields.
        /// </summary>
        public PlcStatisticsTorsaRix TorsaRix;
        public PlcStatisticsProxy Proxy;

        public override string ToString()
        {
            // Shows only the state, the task counts, the uptime and the two masks; the masks print
            // in decimal, so a mask of 0b101 prints 5.
            return string.Format("Eval state: {0}, Normal task count:{1}, MaxID:{2}, Uptime: {3}, Running tasks mask: {4}, Failed tasks mask: {5}", this.EvalState, this.NormalTaskCount, this.MaxTaskId, this.Uptime, this.RunningTasksMask, this.FailedTasksMask);
        }

        /// <summary>
        /// Shared instance with public mutable fields, including null TorsaRix and Proxy.
        /// </summary>
        public static readonly PlcStatistics Empty = new PlcStatistics();
    }

    /// <summary>
    /// Flags: bits combine, so Ok with MoreSegmentsFollows is 5 and must be tested with HasFlag or
    /// a mask rather than with ==.
    /// </summary>
    [Flags]
    public enum BasicInfoResult : byte
    {
        Ok = 1,
        Error = (1 << 1),
        MoreSegmentsFollows = (1 << 2),
    };

    public enum BreakpointAction
    {
        Add = 0,
        Delete = 1,
        DeleteAll = 2,
        Modify = 3
    };

    public struct TaskStatistics
    {
        public byte TaskId;
        public ulong CycleCount;
        public TimeSpan LastCycleDuration;
        public TimeSpan AvgCycleDuration;
        public TimeSpan MinCycleDuration;
        public TimeSpan MaxCycleDuration;

        // Additional fields for debugging, present in v2 statistics
        public bool WaitingForDebugger;
        public uint DebuggerActualUid;
        public uint DebuggerActualOffset;

        /// <summary>
        /// Default value with every count zero and every duration TimeSpan.Zero; being a readonly
        /// struct field, each read is a copy, and the shared value can't be changed through it.
        /// </summary>
        public static readonly TaskStatistics Empty = new TaskStatistics();

        public override string ToString()
        {
            string cycle =  string.Format(
                            "Task ID: {0}" + Environment.NewLine +
                            "Cycle count: {1}" + Environment.NewLine +
                            "Last cycle: {2}" + Environment.NewLine +
                            "Avg cycle: {3}" + Environment.NewLine +
                            "Min cycle: {4}" + Environment.NewLine +
                            "Max cycle: {5}",
                            this.TaskId,
                            this.CycleCount,
                            this.LastCycleDuration,
                            this.AvgCycleDuration,
                            this.MinCycleDuration,
                            this.MaxCycleDuration);

            string debug = string.Format(
                            "Wait for debugger {0}" + Environment.NewLine +
                            "UID: {1}" + Environment.NewLine +
                            "Offset: {2}",
                            this.WaitingForDebugger,
                            this.DebuggerActualUid,
                            this.DebuggerActualOffset);

            // The cycle block and the debugger block are joined by one newline, giving nine lines
            // in all.
            return cycle + Environment.NewLine + debug;
        }
    }

    public struct ChannelEndpointStatistics
    {
        public TimeSpan AvgCycle;
        public TimeSpan MaxCycle;
        public TimeSpan MinCycle;
    }

    public struct ChannelStatistics
    {
        public uint ChannelId;
        public string ChannelName;
        public uint PacketSent;
        public uint PacketReceived;
        public uint PacketWrong;
        public uint BytesSent;
        public uint BytesReceived;
        public ChannelEndpointStatistics[] Endpoints;
        public byte[] PortMonitorData;

        /// <summary>
        /// Default value: ChannelName, Endpoints and PortMonitorData are null and every counter is
        /// 0.
        /// </summary>
        public static readonly ChannelStatistics Empty = new ChannelStatistics();

        public override string ToString()
        {
            return string.Format("Channel ID: {0}", this.ChannelId);
        }
    }

    public struct UidOffsetPair
    {
        public uint Uid;
        public uint Offset;

        public UidOffsetPair(uint uid, uint offset)
        {
            this.Uid = uid;
            this.Offset = offset;
        }

        public override string ToString()
        {
            // Prints uid and offset as '[12:3]'.
            return string.Format("[{0}:{1}]", this.Uid, this.Offset);
        }
    }

    public struct CompStackElement
    {
        public CompStackElementType StType;
        /// <summary>
        /// Untyped value; StType is the only record of its kind, and ToString prints '&lt;type&gt;:
        /// &lt;value&gt;', e.g. 'U32: 7'.
        /// </summary>
        public Object Value;

        public CompStackElement(CompStackElementType stType, Object value)
        {
            this.StType = stType;
            this.Value = value;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.StType, this.Value);
        }
    }

    public struct StackInformation
    {
        /// <summary>
        /// Default value: both lists null, TaskId 0 and ErrCode NoError, since NoError is 0.
        /// </summary>
        public static readonly StackInformation Empty = new StackInformation();

        public ExceptionErrorCode ErrCode;
        public byte TaskId;
        public List<UidOffsetPair> CallStack;
        public List<CompStackElement> CompStack;
    }

    public class DriverCommandProgress
    {
        public double CompletionStatus;
        public byte[] OptionalData;

        public DriverCommandProgress()
        {
            this.CompletionStatus = 0;
            this.OptionalData = null;
        }
    }

    public class HistoryVariableDefinition
    {
        public uint Uid;
        public uint SkipNumberOfRecords;
        public uint MaxNumberOfRecords;

        public HistoryVariableDefinition(uint uid, uint skipNumberOfRecords, uint maxNumberOfRecords)
        {
            Uid = uid;
            SkipNumberOfRecords = skipNumberOfRecords;
            MaxNumberOfRecords = maxNumberOfRecords;
        }
    }

    /// <summary>
    /// The outer key is a timestamp and the inner map ties a uid to its raw value bytes; as with
    /// any Dictionary, Add with a timestamp already present throws, while the indexer replaces the
    /// entry.
    /// </summary>
    public class HistoryCollections : Dictionary<DateTime, Dictionary<uint, byte[]>> // DateTime, Dictionary<Uid, Value>
    {
        /// <summary>
        /// Side maps keyed by uid, kept apart from the timestamped values; nothing in this class
        /// fills or reads them, so the code that fills the collection must keep them in step.
        /// </summary>
        private Dictionary<uint, DateTime> m_MaximalTimeStamp = new Dictionary<uint, DateTime>(); // Uid, DateTime
        private Dictionary<uint, uint> m_NextOffsetMap = new Dictionary<uint, uint>(); // Uid, Offset

        public Dictionary<uint, DateTime> MaximalTimeStamp { get { return m_MaximalTimeStamp; } }
        public Dictionary<uint, uint> NextOffsetMap { get { return m_NextOffsetMap; } }
    }
}
