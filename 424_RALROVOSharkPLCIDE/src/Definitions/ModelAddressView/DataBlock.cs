/*
 * Describes one Modbus address range on a device: address, starting element, element count,
 * function, value type and byte order. It saves and loads that configuration and tracks the
 * communication results for it. Raw response bytes arrive as a BlockUpdate through UpdateIfNeeded
 * and are applied on the UI thread. There they replace the shared buffer that the child
 * BlockSections read through GetSlice. Changed bytes are diffed against the previous buffer so
 * that only affected children are notified, while a switch between empty and non-empty data
 * notifies all of them. Children are built lazily from Type and ElementCount and must be rebuilt
 * with ReinitChildren after either changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView
{
    [SerializationGuidAttribute("CA408A91-7A30-4B23-B6AA-D2B4FA4A09DB")]
    public class DataBlock : PropertyChangedNotifierBase, IRalrovoSerializable
	{
		public const ushort REGISTER_CEILING = 65535;

        /// <summary>
        /// Runtime state starts as "nothing received": NoInfo status, null timestamp, zero counters
        /// and an empty buffer. Because the buffer is empty, the first non-empty update notifies
        /// every child.
        /// </summary>
        public DataBlock()
        {
            m_Address = 1;
            m_StartingElement = 1;
            m_ElementCount = 1;
            m_Function = ModbusFunctionCodeEnum.WriteMultipleRegisters;
            m_Type = ElementaryType.Uint;
            m_ByteOrder = 12;

            m_Status = ErrorCodes.NoInfo;
            m_EnableCommunication = true;
            m_LastCommunicated = null;
            m_OkCount = 0;
            m_ErrorCount = 0;

            m_Data = Memory<byte>.Empty;
            m_ChildrenNotifyIndices = new Queue<int>();
        }

		/// <summary>
		/// Copies only the configuration. Status, counters, received bytes and children are not
		/// copied, so the copy builds its own sections the first time Children is read.
		/// </summary>
		public DataBlock(DataBlock other)
        {
            m_Address = other.Address;
            m_StartingElement = other.StartingElement;
            m_ElementCount = other.ElementCount;
            m_Function = other.Function;
            m_Type = other.Type;
            m_ByteOrder = other.ByteOrder;

            m_Status = ErrorCodes.NoInfo;
            m_EnableCommunication = other.EnableCommunication;
            m_LastCommunicated = null;
            m_OkCount = 0;
            m_ErrorCount = 0;

            m_Data = Memory<byte>.Empty;
            m_ChildrenNotifyIndices = new Queue<int>();
        }

        /// <summary>
        /// Stays null until Children or ReinitChildren builds it. BlockStatus and the update
        /// methods reach it with ?. so they never create it.
        /// </summary>
        private List<BlockSection> m_Children;
        /// <summary>
        /// Holds the indices of children whose bytes changed. It also serves as the lock object
        /// that serializes every update path.
        /// </summary>
        private Queue<int> m_ChildrenNotifyIndices;
        /// <summary>
        /// Holds the last received raw bytes. When empty, coil children report null and register
        /// children report an empty value.
        /// </summary>
        private Memory<byte> m_Data;

        public byte Address
        {
            get { return m_Address; }
            set { ChangeProperty(ref m_Address, value); }
        }
        private byte m_Address;

        public ushort StartingElement
        {
            get { return m_StartingElement; }
            set { ChangeProperty(ref m_StartingElement, value); }
        }
        private ushort m_StartingElement;

        public ushort ElementCount
        {
            get { return m_ElementCount; }
            set { ChangeProperty(ref m_ElementCount, value); }
        }
        private ushort m_ElementCount;

        public ModbusFunctionCodeEnum Function
        {
            get { return m_Function; }
            set { ChangeProperty(ref m_Function, value); }
        }
        private ModbusFunctionCodeEnum m_Function;

        public ElementaryType Type
        {
            get { return m_Type; }
            set { ChangeProperty(ref m_Type, value); }
        }
        private ElementaryType m_Type;

        public int ByteOrder
        {
            get { return m_ByteOrder; }
            set { ChangeProperty(ref m_ByteOrder, value); }
        }
        private int m_ByteOrder;

        public ErrorCodes BlockStatus
        {
            get { return m_Status; }
            set
            {
                ChangeProperty(ref m_Status, value);
                
                // Pushes the block result down to every existing child: NoError maps to Valid,
                // NoInfo to Unknown, and any other code to Invalid.
                switch(value) {
                    case ErrorCodes.NoError:
                        m_Children?.ForEach(ch => ch.ValueStatus = ValueStatus.Valid);
                        break;
                    case ErrorCodes.NoInfo:
                        m_Children?.ForEach(ch => ch.ValueStatus = ValueStatus.Unknown);
                        break;
                    default:
                        m_Children?.ForEach(ch => ch.ValueStatus = ValueStatus.Invalid);
                        break;
                }
            }
        }
        private ErrorCodes m_Status;

        public bool EnableCommunication
        {
            get { return m_EnableCommunication; }
            set { ChangeProperty(ref m_EnableCommunication, value); }
        }
        private bool m_EnableCommunication;

        /// <summary>
        ///    Is null if no update was yet received or updated value is "residual"
        /// </summary>
        public DateTime? LastCommunicated
        {
            get { return m_LastCommunicated; }
            set
            {
                if (m_LastCommunicated != value)
                {
                    ChangeProperty(ref m_LastCommunicated, value);
                }
            }
        }
        private DateTime? m_LastCommunicated;

        public uint OkCount
        {
            get { return m_OkCount; }
            set { ChangeProperty(ref m_OkCount, value); }
        }
        private uint m_OkCount;
        
        public uint ErrorCount
        {
            get { return m_ErrorCount; }
            set{ ChangeProperty(ref m_ErrorCount, value);
            }
        }
        private uint m_ErrorCount;

        public IEnumerable<ElementaryType> SupportedTypes
        {
            get
            {
                // Same mapping as GetSupportedTypes, applied to the current Function. Functions
                // not listed fall back to AllSupportedTypes.
                switch (Function)
                {
                    case ModbusFunctionCodeEnum.ReadCoils:
                    case ModbusFunctionCodeEnum.ReadDiscreteInputs:
                    case ModbusFunctionCodeEnum.WriteSingleCoil:
                    case ModbusFunctionCodeEnum.WriteMultipleCoils:
                        return SupportedTypes_F01F02F05F15;

                    case ModbusFunctionCodeEnum.ReadInputRegister:
                    case ModbusFunctionCodeEnum.WriteSingleRegister:
                        return SupportedTypes_F04F06;

                    case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                    case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                        return SupportedTypes_F03F16;

                    default:
                        return AllSupportedTypes;
                }
            }
        }

        private static readonly IEnumerable<ElementaryType> SupportedTypes_F01F02F05F15 = new []
        {
            ElementaryType.Bool
        };

        private static readonly IEnumerable<ElementaryType> SupportedTypes_F04F06 = new []
        {
            ElementaryType.Int, ElementaryType.Uint
        };

        private static readonly IEnumerable<ElementaryType> SupportedTypes_F03F16 = new []
        {
            ElementaryType.Int, ElementaryType.Uint, ElementaryType.Real, ElementaryType.Lreal,
            ElementaryType.Dint, ElementaryType.Udint, ElementaryType.Lint, ElementaryType.Ulint,
        };

        /// <summary>
        /// Every elementary type except the listed kinds, ordered by type name. It is the fallback
        /// for functions without a dedicated list.
        /// </summary>
        public static IList<ElementaryType> AllSupportedTypes = ElementaryType.ElementaryTypes
            .Except(new []
            {
                ElementaryType.Time, ElementaryType.Date, ElementaryType.Tod,
                ElementaryType.Dt, ElementaryType.Ltime, ElementaryType.Ldate,
                ElementaryType.Ltod, ElementaryType.Ldt, ElementaryType.Byte,
                ElementaryType.Usint, ElementaryType.Sint,
            })
            .OrderBy(type => ElementaryType.GetTypename(type.Type).Value)
            .ToList();

        public List<BlockSection> Children
        {
            get
            {
                // Built on first access. Later changes to Type or ElementCount are not picked up
                // until ReinitChildren runs.
                if (m_Children == null) ReinitChildren();
                return m_Children;
            }
        }

        public void ReinitChildren()
        {
            // Dropping the buffer makes the next non-empty update an empty-to-data switch, so
            // every newly created child is notified.
            m_Data = Memory<byte>.Empty;
            if (m_Children == null) m_Children = new List<BlockSection>();
            else m_Children.Clear();

            // Uses integer division. ElementCount 5 with Dint, at 2 registers per element, gives 2
            // sections at offsets 0 and 2, and the fifth register gets no section. For Bool the
            // element size is 1, so there is one section per coil.
            var count = (ushort)(this.ElementCount / this.TypeElementSize);
            ushort offset = 0;
            if (Type.Type == ElementaryType.Kind.Bool)
            {
                for (ushort i = 0; i < count; i++)
                {
                    m_Children.Add(new CoilSection(this, offset));
                    offset += TypeElementSize;
                }
            }
            else
            {
                for (ushort i = 0; i < count; i++)
                {
                    m_Children.Add(new ByteArraySection(this, offset));
                    offset += TypeElementSize;
                }
            }
        }

		public void UpdateIfNeeded(BlockUpdate update)
		{
            // Checked before taking the lock. Only on the UI thread is the update applied
            // directly; otherwise it is posted there.
            var isUiThread = SynchronizationContext.Current == GlobalContext.UIContext;
            // An update built for another block is rejected before anything changes.
            if (update.Target != this) throw new InvalidOperationException();

            lock (m_ChildrenNotifyIndices)
            {
                // Optimization for connection state anomalities
                var data = update.Data;
                // A switch between empty and non-empty data cannot be diffed byte by byte, so
                // every child is notified. When both are empty, execution falls through, and only
                // status, counters and timestamps change.
                if ((data.IsEmpty && !m_Data.IsEmpty) || m_Data.IsEmpty && !data.IsEmpty)
                {
                    if (isUiThread)
                    {
                        UpdateAndNotifyAll(update, data);
                    }
                    else
                    {
                        // The posted callback runs later. ApplyUpdate repeats the empty/non-empty
                        // check against m_Data as it stands at that time, because other updates
                        // may have run in between.
                        GlobalContext.UIContext.Post((_) =>
                        {
                            ApplyUpdate(update, data);
                        }, null);
                    }

                    return;
                }

                // The queue is filled and drained on the UI thread under the lock, so each update
                // is compared against the data the previous one left.
                if (isUiThread)
                {
                    FillNotifyQueue(data);
                    UpdateAndNotifyFromQueue(update, data);
                }
                else
                {
                    GlobalContext.UIContext.Post((_) =>
                    {
                        ApplyUpdate(update, data);
                    }, null);
                }
            }
		}

        /// <summary>
        /// The UI-thread half of UpdateIfNeeded, run from the posted callback. It takes the same
        /// lock, then chooses between notifying all children and diffing.
        /// </summary>
        private void ApplyUpdate(BlockUpdate update, Memory<byte> data)
        {
            lock (m_ChildrenNotifyIndices)
            {
                if ((data.IsEmpty && !m_Data.IsEmpty) || m_Data.IsEmpty && !data.IsEmpty)
                {
                    UpdateAndNotifyAll(update, data);
                    return;
                }

                FillNotifyQueue(data);
                UpdateAndNotifyFromQueue(update, data);
            }
        }

        /// <summary>
        /// Requires m_Data and data to be non-empty, which the callers check first. It XORs each
        /// byte with the previous one. For Bool, each differing bit queues its coil index, most
        /// significant bit first: a change of 0x20 in byte 1 gives bitIndex 5 and index 8 + 2 = 10.
        /// </summary>
        private void FillNotifyQueue(Memory<byte> data)
        {
            var index = -1;
            for (int i = 0; i < data.Length; i++)
            {
                var updatedByte = (byte)(m_Data.Span[i] ^ data.Span[i]);
                if (updatedByte == 0) continue;

                if (Type.Type == ElementaryType.Kind.Bool)
                {
                    for (var bitIndex = 7; bitIndex > -1; bitIndex--)
                    {
                        if ((updatedByte & (1 << bitIndex)) != 0)
                        {
                            index = 8 * i + (7 - bitIndex);
                            m_ChildrenNotifyIndices.Enqueue(index);
                        }
                    }
                }
                else
                {
                    // The byte position divided by the type size gives the section. With Uint (2
                    // bytes), changes in bytes 2 and 3 both map to section 1. The check against
                    // the last queued index queues it only once, since a section's bytes arrive in
                    // a row.
                    var dataIndex = i / TypeByteSize;
                    if (index != dataIndex)
                    {
                        index = dataIndex;
                        m_ChildrenNotifyIndices.Enqueue(index);
                    }
                }
            }
        }

        /// <summary>
        /// NoError increments OkCount, NoInfo increments neither counter, and any other status
        /// increments ErrorCount.
        /// </summary>
        private void UpdateAndNotifyFromQueue(BlockUpdate update, Memory<byte> data)
        {
            if (update.Status == ErrorCodes.NoError) OkCount++;
            else if(update.Status != ErrorCodes.NoInfo) ErrorCount++;
            BlockStatus = update.Status;

            // The buffer is replaced before children are notified, so their Value getters already
            // read the new bytes.
            m_Data = data;
            while (m_ChildrenNotifyIndices.Count > 0)
            {
                var childIndex = m_ChildrenNotifyIndices.Dequeue();
                // Bounds check for indices past the last child, e.g. 10 coils packed in 2 bytes
                // leave bits 10–15 with no section.
                if (m_Children != null && childIndex < m_Children.Count) m_Children[childIndex].OnDataChanged();
            }
            // Each child whose write was confirmed clears its queued value. A LastComm of
            // DateTime.MinValue means the update carries no timestamp, so children keep their
            // previous one.
            m_Children?.ForEach(c =>
            {
                if (c.IsWriteProcessed) c.OnWriteProcessed();
                if (update.LastComm != DateTime.MinValue) c.LastCommunicated = update.LastComm;
            });
        }

        /// <summary>
        /// Same bookkeeping as UpdateAndNotifyFromQueue, but notifies every child without
        /// consulting the queue.
        /// </summary>
        private void UpdateAndNotifyAll(BlockUpdate update, Memory<byte> data)
        {
            if (update.Status == ErrorCodes.NoError) OkCount++;
            else if (update.Status != ErrorCodes.NoInfo) ErrorCount++;
            BlockStatus = update.Status;

            m_Data = data;
            m_Children?.ForEach(c =>
            {
                if (c.IsWriteProcessed) c.OnWriteProcessed();
                c.OnDataChanged();
                if (update.LastComm != DateTime.MinValue) c.LastCommunicated = update.LastComm;
            });
        }

        /// <summary>
        /// Returns empty while no data has been received. Otherwise it returns a view into the
        /// current buffer, not a copy, so it reflects that buffer only until the next update
        /// replaces it.
        /// </summary>
        public ReadOnlyMemory<byte> GetSlice(ushort offset)
        {
            if (m_Data.IsEmpty) return ReadOnlyMemory<byte>.Empty;
            return m_Data.Slice(offset);
        }

        public ReadOnlyMemory<byte> GetSlice(ushort offset, int length)
        {
            if (m_Data.IsEmpty) return ReadOnlyMemory<byte>.Empty;
            // Memory.Slice throws ArgumentOutOfRangeException if offset plus length passes the end
            // of the received data.
            return m_Data.Slice(offset, length);
        }

        public string DefaultName => "av_datablock";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// Only configuration is written. Type is stored as its Kind and turned back into an
        /// ElementaryType by ReadFrom.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_address, Address);
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_startingElem, StartingElement);
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_elemCount, ElementCount);
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_func, Function);
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_type, Type.Type);
            writer.WriteValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_order, ByteOrder);
        }

        public void ReadFrom(IReader reader)
        {
            // Each property setter raises a change notification but does not rebuild Children. Run
            // ReinitChildren after loading if children already exist.
            Address = (Byte) reader.ReadValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_address, 1);
            StartingElement = (ushort) reader.ReadValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_startingElem, 1);
            ElementCount = (ushort) reader.ReadValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_elemCount, 1);
            Function = reader.ReadValueAsAttribute<ModbusFunctionCodeEnum>("http://dev.example/shark-ide-2", XML_ATTRIBUTE_func, (ModbusFunctionCodeEnum) 0x10);
            Type = ElementaryType.GetType(reader.ReadValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_type, ElementaryType.Kind.Uint));
            ByteOrder = reader.ReadValueAsAttribute("http://dev.example/shark-ide-2", XML_ATTRIBUTE_order, 12);
        }
       
        /// <summary>
        /// GetTypeSize is in bits, and each ushort cast truncates the division. Lreal at 64 bits
        /// gives 8 bytes and 4 registers.
        /// </summary>
        public ushort TypeBitSize => (ushort) BackendHelpers.GetTypeSize(Type);
        public ushort TypeByteSize => (ushort) (BackendHelpers.GetTypeSize(Type) / 8.0);
        public ushort TypeRegisterSize => (ushort) (BackendHelpers.GetTypeSize(Type) / 16.0);
        /// <summary>
        /// Bool blocks count elements in coils, one per bit. Every other type counts in 16-bit
        /// registers.
        /// </summary>
        public ushort TypeElementSize => Type.Type == ElementaryType.Kind.Bool ? (ushort) 1 : TypeRegisterSize;

		public const string XML_ATTRIBUTE_address = "address";
		public const string XML_ATTRIBUTE_startingElem = "startingElem";
        public const string XML_ATTRIBUTE_elemCount = "elemCount";
        public const string XML_ATTRIBUTE_func = "func";
        public const string XML_ATTRIBUTE_type = "type";
        public const string XML_ATTRIBUTE_order = "order";

        /// <summary>
        /// Lets a caller check a function/type pairing without a DataBlock instance.
        /// </summary>
        public static IEnumerable<ElementaryType> GetSupportedTypes(ModbusFunctionCodeEnum function)
        {
            switch (function)
            {
                case ModbusFunctionCodeEnum.ReadCoils:
                case ModbusFunctionCodeEnum.ReadDiscreteInputs:
                case ModbusFunctionCodeEnum.WriteSingleCoil:
                case ModbusFunctionCodeEnum.WriteMultipleCoils:
                    return SupportedTypes_F01F02F05F15;

                case ModbusFunctionCodeEnum.ReadInputRegister:
                case ModbusFunctionCodeEnum.WriteSingleRegister:
                    return SupportedTypes_F04F06;

                case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                    return SupportedTypes_F03F16;

                default:
                    return AllSupportedTypes;
            }
        }

        /// <summary>
        /// Static form of TypeElementSize for a type not yet assigned to a block.
        /// </summary>
        public static ushort GetTypeElementSize(ElementaryType type) =>
            type.Type == ElementaryType.Kind.Bool ? (ushort)1 : (ushort)(BackendHelpers.GetTypeSize(type) / 16.0);

        /// <summary>
        /// Target must be the block that receives it, or UpdateIfNeeded throws. The constructor
        /// leaves Data empty and LastComm at DateTime.MinValue, so an update without bytes or a
        /// timestamp only changes status and counters.
        /// </summary>
        public struct BlockUpdate
        {
            public DataBlock Target { get; private set; }
            public Memory<byte> Data { get; set; }
            public ErrorCodes Status { get; set; }
            public DateTime LastComm { get; set; }

            public BlockUpdate(DataBlock target, ErrorCodes status)
            {
                Target = target;
                Status = status;
                Data = Memory<byte>.Empty;
                LastComm = DateTime.MinValue;
            }
        }
    }
}
