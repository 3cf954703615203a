/*
 * Holds a server variable's kind, built-in type and length, and serializes them as a header: the
 * kind, then the built-in type, then the length, each written in the image's byte order. Write and
 * Read are virtual, so derived classes can extend the record. Read must consume the fields in
 * exactly the order Write emits them.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    //------------------------------------------------------------------------
    public abstract class ServerVariableAddressBase : ImagePartBase
    {
        //------------------------------------------------------------------------
        private ServerVariableType m_VariableType;
       

        private BuiltInTypeVmUids m_BuiltinType;
        public BuiltInTypeVmUids BuiltinType
        {
            get { return m_BuiltinType; }
            set { m_BuiltinType = value; }
        }

        //------------------------------------------------------------------------
        private UInt32 m_Length;
        public UInt32 Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        //------------------------------------------------------------------------
        public ServerVariableAddressBase(SharkExecutableImage image, ServerVariableType variableType, UInt32 length, BuiltInTypeVmUids builtinType) :
            base(image)
        {
            m_VariableType = variableType;
            m_Length = length;
            m_BuiltinType = builtinType;
        }

        //------------------------------------------------------------------------
        public virtual void Write(BinaryWriter bw, UidMapper uidMapper)
        {
            // Both enum values are cast to a byte, so any value above 255 would not survive a
            // write and read.
            GenericBitConverter.WriteUInt8(Image.Endianness, (Byte)m_VariableType, bw);
           
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_BuiltinType, bw);
           
            GenericBitConverter.WriteUInt32(Image.Endianness, m_Length, bw);
        }

        //------------------------------------------------------------------------
        public virtual void Read(BinaryReader br)
        {
            // The field order mirrors Write. Changing one method without the other misaligns every
            // later read from the stream.
            m_VariableType = (ServerVariableType)GenericBitConverter.ReadUInt8(Image.Endianness, br);

            m_BuiltinType = (BuiltInTypeVmUids)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            
            m_Length = GenericBitConverter.ReadUInt32(Image.Endianness, br);
        }
    }
}
