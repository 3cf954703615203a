/*
 * Describes the value type, element size and array length of an I/O point. Write stores them as
 * nine bytes: the type as one byte, then two 32-bit sizes in the given byte order.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications
{
    public struct IOTypeParameters
    {
        /// <summary>
        /// Backed by byte, so the cast in Write stores exactly the numeric values listed here.
        /// </summary>
        public enum VariableType : byte
        {
            Bool = 0,
            Real = 1,
            SignedInt = 2,
            UnsignedInt = 3
        }

        public VariableType Type;
        public uint TypeSize;
        public uint ArraySize;

        public IOTypeParameters(VariableType type, uint typeSize, uint arraySize)
        {
            Type = type;
            TypeSize = typeSize;
            ArraySize = arraySize;
        }

        public void Write(Endianness endian, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt8(endian, (byte)Type, bw);
            GenericBitConverter.WriteUInt32(endian, TypeSize, bw);
            GenericBitConverter.WriteUInt32(endian, ArraySize, bw);
        }

        public override string ToString()
        {
            return string.Format("Type:{0}, TypeSize:{1} - ArraySize:{2}",
                Type, TypeSize, ArraySize);
        }
    }
}
