/*
 * Defines how variable values travel over the socket. VariableImage snapshots an engine variable's
 * GUID, type tag, value and attributes, and Send writes them with a BinaryWriter. Read reverses
 * this blocking, while ReadNonBlock reads the same layout from a buffered stream, awaiting enough
 * bytes before each fixed-size field. VariableImageList wraps a count-prefixed sequence of images.
 * VariableType maps .NET types to the Int32 tag that selects how the value is encoded. The
 * versioned_data flag is only passed on to TPG values.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Core.Platforms;
using RALROVO.Core.Networking.Tcp.Server;
using RALROVO.AlvoTixProxy.Engine;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.AlvoTix.DataAccess.RemoteAccess
{
    /// <summary>
    /// Type of a transferred value. The callers name the same values differently; the aliases keep each name.
    /// </summary>
    public enum VariableType
    {
        /// <summary>
        /// The VT_ values are fixed at 0 to 7 and sent as Int32, so every alias encodes to the same
        /// tag as its VT_ member.
        /// </summary>
        VT_None = 0,
        UndefinedVariable = VT_None, Scada = VT_None,
        VT_Bool = 1,
        Bool = VT_Bool, BOOL = VT_Bool, Boolean = VT_Bool, BoolVariable = VT_Bool, DigitalType = VT_Bool,
        VT_Int64 = 2,
        Int64 = VT_Int64, Integer = VT_Int64, INT = VT_Int64, LONGINT = VT_Int64, UDINT = VT_Int64, DINT = VT_Int64, IntVariable = VT_Int64,
        VT_Double = 3,
        Double = VT_Double, DOUBLE = VT_Double, Real = VT_Double, REAL = VT_Double, Analogue = VT_Double, FloatingPoint = VT_Double, DoubleVariable = VT_Double,
        VT_String = 4,
        String = VT_String, STRING = VT_String, StringVariable = VT_String,
        VT_DateTime = 5,
        DateTime = VT_DateTime, DATETIME = VT_DateTime, Date = VT_DateTime, DateTimeVariable = VT_DateTime,
        VT_TPG = 6,
        TPG = VT_TPG, TPGFile = VT_TPG, TPGMessage = VT_TPG, SpecialVariable = VT_TPG,
        VT_Array = 7,
        ByteArray = VT_Array, ARRAY = VT_Array, ByteArrayVariable = VT_Array,
    }

    /// <summary>
    /// Which variables ListAvailableVariables returns (see VariableDescriptionList.AddAllDescriptions).
    /// </summary>
    public enum VariableSelection
    {
        None = 0,
        All = 1,
        AllVariables = All,
        Used = 2,
        Execution = Used,
        // The order keeps OPC the name ToString gives (167's list shows it and finds it again on reopening).
        OPCVariables = 3,
        VisibleVars = OPCVariables,
        OPC = 3,
        ReadMonitoredVariables = OPC,
        Alarms = 4,
        ReadAlarms = Alarms,
        // The variable lists the MiniPLC platform (209) keeps per compile: the whole data model and
        // the variables of the output terminals by origin (local, output, input).
        DataModelVariables = 5,
        LocalVariables = 6,
        OutputVariables = 7,
        InputVariables = 8,
        /// <summary>The OPC client's fallback when its setting does not parse; the server has no set of its own for it and lists all.</summary>
        WriteOnly = 5,
    }

    /// <summary>
    /// Value of one variable with its type, time stamp and quality, as it travels over the socket.
    /// Layout: 16 GUID bytes, Int32 type, the value, Int64 time ticks, Int32 quality.
    /// </summary>
    [Serializable]
    public class VariableImage
    {
        private Guid m_guid;
        private object m_value;
        private VariableType m_variable_type;
        private ValueAttributes m_value_attrs;

        public Guid GUID { get { return m_guid; } }
        public object Value { get { return m_value; } set { m_value = value; } }
        public VariableType VariableType { get { return m_variable_type; } }
        public ValueAttributes ValueAttrs { get { return m_value_attrs; } set { m_value_attrs = value; } }

        public VariableImage(Guid guid, object value, VariableType variable_type, ValueAttributes value_attrs)
        {
            m_guid = guid;
            m_value = value;
            m_variable_type = variable_type;
            m_value_attrs = value_attrs;
        }

        /// <summary>Image of the current value of an engine variable.</summary>
        public VariableImage(IVariable variable)
        {
            m_guid = variable.GUID;
            m_variable_type = GetVariableType(variable);
            m_value = variable.GetValue(out m_value_attrs);
            // A boxed enum becomes a plain long. This matches GetVariableType mapping enum types
            // to VT_Int64, so Send and receivers handle a long value.
            if (m_value != null && m_value.GetType().IsEnum)
                m_value = Convert.ToInt64(m_value);
        }

        private VariableImage()
        {
        }

        public static VariableType GetVariableType(IVariable variable)
        {
            return GetVariableType(variable.UnderlyingType);
        }

        /// <summary>The same for a communication variable (the AlvoTix native driver writes them).</summary>
        public static VariableType GetVariableType(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable variable)
        {
            return GetVariableType(variable.UnderlyingType);
        }

        /// <summary>
        /// Matches exact types only. For example, an int or float variable maps to VT_None, and
        /// Send then writes no value bytes for it.
        /// </summary>
        private static VariableType GetVariableType(Type t)
        {
            if (t == typeof(bool)) return VariableType.VT_Bool;
            if (t == typeof(long) || t.IsEnum) return VariableType.VT_Int64;
            if (t == typeof(double)) return VariableType.VT_Double;
            if (t == typeof(string)) return VariableType.VT_String;
            if (t == typeof(System.DateTime)) return VariableType.VT_DateTime;
            if (t == typeof(TPGValue)) return VariableType.VT_TPG;
            if (t == typeof(ByteArrayValue)) return VariableType.VT_Array;
            return VariableType.VT_None;
        }

        public static VariableImage Read(BinaryReader reader, bool versioned_data)
        {
            VariableImage vi = new VariableImage();
            // new Guid(byte[]) reverses Guid.ToByteArray used in Send.
            vi.m_guid = new Guid(reader.ReadBytes(16));
            vi.m_variable_type = (VariableType)reader.ReadInt32();
            // VT_None or an unknown tag reads no value bytes and leaves Value null. The time and
            // quality follow directly.
            switch (vi.m_variable_type)
            {
                case VariableType.VT_Bool: vi.m_value = reader.ReadBoolean(); break;
                case VariableType.VT_Int64: vi.m_value = reader.ReadInt64(); break;
                case VariableType.VT_Double: vi.m_value = reader.ReadDouble(); break;
                case VariableType.VT_String: vi.m_value = reader.ReadString(); break;
                case VariableType.VT_DateTime: vi.m_value = new System.DateTime(reader.ReadInt64()); break;
                case VariableType.VT_TPG: vi.m_value = TPGValue.Read(reader, versioned_data); break;
                case VariableType.VT_Array: vi.m_value = ByteArrayValue.Read(reader); break;
            }
            // Time ticks then quality, the same trailing order Send writes.
            vi.m_value_attrs = new ValueAttributes(new RuntimeValueAttributes(new System.DateTime(reader.ReadInt64()), (ValueQuality)reader.ReadInt32()));
            return vi;
        }

        public static async Task<VariableImage> ReadNonBlock(IDataCommunicator dataCommunicator, MemoryStreamWithDifferentReadAndWritePosition stream, bool versioned_data)
        {
            VariableImage vi = new VariableImage();
            // 20 bytes is 16 for the GUID plus 4 for the type tag.
            await Helpers.EnsureByteCount(dataCommunicator, stream, 20);
            vi.m_guid = new Guid(GenericBitConverter.ReadBytes(stream, 16));
            // Little-endian, matching BinaryWriter, which always writes little-endian.
            vi.m_variable_type = (VariableType)GenericBitConverter.ReadInt32(Endianness.LittleEndian, stream);
            switch (vi.m_variable_type)
            {
                case VariableType.VT_Bool:
                    // BinaryWriter.Write(bool) writes one byte.
                    await Helpers.EnsureByteCount(dataCommunicator, stream, 1);
                    vi.m_value = GenericBitConverter.ReadBool(Endianness.LittleEndian, stream);
                    break;
                case VariableType.VT_Int64:
                    await Helpers.EnsureByteCount(dataCommunicator, stream, 8);
                    vi.m_value = GenericBitConverter.ReadInt64(Endianness.LittleEndian, stream);
                    break;
                case VariableType.VT_Double:
                    await Helpers.EnsureByteCount(dataCommunicator, stream, 8);
                    vi.m_value = GenericBitConverter.ReadFloat64(Endianness.LittleEndian, stream);
                    break;
                case VariableType.VT_String:
                    // The string carries its own length prefix, so no fixed byte count can be
                    // awaited first. The helper reads as much as it needs.
                    vi.m_value = await Helpers.ReadStringFromStream(dataCommunicator, stream);
                    break;
                case VariableType.VT_DateTime:
                    await Helpers.EnsureByteCount(dataCommunicator, stream, 8);
                    vi.m_value = new System.DateTime(GenericBitConverter.ReadInt64(Endianness.LittleEndian, stream));
                    break;
                case VariableType.VT_TPG:
                    vi.m_value = await TPGValue.ReadNonBlock(dataCommunicator, stream, versioned_data);
                    break;
                case VariableType.VT_Array:
                    vi.m_value = await ByteArrayValue.ReadNonBlock(dataCommunicator, stream);
                    break;
            }
            // 12 bytes is 8 for the time ticks plus 4 for the quality.
            await Helpers.EnsureByteCount(dataCommunicator, stream, 12);
            System.DateTime time = new System.DateTime(GenericBitConverter.ReadInt64(Endianness.LittleEndian, stream));
            vi.m_value_attrs = new ValueAttributes(new RuntimeValueAttributes(time, (ValueQuality)GenericBitConverter.ReadInt32(Endianness.LittleEndian, stream)));
            return vi;
        }

        public void Send(BinaryWriter writer, bool versioned_data)
        {
            writer.Write(m_guid.ToByteArray());
            writer.Write((int)m_variable_type);
            switch (m_variable_type)
            {
                case VariableType.VT_Bool: writer.Write(Convert.ToBoolean(m_value)); break;
                // Convert.To* accepts any convertible value, for example an int stored in Value
                // after construction.
                case VariableType.VT_Int64: writer.Write(Convert.ToInt64(m_value)); break;
                case VariableType.VT_Double: writer.Write(Convert.ToDouble(m_value)); break;
                // A null string goes out as "", so it reads back as "" rather than null.
                case VariableType.VT_String: writer.Write(m_value == null ? "" : m_value.ToString()); break;
                // The unboxing cast throws if Value is null or not a DateTime. In that case
                // nothing after the GUID and type tag is written for this image.
                case VariableType.VT_DateTime: writer.Write(((System.DateTime)m_value).Ticks); break;
                case VariableType.VT_TPG: ((TPGValue)m_value).Write(writer, versioned_data); break;
                case VariableType.VT_Array: ((ByteArrayValue)m_value).Write(writer); break;
            }
            // Both Send branches depend on m_value_attrs being set, which both constructors and
            // both readers do.
            writer.Write(m_value_attrs.RuntimeAttributes.Time.Ticks);
            writer.Write((int)m_value_attrs.RuntimeAttributes.Quality);
        }
    }

    /// <summary>
    /// List of variable images. Layout: Int32 count, then each image.
    /// </summary>
    [Serializable]
    public class VariableImageList
    {
        /// <summary>
        /// AddVariable accepts null entries. The indexer returns null for them, and Send skips
        /// them.
        /// </summary>
        private ArrayList m_images = new ArrayList();

        public int Count { get { return m_images.Count; } }
        public VariableImage this[int index] { get { return m_images[index] as VariableImage; } }
        public System.Collections.IEnumerator GetEnumerator() { return m_images.GetEnumerator(); }

        public void AddVariable(VariableImage image)
        {
            m_images.Add(image);
        }

        /// <summary>
        /// Appends to any images already held; it does not clear the list first.
        /// </summary>
        public void Read(BinaryReader reader, bool versioned_data)
        {
            int cnt = reader.ReadInt32();
            for (int i = 0; i < cnt; i++)
                m_images.Add(VariableImage.Read(reader, versioned_data));
        }

        public async Task ReadNonBlock(IDataCommunicator dataCommunicator, MemoryStreamWithDifferentReadAndWritePosition stream, bool versioned_data)
        {
            await Helpers.EnsureByteCount(dataCommunicator, stream, 4);
            int cnt = GenericBitConverter.ReadInt32(Endianness.LittleEndian, stream);
            for (int i = 0; i < cnt; i++)
                m_images.Add(await VariableImage.ReadNonBlock(dataCommunicator, stream, versioned_data));
        }

        /// <summary>Null entries are left out.</summary>
        public void Send(BinaryWriter writer, bool versioned_data)
        {
            // The non-null images are counted first so the prefix matches what follows. For
            // example, three entries with one null write 2 and then two images.
            int cnt = 0;
            foreach (VariableImage vi in m_images)
                if (vi != null) cnt++;
            writer.Write(cnt);
            foreach (VariableImage vi in m_images)
                if (vi != null) vi.Send(writer, versioned_data);
        }
    }
}
