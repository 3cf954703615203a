using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    /// <summary>
    /// Linear scaling with coefficient Koef and offset Quocient, stored under id 1.
    /// </summary>
    public class LinearTransform : IServerVariableTransform
    {
        private System.Double m_K;
        private System.Double m_Q;

        public System.Double Koef
        {
            get { return m_K; }
            set { m_K = value; }
        }
        public System.Double Quocient
        {
            get { return m_Q; }
            set { m_Q = value; }
        }

        /// <summary>
        /// The FenteVo server deploy's (151) limit check: a scaled value out of the return type's range is
        /// replaced by OutOfRangeValue. Written as 236's LinearTransformSection (version 2) writes it, a flags byte (bit 0:
        /// check limits) and then the value in its own size, in the infrastructure sub-part version 5 only (the FenteVo
        /// server section's; no other section reaches it): the gate is chosen, no part gives it.
        /// </summary>
        public bool CheckLimits { get; set; }

        public object OutOfRangeValue { get; set; }

        public LinearTransform(SharkExecutableImage image)
            : this(image, (BuiltInTypeVmUids)0, 0, 0)
        {
        }

        public LinearTransform(SharkExecutableImage image, BuiltInTypeVmUids returnBuiltinType, System.Double k, System.Double q)
            : base(image, 1, returnBuiltinType)
        {
            m_K = k;
            m_Q = q;
        }

        public override void Write(System.IO.BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);

            // Both values are stored as Int32 hundredths, rounded to the nearest, e.g. 1.239 is
            // written as 124 and reads back as 1.24.
            GenericBitConverter.WriteInt32(Image.Endianness, (System.Int32)System.Math.Round(m_K * 100), bw);
            GenericBitConverter.WriteInt32(Image.Endianness, (System.Int32)System.Math.Round(m_Q * 100), bw);

            if (partInfo.InfrastructureSubPartsVersion >= 5)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)(CheckLimits ? 0x01 : 0x00), bw);
                if (CheckLimits)
                {
                    if (OutOfRangeValue is byte b)
                        GenericBitConverter.WriteUInt8(Image.Endianness, b, bw);
                    else if (OutOfRangeValue is ushort u16)
                        GenericBitConverter.WriteUInt16(Image.Endianness, u16, bw);
                    else if (OutOfRangeValue is uint u32)
                        GenericBitConverter.WriteUInt32(Image.Endianness, u32, bw);
                    else if (OutOfRangeValue is float f)
                        GenericBitConverter.WriteFloat(Image.Endianness, f, bw);
                    else
                        throw new System.ArgumentException("Unsupported type of OutOfRangeValue");
                }
            }
        }

        public override void Read(System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);

            m_K = GenericBitConverter.ReadInt32(Image.Endianness, br) / 100.0;
            m_Q = GenericBitConverter.ReadInt32(Image.Endianness, br) / 100.0;
            // as the section form: only the flag is read back
            if (partInfo.InfrastructureSubPartsVersion >= 5)
                CheckLimits = (GenericBitConverter.ReadUInt8(Image.Endianness, br) & 0x01) != 0;
        }
    }
}
