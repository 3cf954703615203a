/*
 * Serializes one IEC 104 server variable: an address packed together with its ASDU type, a Group
 * value, a metadata group id, and, depending on the type, a threshold and a default interval. The
 * static type tests decide which optional fields exist, and Read and Write consult them in the
 * same order. As a result, the record length varies with the ASDU type. A single 32-bit store
 * backs both the float view and the 16-bit view of the threshold.
 */
using System.IO;
using RALROVO.Core.Platforms;
using System.Runtime.CompilerServices;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870
{
    public class Iec104ServerVariableAddress : ServerVariableAddress
    {
        /// <summary>
        /// Shared backing for both threshold properties. Writing either view overwrites the other.
        /// </summary>
        private uint m_ThresholdStore = 0;

        public float FloatThreshold
        {
            get
            {
                // Reinterprets the 32 stored bits as a float without any numeric conversion. The
                // float's bit pattern therefore passes through Read and Write unchanged.
                return Unsafe.As<uint, float>(ref m_ThresholdStore);
            }
            set
            {
                Unsafe.As<uint, float>(ref m_ThresholdStore) = value;
            }
        }

        public short Int16Threshold
        {
            get
            {
                return (short)(m_ThresholdStore & 0xFFFF);
            }
            set
            {
                // The cast sign-extends, so -1 is stored as 0xFFFFFFFF. The getter masks the low
                // 16 bits and casts back, which gives -1 again.
                m_ThresholdStore = (uint)value;
            }
        }

        public uint Address { get; set; }
        public ushort MetaGroupId { get; set; }
        public byte DefaultInterval { get; set; }
        public Iec104ASDUType AsduType { get; set; }
        public Iec104ASDUReason Group { get; set; }

        public Iec104ServerVariableAddress(SharkExecutableImage image) : base(image)
        {
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            var packedAddress = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            this.AsduType = (Iec104ASDUType)(packedAddress & 0xFF);
            // The low byte holds the ASDU type and the upper 24 bits hold the address. For
            // example, 0x0001230D yields type 13 and address 0x123.
            this.Address = packedAddress >> 8;
            this.Group = (Iec104ASDUReason)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            this.MetaGroupId = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            // Float types carry four threshold bytes, signed-integer types carry two, and all
            // other types carry none. For other types the store is zeroed, so no earlier threshold
            // remains.
            if (HasFloatThreshold(this.AsduType))
            {
                this.m_ThresholdStore = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            }
            else if (HasSintThreshold(this.AsduType))
            {
                this.Int16Threshold = GenericBitConverter.ReadInt16(Image.Endianness, br);
            }
            else
            {
                this.m_ThresholdStore = 0;
            }
            // Only the command types listed in IsIntervalType carry a trailing interval byte. A
            // float type without an interval gives a record of 4+1+2+4 = 11 bytes.
            if (IsIntervalType(this.AsduType))
            {
                this.DefaultInterval = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            }
            else
            {
                this.DefaultInterval = 0;
            }
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // Address bits above the lowest 24 are shifted out of the 32-bit value, so the type
            // byte always occupies the low 8 bits.
            var packedAddress = (Address << 8) + (byte)this.AsduType;
            GenericBitConverter.WriteUInt32(Image.Endianness, packedAddress, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)this.Group, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, MetaGroupId, bw);
            // Types without a threshold get no threshold bytes, which matches Read; Read then sets
            // the store to zero.
            if (HasFloatThreshold(this.AsduType))
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, this.m_ThresholdStore, bw);
            }
            else if (HasSintThreshold(this.AsduType))
            {
                GenericBitConverter.WriteInt16(Image.Endianness, Int16Threshold, bw);
            }
            if (IsIntervalType(this.AsduType))
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, DefaultInterval, bw);
            }
        }

        public static bool IsIntervalType(Iec104ASDUType type)
        {
            switch (type)
            {
                case Iec104ASDUType.C_SC_NA_1:
                case Iec104ASDUType.C_DC_NA_1:
                case Iec104ASDUType.C_RC_NA_1:
                case Iec104ASDUType.C_SC_TA_1:
                case Iec104ASDUType.C_DC_TA_1:
                case Iec104ASDUType.C_RC_TA_1:
                    return true;
                default:
                    return false;
            }
        }

        public static bool HasFloatThreshold(Iec104ASDUType type)
        {
            switch (type)
            {
                case Iec104ASDUType.M_ME_NA_1:
                case Iec104ASDUType.M_ME_TA_1:
                case Iec104ASDUType.M_ME_NC_1:
                case Iec104ASDUType.M_ME_TC_1:
                case Iec104ASDUType.M_ME_TD_1:
                case Iec104ASDUType.M_ME_TF_1:
                    return true;
                default:
                    return false;
            }
        }

        public static bool HasSintThreshold(Iec104ASDUType type)
        {
            switch (type)
            {
                case Iec104ASDUType.M_ME_NB_1:
                case Iec104ASDUType.M_ME_TB_1:
                case Iec104ASDUType.M_ME_TE_1:
                    return true;
                default:
                    return false;
            }
        }
    }
}
