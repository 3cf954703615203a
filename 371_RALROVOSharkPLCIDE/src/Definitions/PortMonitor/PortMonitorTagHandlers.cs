/*
 * Turns port-monitor entries into display text through a set of handlers, each bound to one tag
 * number and, optionally, to a protocol. PortMonitorHandlers is one shared instance whose
 * constructor asks the application's MEF container to fill it with every exported
 * PortMonitorTagHandler. GetHandler picks the handler for a protocol and tag. That handler's
 * ProcessTag then writes the text for an entry and returns true, or returns false when the entry's
 * tag is not its own. Some handlers also override ParseTagData to decode a structured payload into
 * entry.ValueBase before it is shown.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Solution;

namespace RALROVO.SharkPLC.IDE.Definitions.PortMonitor
{
    /// <summary>
    /// Base for all tag handlers. Tag and AssignedProtocol come from the constructor, and a null
    /// protocol lets GetHandler use the handler for any protocol.
    /// </summary>
    public abstract class PortMonitorTagHandler
    {
        public static readonly DateTime MinimumValidTimestamp = new DateTime(2000, 1, 1);
        public PortMonitorTagHandler(int tag, Protocol assignedProtocol)
        {
            Tag = tag;
            AssignedProtocol = assignedProtocol;
        }

        public abstract bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed);
        public int Tag { get; internal set; }
        public Protocol AssignedProtocol { get; internal set; }

        /// <summary>
        /// Present unless a handler overrides it; the overflow and free-buffer handlers report
        /// WithoutTime.
        /// </summary>
        public virtual PortMonitorTagTime TimeStatus
        {
            get { return PortMonitorTagTime.Present; }
        }

        /// <summary>
        /// The default declines parsing and returns false without touching offset or entry.
        /// </summary>
        public virtual bool ParseTagData(int tagNumber, byte[] data, ref int offset, int contentLength, PortMonitorEntry entry)
        {
            return false;
        }
    }

    public sealed class PortMonitorHandlers
    {

        /// <summary>
        /// Created during type initialisation, so the import in the constructor runs once for this
        /// shared instance.
        /// </summary>
        private static readonly PortMonitorHandlers m_Current = new PortMonitorHandlers();

        public static PortMonitorHandlers Current
        {
            get { return m_Current; }
        }

        /// <summary>
        /// Filled by ComposeParts in the constructor and null until then. The Lazy wrappers delay
        /// creating each handler until its Value is read.
        /// </summary>
        [ImportMany]
        private Lazy<PortMonitorTagHandler>[] m_PortMonitorTagHandlers;

        /// <summary>
        /// Exposes the imported array itself, including lazy entries not yet created.
        /// </summary>
        public Lazy<PortMonitorTagHandler>[] TagHandlers
        {
            get { return m_PortMonitorTagHandlers; }
        }


        /// <summary>
        /// Composition must finish here, because TagHandlers reads straight from the imported
        /// field.
        /// </summary>
        public PortMonitorHandlers()
        {
            ApplicationModel.Infrastructure.GlobalContext.Container.ComposeParts(this);
        }

        /// <summary>
        /// First looks for a handler with this tag whose protocol has the same Name, then for one
        /// with this tag and no protocol, and returns null when neither exists. Reading Value
        /// inside the predicates creates each handler it examines. For example, tag 1 with any
        /// protocol falls through to OverflowTagHandler, which has no protocol.
        /// </summary>
        public PortMonitorTagHandler GetHandler(Protocol protocol, int tagNumber)
        {
            var tagHandler = Current.TagHandlers.FirstOrDefault(x => x.Value.Tag == tagNumber && x.Value.AssignedProtocol != null && x.Value.AssignedProtocol.Name == protocol.Name);
            if (tagHandler == null)
            {
                tagHandler = Current.TagHandlers.FirstOrDefault(x => x.Value.Tag == tagNumber && x.Value.AssignedProtocol == null);
            }
            if (tagHandler == null)
            {
                return null;
            }
            return tagHandler.Value;
        }

    }

    /// <summary>
    /// The Export attribute lets the ImportMany field collect it; it is registered for tag 1 and
    /// any protocol.
    /// </summary>
    [Export(typeof(PortMonitorTagHandler))]
    public class OverflowTagHandler : PortMonitorTagHandler
    {
        public override PortMonitorTagTime TimeStatus
        {
            get { return PortMonitorTagTime.WithoutTime; }
        }

        /// <summary>
        /// Produces text only for a numeric value that is non-zero; a zero or non-numeric value
        /// returns false even when the tag matches.
        /// </summary>
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag && entry.ValueBase != null && entry.ValueBase is PMValueNumeric && (entry.ValueBase as PMValueNumeric).Value != 0)
            {
                processed += GT._("Port monitor internal buffer overflow");
                return true;
            }
            return false;
        }
        public OverflowTagHandler()
            : base(1, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class BufferFreeTagHandler : PortMonitorTagHandler
    {
        public override PortMonitorTagTime TimeStatus
        {
            get { return PortMonitorTagTime.WithoutTime; }
        }

        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                int value = (entry.ValueBase as PMValueNumeric).Value;
                // Values above 4096 bytes are shown in kB with one decimal place, so 5120 gives
                // "5.0 kB" and 4096 gives "4096 B". result is copied into processed.
                string result = value > 0x1000
                                   ? String.Format("{0:0.0} kB", (value / 1024.0))
                                   : String.Format("{0} B", value);
                processed = result;
                return true;


            }
            return false;
        }
        public BufferFreeTagHandler()
            : base(2, null)
        {
        }
    }

    /// <summary>
    /// Not exported itself; the Send and Receive subclasses below carry the Export attribute, each
    /// with its own tag.
    /// </summary>
    public class RawDataTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {

                // The prefix depends on the tag the instance was built with: SendRawData gives the
                // send arrow and any other tag the receive arrow.
                processed += (Tag == (int)KnowPMTags.SendRawData) ? GT._("=> Send: ") : GT._("<= Recv: ");

                // The value's ToString supplies the payload text, such as octet data in its chosen
                // Format; a missing value shows ???.
                processed += entry.ValueBase != null ? entry.ValueBase.ToString() : "???";
                return true;
            }
            return false;
        }

        public RawDataTagHandler(KnowPMTags tag)
            : base((int)tag, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class SendRawDataTagHandler : RawDataTagHandler
    {
        public SendRawDataTagHandler()
            : base(KnowPMTags.SendRawData)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class ReceiveRawDataTagHandler : RawDataTagHandler
    {
        public ReceiveRawDataTagHandler()
            : base(KnowPMTags.ReceiveRawData)
        {
        }
    }

    /// <summary>
    /// Same pattern as RawDataTagHandler, for encoded traffic: EncodedSendRawData reads as sent and
    /// any other tag as received and decoded.
    /// </summary>
    public class EncodedDataTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {

                processed += (Tag == (int)KnowPMTags.EncodedSendRawData) ? GT._("=> Send encoded: ") : GT._("<= Recv decoded: ");
                
                processed += entry.ValueBase != null ? entry.ValueBase.ToString() : "???";
                return true;
            }
            return false;
        }

        public EncodedDataTagHandler(KnowPMTags tag)
            : base((int)tag, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class SendEncodedDataTagHandler : EncodedDataTagHandler
    {
        public SendEncodedDataTagHandler()
            : base(KnowPMTags.EncodedSendRawData)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class ReceiveEncodedDataTagHandler : EncodedDataTagHandler
    {
        public ReceiveEncodedDataTagHandler()
            : base(KnowPMTags.DecodedReceiveRawData)
        {
        }
    }

    /// <summary>
    /// Handles port initialisation entries and parses their payload into a PMValueSerialInit.
    /// </summary>
    [Export(typeof(PortMonitorTagHandler))]
    public class PortInitTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                processed += GT._("Port Init") + " ";
                processed += entry.ValueBase != null ? entry.ValueBase.ToString() : "???";
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only tag number 0 is parsed here. A new PMValueSerialInit reads the structure from
        /// offset onward and is stored on the entry, and offset ends after the structure's closing
        /// tag. Other tag numbers return false and leave everything unchanged.
        /// </summary>
        public override bool ParseTagData(int tagNumber, byte[] data, ref int offset, int contentLength, PortMonitorEntry entry)
        {
            if (tagNumber == 0)
            {
                entry.ValueBase = new PMValueSerialInit(0, 0, 0, 0);
                entry.ValueBase.LoadValue(data, ref offset, contentLength);
                return true;
            }
            return false;
        }
        public PortInitTagHandler()
            : base(32771, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class PortFailedTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                processed += SH.Format(GT._("Port initialization failed (status {0})"), entry.ValueBase != null ? entry.ValueBase.ToString() : "69");
                return true;
            }
            return false;
        }
        public PortFailedTagHandler()
            : base(32772, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class TimeoutTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                processed += GT._("Timeout");
                return true;
            }
            return false;
        }
        public TimeoutTagHandler()
            : base(32773, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class WrongTelegramTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                processed += GT._("Wrong telegram, error code = ");
                processed += entry.ValueBase != null ? entry.ValueBase.ToString() : "???";
                return true;
            }
            return false;
        }
        public WrongTelegramTagHandler()
            : base(32774, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class PortIoCtlTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                processed += GT._("Port I/O Control - ");
                processed += entry.ValueBase != null ? entry.ValueBase.ToString() : "???";
                return true;
            }
            return false;
        }
        /// <summary>
        /// Like PortInitTagHandler.ParseTagData, but builds a PMValueSerialIoCtl. SetBreak and 0
        /// are only starting values, which LoadValue overwrites when the structure supplies them.
        /// </summary>
        public override bool ParseTagData(int tagNumber, byte[] data, ref int offset, int contentLength, PortMonitorEntry entry)
        {
            if (tagNumber == 0)
            {
                entry.ValueBase = new PMValueSerialIoCtl(SerialIoCtlCode.SetBreak, 0);
                entry.ValueBase.LoadValue(data, ref offset, contentLength);
                return true;
            }
            return false;
        }
        public PortIoCtlTagHandler()
            : base(32775, null)
        {
        }
    }
    
    [Export(typeof(PortMonitorTagHandler))]
    public class FailedToConnectTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                processed += GT._("Failed to connect");
                return true;
            }
            return false;
        }
        public FailedToConnectTagHandler()
            : base(32776, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class GroupReadTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                // The value's text is used as the group index in the message.
                processed += SH.Format(GT._("Read of group with index {0} skipped"), entry.ValueBase != null ? entry.ValueBase.ToString() : "???");
                return true;
            }
            return false;
        }
        public GroupReadTagHandler()
            : base(32777, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class GroupWriteTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                // Same as the group read message, for a skipped write.
                processed += SH.Format(GT._("Write of group with index {0} skipped"), entry.ValueBase != null ? entry.ValueBase.ToString() : "???");
                return true;
            }
            return false;
        }
        public GroupWriteTagHandler()
            : base(32778, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class WriteFailedTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            processed = "";
            if (entry.Tag == Tag)
            {
                processed += GT._("Write failed");
                return true;
            }
            return false;
        }
        public WriteFailedTagHandler()
            : base(32779, null)
        {
        }
    }

    /// <summary>
    /// The pattern is not passed through GT._; only the Send or Recv word is translated, and both
    /// directions begin with the same arrow.
    /// </summary>
    public class TruncatedDataTagHandler : PortMonitorTagHandler
    {
        public override bool ProcessTag(RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry entry, out string processed)
        {
            if (entry.Tag == Tag)
            {
                // The value's text is reported as the data length in bytes.
                processed = string.Format("=> {0} truncated, data length = {1} bytes", Tag == (int)KnowPMTags.SendTruncated ? GT._("Send") : GT._("Recv"),
                    entry.ValueBase != null ? entry.ValueBase.ToString() : "???");
                return true;
            }
            processed = string.Empty;
            return false;
        }

        public TruncatedDataTagHandler(KnowPMTags tag)
            : base((int)tag, null)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class SendTruncatedTagHandler : TruncatedDataTagHandler
    {
        public SendTruncatedTagHandler()
            : base(KnowPMTags.SendTruncated)
        {
        }
    }

    [Export(typeof(PortMonitorTagHandler))]
    public class ReceiveTruncatedTagHandler : TruncatedDataTagHandler
    {
        public ReceiveTruncatedTagHandler()
            : base(KnowPMTags.ReceiveTruncated)
        {
        }
    }
}
