/*
 * Holds what the client knows about one PLC: its serial number, byte order, platform and device
 * identifiers, ports, network endpoint, an optional configuration byte block and the runtime
 * version. The parameterless constructor produces an unidentified record whose Valid flag stays
 * false, and the shared Empty instance is built that way. The identifying constructors set Valid
 * to true. BasicInfoResult is a flags byte, so Ok, Error and MoreSegmentsFollows can be combined
 * in one value. PlatformString joins the two enum names with a slash, for example
 * "Linux/Linux_Mxio".
 */
using System;
using System.Net;

namespace RALROVO.Drivers.SscpParser
{
    /// <summary>
    /// 
    /// </summary>
    public class PlcBasicInfo
    {
        /// <summary>
        /// 
        /// </summary>
        public static readonly PlcBasicInfo Empty = new PlcBasicInfo();

        /// <summary>
        /// 
        /// </summary>
        public long SerialNumber { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public bool BigEndian { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public PlatformId PlatformId { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public DeviceId DeviceId { get; set; }
        /// <summary>
        /// 
        /// </summary>
        public PlcBasicInfoVersion RuntimeVersion { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public byte[] Configuration;

        /// <summary>
        /// 
        /// </summary>
        public int ConfigurationLength;

        /// <summary>
        /// 
        /// </summary>
        public bool Valid;

        /// <summary>
        /// 
        /// </summary>
        public string PlatformString { get { return PlatformId + "/" + DeviceId; } }

        /// <summary>
        /// 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public byte SlaveAddress { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ushort TcpServerPort { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public ushort SslServerPort { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public EndPoint EndPoint { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public PlcBasicInfo()
        {
            // These defaults describe no known device: PlatformId.Unknown with DeviceId.Generic.
            // Valid is not assigned here, so it keeps its default of false.
            SerialNumber = 0;
            BigEndian = false;
            PlatformId = PlatformId.Unknown;
            DeviceId = DeviceId.Generic;
            SlaveAddress = 0;
            // Only this constructor sets the ports, to 12346 and 12347. The identifying
            // constructors leave both ports and SlaveAddress at 0 and Name at null.
            TcpServerPort = 12346;
            SslServerPort = 12347;
            EndPoint = null;
            Configuration = null;
            ConfigurationLength = 0;
            // A raw version of 0 decodes to all-zero parts, so RuntimeVersion.Empty reports true
            // until another version is assigned through the setter.
            RuntimeVersion = new PlcBasicInfoVersion(0);
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="endPoint"></param>
        /// <param name="bigEndian"></param>
        /// <param name="platformId"></param>
        /// <param name="devId"></param>
        public PlcBasicInfo(long serialNumber, EndPoint endPoint, bool bigEndian, PlatformId platformId, DeviceId devId)
            :this(serialNumber, endPoint, bigEndian, platformId, devId, null, 0)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="endPoint"></param>
        /// <param name="bigEndian"></param>
        /// <param name="platformId"></param>
        /// <param name="devId"></param>
        /// <param name="configuration"></param>
        /// <param name="configurationLength"></param>
        public PlcBasicInfo(long serialNumber, EndPoint endPoint, bool bigEndian, PlatformId platformId, DeviceId devId, byte[] configuration, int configurationLength)
        {
            // ConfigurationLength is stored as given and is not checked against the array. The
            // five-argument overload passes null and 0.
            Configuration = configuration;
            ConfigurationLength = configurationLength;
            BigEndian = bigEndian;
            PlatformId = platformId;
            DeviceId = devId;
            EndPoint = endPoint;
            SerialNumber = serialNumber;
            // RuntimeVersion starts out empty here as well; only the public setter can give it a
            // decoded version.
            RuntimeVersion = new PlcBasicInfoVersion(0);
            // Valid becomes true only in this constructor, which marks a record built from real
            // identifying data.
            Valid = true;
        }
    }

    /// <summary>
    /// 
    /// </summary>
    [Flags]
    public enum BasicInfoResult : byte
    {
        /// <summary>
        /// These are distinct bits, so a value such as 0x5 means Ok with MoreSegmentsFollows also
        /// set.
        /// </summary>
        Ok = 0x1,
        Error = 0x2,
        MoreSegmentsFollows = 0x4
    }
}
