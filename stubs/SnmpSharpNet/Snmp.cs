// Stand-in for the SnmpSharpNet library (SNMP v1/v2c packets), which is not served on NuGet. It has
// only the members the SNMP client driver (107) calls, with the library's names, and encodes and
// decodes real SNMP messages in BER: community packets with Get/Response/trap PDUs whose
// variable bindings carry INTEGER, OCTET STRING, NULL, OBJECT IDENTIFIER and the unsigned 32-bit
// application types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SnmpSharpNet
{
    /// <summary>
    /// Builds and parses SNMP v1/v2c community messages in BER. A packet encodes its version, its
    /// community and its PDU through nested Tlv calls. Decoding walks the bytes with Ber readers,
    /// which Enter each constructed value and Read its children into AsnType subclasses chosen by
    /// tag.
    /// </summary>
    public enum SnmpVersion { Ver1 = 0, Ver2 = 1, Ver3 = 3 }

    public enum PduType : byte { Get = 0xA0, GetNext = 0xA1, Response = 0xA2, Set = 0xA3, Trap = 0xA4, GetBulk = 0xA5, Inform = 0xA6, V2Trap = 0xA7 }

    public static class SnmpConstants
    {
        public const byte SMI_INTEGER = 0x02, SMI_STRING = 0x04, SMI_NULL = 0x05, SMI_OBJECTID = 0x06, SMI_IPADDRESS = 0x40,
            SMI_COUNTER32 = 0x41, SMI_GAUGE32 = 0x42, SMI_TIMETICKS = 0x43, SMI_OPAQUE = 0x44, SMI_COUNTER64 = 0x46;

        static readonly Dictionary<byte, string> Names = new Dictionary<byte, string> { { SMI_INTEGER, "Integer32" }, { SMI_STRING, "OctetString" },
            { SMI_NULL, "Null" }, { SMI_OBJECTID, "ObjectId" }, { SMI_IPADDRESS, "IPAddress" }, { SMI_COUNTER32, "Counter32" },
            { SMI_GAUGE32, "Gauge32" }, { SMI_TIMETICKS, "TimeTicks" }, { SMI_OPAQUE, "Opaque" }, { SMI_COUNTER64, "Counter64" } };

        public static string GetTypeName(byte type) => Names.TryGetValue(type, out var name) ? name : "Unknown";
    }

    /// <summary>A BER value: its type tag and its content octets.</summary>
    public class AsnType
    {
        public byte Type { get; protected set; }
        protected byte[] m_content = new byte[0];

        internal byte[] Encode() => Ber.Tlv(Type, m_content);

        internal static AsnType Decode(byte type, byte[] content)
        {
            AsnType value;
            switch (type)
            {
                case SnmpConstants.SMI_INTEGER: value = new Integer32(); break;
                case SnmpConstants.SMI_STRING: value = new OctetString(); break;
                case SnmpConstants.SMI_OBJECTID: value = new Oid(); break;
                // Counter32, Gauge32 and TimeTicks all decode to UInteger32 in this stub, which
                // keeps the tag in Type; the library returns its own Counter32, Gauge32 and
                // TimeTicks subclasses.
                case SnmpConstants.SMI_COUNTER32: case SnmpConstants.SMI_GAUGE32: case SnmpConstants.SMI_TIMETICKS: value = new UInteger32(); break;
                // IP address, Opaque and Counter64 values become a plain AsnType here, with no
                // Value and only the raw content; the library has IpAddress, Opaque and Counter64
                // classes for them.
                default: value = new AsnType(); break;
            }
            value.Type = type;
            value.m_content = content;
            return value;
        }
    }

    public class Null : AsnType { public Null() { Type = SnmpConstants.SMI_NULL; } }

    public class Integer32 : AsnType
    {
        public Integer32() { Type = SnmpConstants.SMI_INTEGER; }
        public Integer32(int value) : this() { m_content = Ber.Integer(value); }
        public int Value => (int)Ber.ToInteger(m_content);
        public override string ToString() => Value.ToString();
    }

    /// <summary>Counter32, Gauge32 and TimeTicks: an unsigned 32-bit number.</summary>
    public class UInteger32 : AsnType
    {
        public UInteger32() { Type = SnmpConstants.SMI_GAUGE32; }
        public uint Value => (uint)Ber.ToInteger(m_content);
        public override string ToString() => Value.ToString();
    }

    public class OctetString : AsnType
    {
        public OctetString() { Type = SnmpConstants.SMI_STRING; }
        public void Set(string value) { m_content = Encoding.UTF8.GetBytes(value ?? ""); }
        public override string ToString() => Encoding.UTF8.GetString(m_content);
    }

    public class Oid : AsnType, IComparable<Oid>
    {
        public Oid() { Type = SnmpConstants.SMI_OBJECTID; }

        public Oid(string oid) : this()
        {
            var arcs = oid.Trim('.').Split('.').Select(uint.Parse).ToArray();
            var content = new List<byte> { (byte)(arcs[0] * 40 + (arcs.Length > 1 ? arcs[1] : 0)) }; // a lone arc n is taken as n.0
            foreach (var arc in arcs.Skip(2))
            {
                var base128 = new List<byte> { (byte)(arc & 0x7F) };
                for (var rest = arc >> 7; rest != 0; rest >>= 7) base128.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                content.AddRange(base128);
            }
            m_content = content.ToArray();
        }

        public override string ToString()
        {
            var arcs = new List<uint> { (uint)m_content[0] / 40, (uint)m_content[0] % 40 };
            uint arc = 0;
            foreach (var b in m_content.Skip(1))
            {
                arc = arc << 7 | (uint)(b & 0x7F);
                if ((b & 0x80) == 0) { arcs.Add(arc); arc = 0; }
            }
            return string.Join(".", arcs);
        }

        public override bool Equals(object obj) => obj is Oid other && m_content.SequenceEqual(other.m_content);
        public override int GetHashCode() => ToString().GetHashCode();
        public int CompareTo(Oid other) => string.CompareOrdinal(ToString(), other.ToString());
    }

    /// <summary>A variable binding: an OID and its value (NULL in a request).</summary>
    public class Vb
    {
        public Vb(Oid oid) : this(oid, new Null()) { }
        public Vb(Oid oid, AsnType value) { Oid = oid; Value = value; }
        public Oid Oid { get; set; }
        public AsnType Value { get; set; }
    }

    public class VbCollection : List<Vb>
    {
        public void Add(Oid oid) => Add(new Vb(oid));
        public Oid[] OidArray() => this.Select(vb => vb.Oid).ToArray();

        internal byte[] Encode() => Ber.Tlv(0x30, this.SelectMany(vb => Ber.Tlv(0x30, vb.Oid.Encode().Concat(vb.Value.Encode()).ToArray())).ToArray());

        internal void Decode(Ber reader)
        {
            var sequence = reader.Enter(0x30);
            while (!sequence.AtEnd)
            {
                var vb = sequence.Enter(0x30);
                var oid = (Oid)vb.Read();
                Add(new Vb(oid, vb.Read()));
            }
        }
    }

    public class Pdu
    {
        public PduType Type { get; set; } = PduType.Get;
        public int RequestId { get; set; }
        public int ErrorStatus { get; set; }
        public int ErrorIndex { get; set; }
        public VbCollection VbList { get; } = new VbCollection();
        public int VbCount => VbList.Count;
        public Vb this[int index] => VbList[index];

        /// <summary>The trap's OID: the value bound to snmpTrapOID.0 in a v2 trap.</summary>
        public Oid TrapObjectID => VbList.FirstOrDefault(vb => vb.Oid.Equals(new Oid("1.3.6.1.6.3.1.1.4.1.0")))?.Value as Oid;

        public void Reset()
        {
            VbList.Clear();
            ErrorStatus = ErrorIndex = 0;
        }

        internal byte[] Encode() => Ber.Tlv((byte)Type, Ber.Tlv(SnmpConstants.SMI_INTEGER, Ber.Integer(RequestId))
            .Concat(Ber.Tlv(SnmpConstants.SMI_INTEGER, Ber.Integer(ErrorStatus))).Concat(Ber.Tlv(SnmpConstants.SMI_INTEGER, Ber.Integer(ErrorIndex)))
            .Concat(VbList.Encode()).ToArray());

        internal void Decode(Ber reader)
        {
            var pdu = reader.Enter(out var type);
            Type = (PduType)type;
            RequestId = ((Integer32)pdu.Read()).Value;
            ErrorStatus = ((Integer32)pdu.Read()).Value;
            ErrorIndex = ((Integer32)pdu.Read()).Value;
            VbList.Decode(pdu);
        }
    }

    /// <summary>A community-based message: SEQUENCE { version, community, PDU }.</summary>
    public abstract class SnmpPacket
    {
        readonly SnmpVersion m_version;
        protected SnmpPacket(SnmpVersion version) { m_version = version; }

        public OctetString Community { get; } = new OctetString();
        public Pdu Pdu { get; } = new Pdu();

        public byte[] encode() => Ber.Tlv(0x30, Ber.Tlv(SnmpConstants.SMI_INTEGER, Ber.Integer((int)m_version))
            .Concat(Community.Encode()).Concat(EncodePdu()).ToArray());

        public int decode(byte[] buffer, int length)
        {
            var message = new Ber(buffer, 0, length).Enter(0x30);
            if (((Integer32)message.Read()).Value != (int)m_version) throw new InvalidDataException("SNMP version mismatch");
            Community.Set(message.Read().ToString());
            DecodePdu(message);
            return length;
        }

        internal virtual byte[] EncodePdu() => Pdu.Encode();
        internal virtual void DecodePdu(Ber message) => Pdu.Decode(message);
    }

    public class SnmpV1Packet : SnmpPacket { public SnmpV1Packet() : base(SnmpVersion.Ver1) { } }

    public class SnmpV2Packet : SnmpPacket { public SnmpV2Packet() : base(SnmpVersion.Ver2) { } }

    /// <summary>The v1 Trap-PDU: enterprise, agent address, generic and specific trap, time stamp, bindings.</summary>
    public class TrapPdu
    {
        public Oid Enterprise { get; set; } = new Oid();
        public VbCollection VbList { get; } = new VbCollection();
    }

    public class SnmpV1TrapPacket : SnmpPacket
    {
        public SnmpV1TrapPacket() : base(SnmpVersion.Ver1) { }
        public TrapPdu TrapPdu { get; } = new TrapPdu();

        /// <summary>
        /// Encoding a v1 trap throws NotSupportedException in this stub, whereas the library's
        /// SnmpV1TrapPacket can encode traps for sending.
        /// </summary>
        internal override byte[] EncodePdu() => throw new NotSupportedException("the driver only receives traps");

        internal override void DecodePdu(Ber message)
        {
            var pdu = message.Enter((byte)PduType.Trap);
            TrapPdu.Enterprise = (Oid)pdu.Read();
            // These four fields are read and dropped in this stub. The library's TrapPdu keeps
            // them as properties, which this TrapPdu does not have.
            for (int i = 0; i < 4; i++) pdu.Read(); // agent address, generic trap, specific trap, time stamp
            TrapPdu.VbList.Clear();
            TrapPdu.VbList.Decode(pdu);
        }
    }

    /// <summary>BER encoding and a reader over one constructed value's content.</summary>
    internal class Ber
    {
        readonly byte[] m_buffer;
        int m_position;
        readonly int m_end;

        internal Ber(byte[] buffer, int start, int end) { m_buffer = buffer; m_position = start; m_end = end; }

        internal bool AtEnd => m_position >= m_end;

        byte[] Next(out byte type)
        {
            if (m_position + 2 > m_end) throw new InvalidDataException("BER value past the end");
            type = m_buffer[m_position++];
            int length = m_buffer[m_position++];
            if ((length & 0x80) != 0)
            {
                int octets = length & 0x7F;
                length = 0;
                while (octets-- > 0) length = length << 8 | m_buffer[m_position++];
            }
            if (m_position + length > m_end) throw new InvalidDataException("BER value past the end");
            var content = new byte[length];
            Array.Copy(m_buffer, m_position, content, 0, length);
            m_position += length;
            return content;
        }

        internal AsnType Read() { var content = Next(out var type); return AsnType.Decode(type, content); }

        internal Ber Enter(out byte type) { var content = Next(out type); return new Ber(content, 0, content.Length); }

        internal Ber Enter(byte expected)
        {
            var inner = Enter(out var type);
            if (type != expected) throw new InvalidDataException($"BER type 0x{type:X2}, expected 0x{expected:X2}");
            return inner;
        }

        internal static byte[] Tlv(byte type, byte[] content)
        {
            var head = new List<byte> { type };
            if (content.Length < 0x80) head.Add((byte)content.Length);
            else
            {
                var length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                head.Add((byte)(0x80 | length.Length));
                head.AddRange(length);
            }
            return head.Concat(content).ToArray();
        }

        internal static byte[] Integer(long value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().ToList();
            while (bytes.Count > 1 && ((bytes[0] == 0 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80))) bytes.RemoveAt(0);
            return bytes.ToArray();
        }

        internal static long ToInteger(byte[] content)
        {
            long value = content.Length > 0 && content[0] >= 0x80 ? -1 : 0;
            foreach (var b in content) value = value << 8 | b;
            return value;
        }
    }
}
