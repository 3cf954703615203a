/*
 * Builds display models for a controller's alarm points and for decoded port-monitor values.
 * AlarmsModel.Refresh rebuilds a tree in which AlarmPathModel nodes stand for the parent variables
 * of each alarm variable, and AlarmPointModel leaves hold the alarm definitions. Every node keeps
 * its parent object, so ParentController can walk up to the AlarmsModel and its controller. The
 * PMValue classes share a LoadValue contract: they read their content from a byte buffer starting
 * at offset and move offset past what they consumed, so a caller can decode values one after
 * another from the same buffer. ToString on each value gives the text shown for it, and
 * PMValueOctetData renders its bytes in the Format set on the base class.
 */
using System.Linq;
using System.Text;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{

    /// <summary>
    /// Root of the alarm tree for one controller. Its Alarms list holds top-level path nodes, plus
    /// point nodes for alarm variables that have no parents.
    /// </summary>
    public class AlarmsModel : RALROVO.Core.Utility.PropertyChangedNotifierBase, RALROVO.Core.Utility.IUpdatable<AlarmsModel>
    {
        private Core.Collections.ObservableCollectionEx<IAlarmInfoItem> m_Alarms = new Core.Collections.ObservableCollectionEx<IAlarmInfoItem>();

        /// <summary>
        /// Held as a reference rather than as the item itself; Controller resolves it on each read
        /// and returns null when no reference was obtained.
        /// </summary>
        private readonly SolutionModel.ItemReference m_ControllerReference;

        public Core.Collections.ObservableCollectionEx<IAlarmInfoItem> Alarms
        {
            get { return m_Alarms; }
        }

        public ApplicationModel.Infrastructure.Document.Item Controller
        {
            get
            {
                if (m_ControllerReference == null)
                    return null;
                return m_ControllerReference.Element;
            }
        }

        public AlarmsModel(ApplicationModel.Infrastructure.Document.Item controller)
        {
            m_ControllerReference = RALROVO.Core.Extensions.DefferedExtensions.GetRefSafe(controller);
        }

        /// <summary>
        /// Reads Alarms from current controller and then displays them in model
        /// </summary>
        public void Refresh()
        {
            // Empties the existing collection in place instead of replacing it, so anything
            // holding Alarms sees the rebuilt content in the same instance.
            while (Alarms.Count > 0)
                Alarms.RemoveAt(0);

            // Each alarm point found on the controller becomes a leaf placed under the chain of
            // its variable's parents.
            foreach (var alarmDef in Definitions.Tasks.AlarmHelpers.FindAlarmPoints(Controller, true))
            {
                var variable = alarmDef.VariableWithFieldPathRef.Element;
                IAlarmInfoItem current = null;

                // Walks the parents in the order GetParents yields them and nests each one under
                // the previous. For parents A then B, the root gets a path node for A, A gets B,
                // and the point lands under B. Existing path nodes for the same variable are
                // reused, so alarms that share ancestors also share branches.
                foreach (var parent in CodeModel.VariableModel.GetParents(variable))
                {
                    Core.Collections.IObservableList<IAlarmInfoItem> currentObjs;
                    if (current != null)
                        currentObjs = current.Children;
                    else
                        currentObjs = m_Alarms;


                    // Local copy that the lookup lambda captures.
                    var currentParent = parent;
                    var foundtemp = currentObjs.FirstOrDefault(info => info is AlarmPathModel && object.Equals(info.VariableModel, currentParent));
                    if (foundtemp == null)
                    {
                        // A top-level node gets this model as its parent and a nested node gets
                        // the enclosing path node; ParentController relies on this to reach
                        // Controller.
                        foundtemp = new AlarmPathModel(parent, current ?? (object)this);
                        currentObjs.Add(foundtemp);
                    }
                    current = foundtemp;
                }
                // A variable with no parents puts its point straight into the root list.
                if (current == null)
                    Alarms.Add(new AlarmPointModel(alarmDef, variable, this));
                else
                    current.Children.Add(new AlarmPointModel(alarmDef, variable, current));

            }
        }

        /// <summary>
        /// (the interface's member never came): takes over the alarm tree of another model.
        /// </summary>
        public bool Update(AlarmsModel source)
        {
            // Returns false for a null source; otherwise returns the result of Updater.UpdateList,
            // which gets this model's list as the target and the source's list as the input.
            return source != null && RALROVO.Core.Utility.Updater.UpdateList(m_Alarms, source.Alarms, null);
        }
    }

    /// <summary>
    /// Leaf of the alarm tree: one alarm definition together with the variable it watches.
    /// </summary>
    public class AlarmPointModel : RALROVO.Core.Utility.PropertyChangedNotifierBase, IAlarmInfoItem
    {
        /// <summary>
        /// One empty list shared as Children by every point, because leaves get no children.
        /// </summary>
        private static readonly Core.Collections.ObservableCollectionImpl<IAlarmInfoItem> m_Empty = new Core.Collections.ObservableCollectionImpl<IAlarmInfoItem>();

        private Definitions.Tasks.AlarmImageDefinition m_AlarmPointDefinition;
        private CodeModel.VariableModel m_AlarmModel;
        private object m_Parent;

        public CodeModel.VariableModel VariableModel
        {
            get { return m_AlarmModel; }
        }

        public Definitions.Tasks.AlarmImageDefinition AlarmDefinition
        {
            get { return m_AlarmPointDefinition; }
        }

        Core.Collections.IObservableList<IAlarmInfoItem> IAlarmInfoItem.Children
        {
            get { return m_Empty; }
        }


        /// <summary>
        /// Climbs the parent links until it reaches the AlarmsModel at the root and returns that
        /// model's Controller; a parent of any other type gives null.
        /// </summary>
        public ApplicationModel.Infrastructure.Document.Item ParentController
        {
            get
            {
                if (m_Parent is IAlarmInfoItem)
                    return ((IAlarmInfoItem)m_Parent).ParentController;
                else if (m_Parent is AlarmsModel)
                    return ((AlarmsModel)m_Parent).Controller;

                return null; //Should never happen.
            }
        }

        /// <summary>
        /// parent is either the AlarmsModel or an AlarmPathModel, as Refresh supplies it.
        /// </summary>
        public AlarmPointModel(Definitions.Tasks.AlarmImageDefinition alarmPointDefinition, CodeModel.VariableModel alarmModel, object parent)
        {
            m_AlarmPointDefinition = alarmPointDefinition;
            m_AlarmModel = alarmModel;
            m_Parent = parent;
        }
    }

    /// <summary>
    /// Branch node for one parent variable; Refresh adds further path nodes and points to its
    /// Children.
    /// </summary>
    public class AlarmPathModel : RALROVO.Core.Utility.PropertyChangedNotifierBase, IAlarmInfoItem
    {
        private CodeModel.VariableModel m_VariableModel;
        private Core.Collections.ObservableCollectionEx<IAlarmInfoItem> m_Children;
        private object m_Parent;


        /// <summary>
        /// Same upward walk as in AlarmPointModel: it ends at the AlarmsModel's Controller, or at
        /// null for an unexpected parent type.
        /// </summary>
        public ApplicationModel.Infrastructure.Document.Item ParentController
        {
            get
            {
                if (m_Parent is IAlarmInfoItem)
                    return ((IAlarmInfoItem)m_Parent).ParentController;
                else if (m_Parent is AlarmsModel)
                    return ((AlarmsModel)m_Parent).Controller;

                return null; //Should never happen.
            }
        }

        public AlarmPathModel(CodeModel.VariableModel variableModel, object parent)
        {
            m_Parent = parent;
            m_VariableModel = variableModel;
            m_Children = new Core.Collections.ObservableCollectionEx<IAlarmInfoItem>();
        }

        public CodeModel.VariableModel VariableModel
        {
            get { return m_VariableModel; }
        }

        public Core.Collections.IObservableList<IAlarmInfoItem> Children
        {
            get { return m_Children; }
        }
    }

    /// <summary>
    /// Holds only the StateModel passed in, which cannot be replaced from outside after
    /// construction.
    /// </summary>
    public class ChannelsModel
    {
        public ChannelsModel(StateModel stateModel)
        {
            StateModel = stateModel;
        }

        public StateModel StateModel { get; private set; }
    }

    /// <summary>
    /// Common base for port-monitor values. Format starts as Hex, and the subclasses' ToString
    /// reads it.
    /// </summary>
    public class PMValueBase : RALROVO.Core.Utility.PropertyChangedNotifierBase
    {
        public PortMonitorOutputFormat Format { get; set; }

        public PMValueBase()
        {
            Format = PortMonitorOutputFormat.Hex;
        }

        /// <summary>
        /// The base version reads nothing and leaves offset where it was.
        /// </summary>
        public virtual void LoadValue(byte[] data, ref int offset, int contentLength)
        {
        }
    }

    public class PMValueNumeric : PMValueBase
    {
        private int m_Value;

        public int Value
        {
            get { return m_Value; }
            set { DoPropertyChange(ref m_Value, "Value", value); }
        }

        /// <summary>
        /// Assembles the value little-endian: bytes 0x34 then 0x12 with contentLength 2 give
        /// 0x1234, which is 4660. Reading stops early when data runs out, and offset ends just past
        /// the last byte taken.
        /// </summary>
        public override void LoadValue(byte[] data, ref int offset, int contentLength)
        {
            // Reset first, because each byte is ORed into the current value.
            Value = 0;
            for (var i = 0; i < contentLength && offset < data.Length; i++)
            {
                Value = Value | (data[offset++] << (i * 8));
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public class PMValueOctetData : PMValueBase
    {
        private byte[] m_Value;

        public byte[] Value
        {
            get { return m_Value; }
            set { DoPropertyChange(ref m_Value, "Value", value); }
        }

        public override void LoadValue(byte[] data, ref int offset, int contentLength)
        {
            // The array always has contentLength bytes. If data ends first, the remaining bytes
            // stay zero and offset stops at data.Length.
            Value = new byte[contentLength];
            for (var i = 0; i < contentLength && offset < data.Length; i++)
            {
                Value[i] = data[offset++];
            }
        }

        /// <summary>
        /// Renders each byte according to Format. For bytes 0x0A and 0x41, Ascii gives \n then A,
        /// Hex gives "0A 41 " with a trailing space, Hex2 gives "0x0A, 0x41", and Decimal gives
        /// "10, 65". A Format value not handled here adds nothing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            for (int i = 0; i < Value.Length; i++)
            {
                switch (this.Format)
                {
                    case PortMonitorOutputFormat.Ascii:
                        // Line feed, carriage return and tab are shown as two-character escapes so
                        // the output stays on one line; other bytes go through the ASCII encoding
                        // one at a time.
                        switch (Value[i])
                        {
                            case 0xA:
                                str.Append(@"\");
                                str.Append("n");
                                break;
                            case 0xD:
                                str.Append(@"\");
                                str.Append("r");
                                break;
                            case 0x9:
                                str.Append(@"\");
                                str.Append("t");
                                break;
                            default:
                                str.Append(Encoding.ASCII.GetString(Value, i, 1));
                                break;
                        }
                        break;
                    case PortMonitorOutputFormat.AsciiD7:
                        // Clears the top bit before decoding, so 0x8A is treated as 0x0A and shown
                        // as \n.
                        var b = new byte[] { (byte)(Value[i] & 0x7F) };
                        switch (b[0])
                        {
                            case 0xA:
                                str.Append(@"\");
                                str.Append("n");
                                break;
                            case 0xD:
                                str.Append(@"\");
                                str.Append("r");
                                break;
                            case 0x9:
                                str.Append(@"\");
                                str.Append("t");
                                break;
                            default:
                                str.Append(Encoding.ASCII.GetString(b, 0, 1));
                                break;
                        }
                        break;
                    case PortMonitorOutputFormat.Hex:
                        str.Append(Value[i].ToString("X2"));
                        str.Append(" ");
                        break;
                    case PortMonitorOutputFormat.Hex2:
                        str.Append("0x");
                        str.Append(Value[i].ToString("X2"));
                        if (i < Value.Length - 1)
                            str.Append(", ");
                        break;
                    case PortMonitorOutputFormat.Decimal:
                        str.Append(Value[i].ToString());
                        if (i < Value.Length - 1)
                            str.Append(", ");
                        break;
                }
            }
            return str.ToString();
        }
    }

    /// <summary>
    /// Serial port settings. The constructor sets all of them except PortNumber, which only
    /// LoadValue fills.
    /// </summary>
    public class PMValueSerialInit : PMValueBase
    {
        private int m_PortNum;
        private int m_BaudRate;
        private int m_DataBits;
        private int m_Parity;
        private int m_StopBits;

        public int PortNumber
        {
            get { return m_PortNum; }
            set { DoPropertyChange(ref m_PortNum, "PortNumber", value); }
        }

        public int BaudRate
        {
            get { return m_BaudRate; }
            set { DoPropertyChange(ref m_BaudRate, "BaudRate", value); }
        }

        public int DataBits
        {
            get { return m_DataBits; }
            set { DoPropertyChange(ref m_DataBits, "DataBits", value); }
        }

        public int Parity
        {
            get { return m_Parity; }
            set { DoPropertyChange(ref m_Parity, "Parity", value); }
        }

        public int StopBits
        {
            get { return m_StopBits; }
            set { DoPropertyChange(ref m_StopBits, "StopBits", value); }
        }

        public PMValueSerialInit(int baudRate, int dataBits, int parity, int stopBits)
        {
            this.BaudRate = baudRate;
            this.DataBits = dataBits;
            this.Parity = parity;
            this.StopBits = stopBits;
        }

        /// <summary>
        /// Reads a tag stream until the structure closes. Each Fixed tag numbered 2 supplies the
        /// next setting in order: port number, baud rate, data bits, parity, stop bits; further
        /// ones are counted but not stored. Every other tag, including a Fixed tag with another
        /// number, has its content skipped by tagLength.
        /// </summary>
        public override void LoadValue(byte[] data, ref int offset, int contentLength)
        {
            var structIsClosed = true;
            // Starts at 1, so the loop ends at the first Close tag numbered 0 that is not balanced
            // by an Open met inside this loop.
            var structLevel = 1;
            var currentValue = 0;
            while (offset < data.Length & structIsClosed)
            {
                int tagNum;
                int tagLength;
                RALROVO.Drivers.SscpParser.TagType tagType;
                var used = false;
                // The return value of ProcessTag moves offset past the tag header, and the out
                // parameters report the tag's number, content length and type.
                offset += RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry.ProcessTag(data, offset, out tagNum, out tagLength, out tagType);
                switch (tagType)
                {
                    case Drivers.SscpParser.TagType.Fixed:
                        if (tagNum == 2)
                        {
                            // ReadNumericValue advances offset itself, which is why used is set
                            // and the tagLength skip below is not applied.
                            var localValue = (int)PortMonitorEntry.ReadNumericValue(tagNum, tagLength, data, ref offset);
                            switch (currentValue)
                            {
                                case 0:
                                    this.PortNumber = localValue;
                                    break;
                                case 1:
                                    this.BaudRate = localValue;
                                    break;
                                case 2:
                                    this.DataBits = localValue;
                                    break;
                                case 3:
                                    this.Parity = localValue;
                                    break;
                                case 4:
                                    this.StopBits = localValue;
                                    break;
                            }
                            currentValue++;
                            used = true;
                        }
                        break;
                    case Drivers.SscpParser.TagType.Open:
                        structLevel++;
                        break;
                    case Drivers.SscpParser.TagType.Close:
                        structLevel--;
                        if (structLevel == 0 && tagNum == 0)
                        {
                            structIsClosed = false;
                        }
                        break;

                }
                if (!used)
                {
                    offset += tagLength;
                }
            }
        }

        public override string ToString()
        {
            // The port number is not part of this text.
            return Core.Gettext.SH.Format("{0},{1}-{2}-{3}", m_BaudRate, m_DataBits, m_Parity, m_StopBits);
        }
    }

    /// <summary>
    /// Serial I/O control request made of a code and its argument.
    /// </summary>
    public class PMValueSerialIoCtl : PMValueBase
    {
        private SerialIoCtlCode m_Code;
        private uint m_Argument;

        /// <summary>
        /// Unlike the other value classes, Code and Argument are set directly, without going
        /// through DoPropertyChange.
        /// </summary>
        public PMValueSerialIoCtl(SerialIoCtlCode code, uint argument)
        {
            this.m_Code = code;
            this.m_Argument = argument;
        }

        public SerialIoCtlCode Code
        {
            get { return m_Code; }
            set { m_Code = value; }
        }

        public uint Argument
        {
            get { return m_Argument; }
            set { m_Argument = value; }
        }

        /// <summary>
        /// Same tag walk as PMValueSerialInit.LoadValue, but it takes only two values: the first
        /// Fixed tag numbered 2 becomes Code and the second becomes Argument.
        /// </summary>
        public override void LoadValue(byte[] data, ref int offset, int contentLength)
        {
            var structIsClosed = true;
            var structLevel = 1;
            var currentValue = 0;
            while (offset < data.Length & structIsClosed)
            {
                int tagNum;
                int tagLength;
                RALROVO.Drivers.SscpParser.TagType tagType;
                var used = false;
                offset += RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel.PortMonitorEntry.ProcessTag(data, offset, out tagNum, out tagLength, out tagType);
                switch (tagType)
                {
                    case Drivers.SscpParser.TagType.Fixed:
                        if (tagNum == 2)
                        {
                            var localValue = (int)PortMonitorEntry.ReadNumericValue(tagNum, tagLength, data, ref offset);
                            switch (currentValue)
                            {
                                case 0:
                                    this.Code = (SerialIoCtlCode)localValue;
                                    break;
                                case 1:
                                    // The int is cast to uint, so a negative reading keeps its bit
                                    // pattern.
                                    this.Argument = (uint)localValue;
                                    break;
                            }
                            currentValue++;
                            used = true;
                        }
                        break;
                    case Drivers.SscpParser.TagType.Open:
                        structLevel++;
                        break;
                    case Drivers.SscpParser.TagType.Close:
                        structLevel--;
                        if (structLevel == 0 && tagNum == 0)
                        {
                            structIsClosed = false;
                        }
                        break;

                }
                if (!used)
                {
                    offset += tagLength;
                }
            }
        }

        public override string ToString()
        {
            return Core.Gettext.SH.Format("Code: {0}, Argument: {1}", m_Code, m_Argument);
        }
    }
}
