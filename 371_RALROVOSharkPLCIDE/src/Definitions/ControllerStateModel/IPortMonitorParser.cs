using System;
using System.Linq;
using System.Text;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    // ReSharper disable once InconsistentNaming
    public enum KnowPMTags : int
    {
        /// <summary>
    /// Marks that PM packets were lost because the PM log file is full (applies to PM Standard Configuration logging).
    /// </summary>
    Overflow = 0x1,

        /// <summary>
    /// (OBSOLETE) Free space to be compatible with Win32 tags.
    /// </summary>
    Free = 0x2,

        /// <summary>
    /// Data begin to send.
    /// </summary>
    SendRawData = 0x8001,

        /// <summary>
    /// Data begin to receive.
    /// </summary>
    ReceiveRawData = 0x8002,

        /// <summary>
    /// Port initialization.
    /// </summary>
    PortInit = 0x8003,

        /// <summary>
    /// Port faulted.
    /// </summary>
    PortFailed = 0x8004,

        /// <summary>
    /// Operation timeout.
    /// </summary>
    Timeout = 0x8005,

        /// <summary>
    /// Detected a wrong MODBUS/TCP telegram.
    /// </summary>
    WrongTelegram = 0x8006,

        /// <summary>
    /// IO control code.
    /// </summary>
    PortIoCtl = 0x8007,

        /// <summary>
    /// Failed to connect to the device (TCP/IP or RFC transports).
    /// </summary>
    FailedToConnect = 0x8008,

        /// <summary>
    /// Group read operation.
    /// </summary>
    GroupRead = 0x8009,

        /// <summary>
    /// Group write operation.
    /// </summary>
    GroupWrite = 0x800A,

        /// <summary>
    /// The write operation failed, it will not be repeated by the driver.
    /// </summary>
    WriteFailed = 0x800B,

        /// <summary>
    /// Send operation truncated.
    /// </summary>
    SendTruncated = 0x800C,

        /// <summary>
    /// Receive operation truncated.
    /// </summary>
    ReceiveTruncated = 0x800D,

        /// <summary>
    /// PM Monitor Entry Data for RelativeTime.
    /// </summary>
    RelativeTime = 0x8007,

        /// <summary>
    /// PM Monitor Entry Data for AbsoluteTime.
    /// </summary>
    AbsoluteTime = 0x8008,

        /// <summary>
    /// Driver specific tags, starts with this value.
    /// </summary>
    DriverSpecific = 0x8080,

        /// <summary>
    /// Sent data represented with up to 10 hex numbers.
    /// </summary>
    EncodedSendRawData = 0x8100,

        /// <summary>
    /// Received data represented with up to 10 hex numbers.
    /// </summary>
    DecodedReceiveRawData = 0x8101,
    }

    /// <summary>
    /// Ways a port-monitor entry is rendered as text.
    /// </summary>
    public enum PortMonitorOutputFormat : int
    {
        /// <summary>
    /// Represent entry as (maximal length 72 chars):<br/>
    /// HHHHHHHHHHHHHHHH, where H is 'xx' for the hexadecimal byte value or 'yy' for character<br/>
    /// xx+ TAB[12]: yyyyyyyyyyyyyyyy (where x is always 2 hex chars and y is a character)
    /// </summary>
    Ascii = 0,

        /// <summary>
    /// Represent the same like ASCII format expect that characters with bit 7 are represented with ~.
    /// </summary>
    AsciiD7 = 1,

        /// <summary>
    /// Represent entry as binary (di1 dh1 di2 dh2 di3 dh3..).
    /// </summary>
    Hex = 2,

        /// <summary>
    /// Represent entry as binary (dh1 di1 ~ dh2 di2 ~ dh3 di3...).
    /// </summary>
    Hex2 = 3,

        /// <summary>
    /// Special non-API output format, which is available in Line 3000 and Shark PLC.<br/>
    /// Logs are displayed as decimal numbers divided by spaces.
    /// </summary>
    Decimal = 4,

        /// <summary>
    /// Modbus/RTU telegrams are made more understandable by adding a delimiter where the transmission pauses occur.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Under Modbus/RTU, the break required between messages is 3.5 chars times.
    /// In PM entries, this break may arize in any random place in the middle of
    /// a message (because it spawns portion of the packet's data) or between messages.
    /// A third option is that it exactly marks the end of a packet.
    /// This is important because it is easy to mistake it for a two-byte CRC.
    /// </para>
    /// <para>
    /// When a Modbus/RTU packet is decoded from the PM log, the long breaks are
    /// marked in it as accent symbols (a Latin letter with ~ above), with the
    /// corresponding pausing time in milliseconds presented in square brackets.
    /// However, when a PM entry merely ends with a pause smaller than a message
    /// abort time, it is deemed a message end and is marked as ~.
    /// </para>
    /// <para>
    /// As some legitimate delays within a message can appear too,
    /// it is debatible whether these decodings needs to be trusted or not.
    /// However, spurious messages (with 32 and 128 dummy bytes) and packets with CRC errors
    /// are clearly distinguishable, so this decoded usually helps to reverse-engineer
    /// the MODBUS/RTU protocol correctly and quickly.
    /// </para>
    /// </remarks>
    Modbus = 5
    }

    public interface IPortMonitorParserContext
    {
        RALROVO.ApplicationModel.Infrastructure.Document.Item Channel { get; }
    }

    /// <summary>
    /// Turns port-monitor entries into text lines for one protocol, carrying state between entries
    /// in a context.
    /// </summary>
    public interface IPortMonitorParser
    {
        RALROVO.SharkPLC.IDE.Definitions.SolutionModel.Protocol AssignedProtocol { get; }

        /// <summary>
    /// Processes entry and returns the updated context
    /// </summary>
    IPortMonitorParserContext ProcessEntry(PortMonitorEntry entry, IPortMonitorParserContext context, System.Action<string> onProcessed);

        /// <summary>
        /// Call once per channel; pass the result into ProcessEntry and keep the context it returns
        /// for the next entry.
        /// </summary>
        IPortMonitorParserContext CreateContext(RALROVO.ApplicationModel.Infrastructure.Document.Item channel);
    }
}

namespace RALROVO.SharkPLC.IDE.Definitions.PortMonitor
{
    // ReSharper disable once InconsistentNaming
    public enum PortMonitorTagTime : int
    {
        WithoutTime,
        Present,
        // The other names of the views and parsers (371, 424): no time is without time, a known time is
        // present; a tag carrying its own timestamp gets nothing added (a new value)
        NoTime = WithoutTime,
        TimeKnown = Present,
        Timestamp = 2
    }
}
