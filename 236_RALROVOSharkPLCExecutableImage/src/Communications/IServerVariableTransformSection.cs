/*
 * Defines short image sections that describe a transform for a server variable, each with its own
 * marker and version. The base class writes the return type as a UID looked up by name.
 * NoneTransformSection writes no content at all. LinearTransformSection writes the base UID, then
 * two coefficients scaled to integers, then from version 2 a flags byte and an optional
 * out-of-range value.
 */
using System;
using System.IO;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications
{
    public abstract class IServerVariableTransformSection : ImageSectionShort
    {
        private string m_ReturnType;

        public string ReturnType
        {
            get { return m_ReturnType; }
            set { m_ReturnType = value; }
        }

        protected IServerVariableTransformSection(ImagePartBase parent, byte version, ushort sectionMarker)
            : base(parent, version, sectionMarker)
        {
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // The return type is stored as a 4-byte UID taken from the mapper rather than as text,
            // so the stored value depends on the uidMapper in use.
            GenericBitConverter.WriteUInt32(this.Image.Endianness, uidMapper.GetUidByFqName(m_ReturnType), bw);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            uint dummy1 = GenericBitConverter.ReadUInt32(this.Image.Endianness,br);
        }
    }

    public class NoneTransformSection : IServerVariableTransformSection
    {
        public NoneTransformSection(SharkExecutableImage image)
            : base(image, 1, 0x0000)
        {
        }

        /// <summary>
        /// Overrides without calling the base, so this section carries no content, not even the
        /// return type UID. Only the ImageSectionShort header is written.
        /// </summary>
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
        }
    }

    public class LinearTransformSection : IServerVariableTransformSection
    {
        private double m_K;
        private double m_Q;
        /// <summary>
        /// The out-of-range value is written only when CheckLimits is set, and it must then hold a
        /// supported boxed type.
        /// </summary>
        private bool m_CheckLimits = false;
        private object m_OutOfRangeValue = null;

        public double Koef
        {
            get { return m_K; }
            set { m_K = value; }
        }

        public double Quocient
        {
            get { return m_Q; }
            set { m_Q = value; }
        }

        public bool CheckLimits
        {
            get { return m_CheckLimits; }
            set { m_CheckLimits = value; }
        }

        public object OutOfRangeValue
        {
            get { return m_OutOfRangeValue; }
            set { m_OutOfRangeValue = value; }
        }

        public LinearTransformSection(SharkExecutableImage image)
            : base(image, 2, 0x2D0D)
        {
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            base.WriteContent(bw,uidMapper);
            // Rounds to the nearest hundredth: 1.239 is stored as 124 and reads back as 1.24; values above
            // about 21.47 million overflow the int.
            GenericBitConverter.WriteInt32(this.Image.Endianness,(int)Math.Round(m_K * 100), bw); // save as int - limit 0.01
            GenericBitConverter.WriteInt32(this.Image.Endianness, (int)Math.Round(m_Q * 100), bw);

            // The constructor sets version 2, so the flags byte follows the coefficients unless
            // the version field has been lowered.
            if (m_SectionVersion >= 2)
            {
                byte flags = 0x00;
                // Bit 0 of the flags byte carries CheckLimits, and the other seven bits are
                // written as zero.
                if (m_CheckLimits)
                    flags |= 0x01;
                GenericBitConverter.WriteUInt8(this.Image.Endianness, flags, bw);
                if (m_CheckLimits)
                {
                    var returnTypeSection = this.Image.VmImageSection.ParsedImage.GetSectionForUID(uidMapper.GetUidByFqName(this.ReturnType)) as DataTypeSection;
                    // The boxed CLR type must match the size of the return type's data type
                    // section: byte needs size 1, ushort needs 2, and uint or float need 4. An
                    // int, a double or a null value never matches and throws ArgumentException.
                    if (m_OutOfRangeValue is byte && returnTypeSection.Size == 1)
                        GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)m_OutOfRangeValue, bw);
                    else if (m_OutOfRangeValue is ushort && returnTypeSection.Size == 2)
                        GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort)m_OutOfRangeValue, bw);
                    else if (m_OutOfRangeValue is uint && returnTypeSection.Size == 4)
                        GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint)m_OutOfRangeValue, bw);
                    else if (m_OutOfRangeValue is float && returnTypeSection.Size == 4)
                        GenericBitConverter.WriteFloat(this.Image.Endianness, (float)m_OutOfRangeValue, bw);
                    else
                        throw new ArgumentException("Unsupported type of m_OutOfRangeValue or value incompatible with return type");
                }
            }
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            base.ReadContent(br,sectionLength,strippedImage);
            m_K = (double)GenericBitConverter.ReadInt32(this.Image.Endianness,br) / 100;
            m_Q = (double)GenericBitConverter.ReadInt32(this.Image.Endianness,br) / 100;

            if (m_SectionVersion >= 2)
            {
                byte flags = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                // Only bit 0 is read back; any other bits in the flags byte are ignored.
                m_CheckLimits = (flags & 0x01) != 0;
            }
        }
    }
}
