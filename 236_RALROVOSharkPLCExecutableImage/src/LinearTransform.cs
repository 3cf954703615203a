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

            // Both values are stored as Int32 hundredths, so precision beyond two decimals is lost
            // by truncation, e.g. 1.239 is written as 123 and reads back as 1.23.
            GenericBitConverter.WriteInt32(Image.Endianness, (System.Int32)(m_K * 100), bw);
            GenericBitConverter.WriteInt32(Image.Endianness, (System.Int32)(m_Q * 100), bw);
        }

        public override void Read(System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);

            m_K = GenericBitConverter.ReadInt32(Image.Endianness, br) / 100.0;
            m_Q = GenericBitConverter.ReadInt32(Image.Endianness, br) / 100.0;
        }
    }
}
