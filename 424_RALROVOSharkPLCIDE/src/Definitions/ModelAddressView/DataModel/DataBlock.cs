/*
 * Describes one Modbus data block: a run of coils or registers on a serial address or a solution
 * device, with its function code, value type and byte order. It saves and loads these settings as
 * attributes. It also holds the latest received bytes and splits them into child sections. A
 * communication result goes to UpdateIfNeeded, which moves the work onto the UI context.
 * UpdateInternal then updates the counters, sets BlockStatus (which pushes a status to every
 * child), replaces the byte buffer and notifies each child. Children are built on first access, or
 * by InitChildren, from ElementCount and TypeElementSize.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
  [SerializationGuid("CA408A91-7A30-4B23-B6AA-D2B4FA4A09DB")]
  public sealed class DataBlock : PropertyChangedNotifierBase, IRalrovoSerializable
  {
    /// <summary>
    /// Equals ushort.MaxValue, the top of the range that StartingElement and ElementCount can hold.
    /// </summary>
    public const ushort	MAX_REGISTER                  = 0xffff;

    /// <summary>
    /// WriteTo and ReadFrom use this namespace for every attribute, so both must agree on it.
    /// </summary>
    private const string XML_NAMESPACE = "http://dev.vendor.example/shark-ide-2";

    public const string XML_ATTRIBUTE_targetType = "targetType";
    public const string XML_ATTRIBUTE_startingElem = "startingElem";
    public const string XML_ATTRIBUTE_elemCount = "elemCount";
    public const string XML_ATTRIBUTE_func = "func";
    public const string XML_ATTRIBUTE_type = "type";
    public const string XML_ATTRIBUTE_order = "order";

    /// <summary>
    /// Coil functions carry only single bits, so Bool is the only choice.
    /// </summary>
    private static readonly IEnumerable<ElementaryType> SupportedTypes_F01F02F05F15 = new[] { ElementaryType.Bool };
    /// <summary>
    /// Single-register functions carry one 16-bit register, so only 16-bit integer types fit.
    /// </summary>
    private static readonly IEnumerable<ElementaryType> SupportedTypes_F04F06       = new[] { ElementaryType.Int, ElementaryType.Uint };
    /// <summary>
    /// Multi-register functions can span several registers, so 32-bit and 64-bit types are allowed
    /// here as well.
    /// </summary>
    private static readonly IEnumerable<ElementaryType> SupportedTypes_F03F16       = new[] { ElementaryType.Int, ElementaryType.Uint, ElementaryType.Real, ElementaryType.Lreal, ElementaryType.Dint, ElementaryType.Udint, ElementaryType.Lint, ElementaryType.Ulint };

	  /// <summary>
	  /// Every elementary type except the time and date kinds and the 8-bit types, sorted by type
	  /// name. GetSupportedTypes returns this list for function codes it does not group.
	  /// </summary>
	  public static IList<ElementaryType> AllSupportedTypes = ElementaryType.ElementaryTypes.Except(new[] { ElementaryType.Time, ElementaryType.Date, ElementaryType.Tod, ElementaryType.Dt, ElementaryType.Ltime, ElementaryType.Ldate, ElementaryType.Ltod, ElementaryType.Ldt,
																																																			ElementaryType.Byte, ElementaryType.Usint, ElementaryType.Sint }).OrderBy(type => ElementaryType.GetTypename(type.Type).Value).ToList();

    private ICommTarget m_CommTarget;
    private ushort m_StartingElement;
    private ushort m_ElementCount;
    private ModbusFunctionCodeEnum m_Function;
    private ElementaryType m_Type;
    /// <summary>
    /// Holds a ByteOrderEnum value cast to int, which is also how it is persisted.
    /// </summary>
    private int m_ByteOrder;
    private ErrorCodes m_Status;
    private bool m_CommEnabled;
    private uint m_OkCount;
    private uint m_ErrorCount;

    private List<BlockSection> m_Children;
    /// <summary>
    /// The latest payload. UpdateInternal replaces it as a whole, and InitChildren empties it by
    /// default.
    /// </summary>
    private Memory<byte> m_Data;

    /// <summary>
    /// Derived from the runtime type of the comm target rather than stored, so a null target
    /// reports Unknown.
    /// </summary>
    public TargetType TargetType
    {
      get
      {
        switch (m_CommTarget)
        {
        case SerialCommTarget _: return TargetType.Serial;
        case DeviceCommTarget _: return TargetType.Device;
        default:                 return TargetType.Unknown;
        }
      }
    }

    public ICommTarget CommTarget
    {
      get { return m_CommTarget; }
      set { ChangeProperty(ref m_CommTarget, value); }
    }

    public ushort StartingElement
    {
      get { return m_StartingElement; }
      set { ChangeProperty(ref m_StartingElement, value); }
    }

    public ushort ElementCount
    {
      get { return m_ElementCount; }
      set { ChangeProperty(ref m_ElementCount, value); }
    }

    public ModbusFunctionCodeEnum Function
    {
      get { return m_Function; }
      set { ChangeProperty(ref m_Function, value); }
    }

    public ElementaryType Type
    {
      get { return m_Type; }
      set { ChangeProperty(ref m_Type, value); }
    }

    public int ByteOrder
    {
      get { return m_ByteOrder; }
      set { ChangeProperty(ref m_ByteOrder, value); }
    }

    public ErrorCodes BlockStatus
    {
      get { return m_Status; }
      set
      {
        // The mapping below runs on every set and touches only children that already exist. A
        // timeout marks values Unknown rather than Invalid. Any other error, including the initial
        // StatusInit, marks them Invalid.
        ChangeProperty(ref m_Status, value);
        switch (value)
        {
        case ErrorCodes.NoError:
            m_Children?.ForEach(ch => ch.Status = ValueStatus.Valid);
            break;
        case ErrorCodes.DriverCommandTimeout:
            m_Children?.ForEach(ch => ch.Status = ValueStatus.Unknown);
            break;
        default:
            m_Children?.ForEach(ch => ch.Status = ValueStatus.Invalid);
            break;
        }
      }
    }

    public bool CommEnabled
    {
      get { return m_CommEnabled; }
      set { ChangeProperty(ref m_CommEnabled, value); }
    }

    public uint OkCount
    {
      get { return m_OkCount; }
      set { ChangeProperty(ref m_OkCount, value); }
    }

    public uint ErrorCount
    {
      get { return m_ErrorCount; }
      set { ChangeProperty(ref m_ErrorCount, value); }
    }

    public List<BlockSection> Children
    {
      // Built lazily: the first read lays out the sections from the current Type and ElementCount.
      get
      {
        if (m_Children == null)
          InitChildren();

        return m_Children;
      }
    }

    public ushort TypeBitSize
    {
      get { return (ushort)BackendHelpers.GetTypeSize(Type); }
    }

    public ushort TypeByteSize
    {
      // A 32-bit type gives 4. The cast truncates any fractional result.
      get { return (ushort)(BackendHelpers.GetTypeSize(Type) / 8.0); }
    }

    public ushort TypeElementSize
    {
      // Counts how many Modbus elements one value occupies: one coil for Bool, otherwise 16-bit
      // registers. For example, Lreal (64 bits) gives 4 and Int gives 1.
      get
      {
        if (Type.Type == ElementaryType.Kind.Bool)
          return 1;
        return (ushort)(BackendHelpers.GetTypeSize(Type) / 16.0);
      }
    }

    public bool IsRegisterFunction
    {
      get
      {
        // Any code that is not one of the four coil functions counts as a register function,
        // including codes not listed here.
        switch (Function)
        {
        case ModbusFunctionCodeEnum.ReadCoils:
        case ModbusFunctionCodeEnum.ReadDiscreteInputs:
        case ModbusFunctionCodeEnum.WriteSingleCoil:
        case ModbusFunctionCodeEnum.WriteMultipleCoils:
          return false;
        default:
          return true;
        }
      }
    }

    public bool IsWriteFunction
    {
      get
      {
        switch (Function)
        {
        case ModbusFunctionCodeEnum.WriteSingleCoil:
        case ModbusFunctionCodeEnum.WriteMultipleCoils:
        case ModbusFunctionCodeEnum.WriteSingleRegister:
        case ModbusFunctionCodeEnum.WriteMultipleRegisters:
          return true;
        default:
          return false;
        }
      }
    }

    /// <summary>
    /// Defaults: one Uint written with WriteMultipleRegisters at element 1, with byte order 4321.
    /// The status starts as StatusInit, and the target stays null until a constructor or
    /// EnsureCommTarget sets one.
    /// </summary>
    public DataBlock()
    {
      m_StartingElement = 1;
      m_ElementCount = 1;
      m_Function = ModbusFunctionCodeEnum.WriteMultipleRegisters;
      m_Type = ElementaryType.Uint;
      m_ByteOrder = (int)ByteOrderEnum.Order_4321;
      m_Status = ErrorCodes.StatusInit;
      m_CommEnabled = true;

      m_OkCount = 0;
      m_ErrorCount = 0;

      m_Data = Memory<byte>.Empty;
    }

    public DataBlock(TargetType targetType) : this()
    {
      switch (targetType)
      {
      case TargetType.Serial:
        m_CommTarget = new SerialCommTarget() { Address = 1 };
        break;
      case TargetType.Device:
        m_CommTarget = new DeviceCommTarget();
        break;
      default:
        break;
      }
    }

    /// <summary>
    /// Replaces the target only when it has the wrong kind, and returns true exactly when it did. A
    /// serial target built from null gets address 1, but one replacing a device target has no
    /// address. Unknown changes nothing and returns false. The field is set directly, so no
    /// CommTarget change notification is raised here.
    /// </summary>
    public bool EnsureCommTarget(TargetType type)
    {
      switch (type)
      {
      case TargetType.Serial:
        if (!(m_CommTarget is SerialCommTarget))
        {
          if (m_CommTarget == null)
            m_CommTarget = new SerialCommTarget() { Address = 1 };
          else
            m_CommTarget = new SerialCommTarget();

          return true;
        }
        break;
      case TargetType.Device:
        if (!(m_CommTarget is DeviceCommTarget))
        {
          m_CommTarget = new DeviceCommTarget();
          return true;
        }
        break;
      }

      return false;
    }

    /// <summary>
    /// Integer division drops a trailing part value. For example, ElementCount 5 with Dint (2
    /// registers) gives two sections at indices 0 and 2, and the fifth register gets none. The
    /// existing list is cleared in place, so holders of the Children list see the new sections.
    /// </summary>
    public void InitChildren(bool clearData = true)
    {
      if (clearData)
        m_Data = Memory<byte>.Empty;

      if (m_Children == null)
        m_Children = new List<BlockSection>();
      else
        m_Children.Clear();

      var count = ElementCount / TypeElementSize;
      ushort index = 0;

      if (Type.Type == ElementaryType.Kind.Bool)
      {
        for (ushort i = 0; i < count; i++)
        {
          m_Children.Add(new CoilSection(this, index));
          index += TypeElementSize;
        }
      }
      else
      {
        for (ushort i = 0; i < count; i++)
        {
          m_Children.Add(new ByteArraySection(this, index));
          index += TypeElementSize;
        }
      }
    }

    /// <summary>
    /// Lists the value types a function code can carry. Codes outside the three groups get
    /// AllSupportedTypes.
    /// </summary>
    public static IEnumerable<ElementaryType> GetSupportedTypes(ModbusFunctionCodeEnum func)
    {
      switch (func)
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

    public string DefaultName
    {
      get { return GetType().Name; }
    }

    public Guid TypeId
    {
      get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
    }

    /// <summary>
    /// The target type comes first, followed by the target's own attributes. A null target writes
    /// Unknown and no target attributes.
    /// </summary>
    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_targetType, TargetType);
      CommTarget?.WriteTo(writer);

      writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_startingElem, StartingElement);
      writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_elemCount, ElementCount);
      writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_func, Function);

      writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_type, Type.Type);
      writer.WriteValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_order, ByteOrder);
    }

    public void ReadFrom(IReader reader)
    {
      // A missing target type aborts the load. Unknown leaves CommTarget as it was. The other
      // attributes fall back to the constructor defaults. Children built earlier keep their old
      // layout until InitChildren runs.
      var value = reader.ReadValueAsAttribute<TargetType>(XML_NAMESPACE, XML_ATTRIBUTE_targetType, (TargetType?)null);
      switch (value)
      {
      case null: throw new RalrovoSerializationException("Invalid target type");
      case TargetType.Serial:
        {
          var val = new SerialCommTarget();
          val.ReadFrom(reader);
          CommTarget = val;
        }
        break;
      case TargetType.Device:
        {
          var val = new DeviceCommTarget();
          val.ReadFrom(reader);
          CommTarget = val;
        }
        break;
      }

      StartingElement = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_startingElem, (ushort)1);
      ElementCount = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_elemCount, (ushort)1);
      Function = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_func, ModbusFunctionCodeEnum.WriteMultipleRegisters);

      Type = ElementaryType.GetType(reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_type, ElementaryType.Kind.Uint));
      ByteOrder = reader.ReadValueAsAttribute(XML_NAMESPACE, XML_ATTRIBUTE_order, (int)ByteOrderEnum.Order_4321);
    }

    /// <summary>
    /// Offsets are in bytes into the latest payload. Before any data arrives, both overloads return
    /// empty instead of throwing. Once data is present, an offset beyond its length throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public ReadOnlyMemory<byte> Slice(ushort offset)
    {
      if (m_Data.IsEmpty)
        return ReadOnlyMemory<byte>.Empty;

      return m_Data.Slice(offset);
    }

    public ReadOnlyMemory<byte> Slice(ushort offset, int length)
    {
      if (m_Data.IsEmpty)
        return ReadOnlyMemory<byte>.Empty;

      return m_Data.Slice(offset, length);
    }

    /// <summary>
    /// One communication result. A LastComm of DateTime.MinValue means no time, and children then
    /// keep their previous LastComm.
    /// </summary>
    public struct BlockUpdate
    {
      public Memory<byte> Data { get; set; }

      public ErrorCodes Status { get; set; }

      public DateTime LastComm { get; set; }

      public BlockUpdate(ErrorCodes status)
      {
        Status = status;
        Data = Memory<byte>.Empty;
        LastComm = DateTime.MinValue;
      }
    }

    /// <summary>
    /// Runs the update at once when already on the UI context. Otherwise it posts the update and
    /// returns before the update is applied. Either way, counters, status and child notifications
    /// change only on the UI thread.
    /// </summary>
    public void UpdateIfNeeded(BlockUpdate update)
    {
      if (SynchronizationContext.Current == GlobalContext.UIContext)
      {
        UpdateInternal(update);
      }
      else
      {
        GlobalContext.UIContext.Post(
            arg =>
            {
              UpdateInternal(update);
            }, null);
      }
    }

    /// <summary>
    /// NoError adds to OkCount, a timeout adds to neither counter, and any other status adds to
    /// ErrorCount. The status is set before the data, so children already carry the new status when
    /// OnDataChanged fires.
    /// </summary>
    private void UpdateInternal(BlockUpdate update)
    {
      if (update.Status == ErrorCodes.NoError)
        OkCount++;
      else if (update.Status != ErrorCodes.DriverCommandTimeout)
        ErrorCount++;
      BlockStatus = update.Status;

      m_Data = update.Data;

      // Before Children is first read or InitChildren runs, m_Children is null and no child is
      // notified.
      m_Children?.ForEach(c =>
          {
            // A pending write is acknowledged before the data-change notice, so a child sees its
            // write completed before it rereads its value.
            if (c.IsWriteProcessed)
              c.OnWriteProcessed();
            c.OnDataChanged();

            if (update.LastComm != DateTime.MinValue)
              c.LastComm = update.LastComm;
          });
    }
  }
}
