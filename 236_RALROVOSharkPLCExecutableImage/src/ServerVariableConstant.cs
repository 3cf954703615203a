/*
 * Server variable holding a constant whose runtime type fixes its cache size and type name when it
 * is constructed. DetermineLengthAndTypeForValue maps each supported type to a byte size and a
 * type name, and throws for any other type. On write, scalars are padded with zero bytes to a
 * multiple of their own size and strings to a multiple of 2, then written in the image's
 * endianness; byte arrays go out verbatim without alignment.
 */
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    public class ServerVariableConstant : ServerVariableBase
    {
        protected override ServerVariableType GetServerVariableType()
        {
            return ServerVariableType.Constant;
        }

        /// <summary>
        /// Boxed value. Its runtime type, not a declared type, selects the size, the type name and
        /// the encoding in both methods below.
        /// </summary>
        private object m_Value;

        /// <summary>
        /// An unsupported value type throws ArgumentException here, so such a constant never
        /// reaches Write.
        /// </summary>
        public ServerVariableConstant(SharkExecutableImage image, object value)
            : base(image, 0, "")
        {
            m_Value = value;
            DetermineLengthAndTypeForValue();
        }

        /// <summary>
        /// With a null value the cache size is 0 and the type name empty, so Write emits nothing.
        /// </summary>
        public ServerVariableConstant(SharkExecutableImage image)
            : base(image, 0, "")
        {
            m_Value = null;
            DetermineLengthAndTypeForValue();
        }

        void DetermineLengthAndTypeForValue()
        {
            if (m_Value != null)
            {
                System.Type t = m_Value.GetType();

                if (m_Value is sbyte)
                {
                    this.ValueCacheSize = 1;
                    this.TypeFullName = "$sint$";
                }
                else if (m_Value is System.Int16)
                {
                    this.ValueCacheSize = 2;
                    this.TypeFullName = "$int$";
                }
                else if (m_Value is System.Int32)
                {
                    this.ValueCacheSize = 4;
                    this.TypeFullName = "$dint$";
                }
                else if (m_Value is System.Int64)
                {
                    this.ValueCacheSize = 8;
                    this.TypeFullName = "$lint$";
                }
                else if (m_Value is System.Byte)
                {
                    this.ValueCacheSize = 1;
                    this.TypeFullName = "$usint$";
                }
                else if (m_Value is System.UInt16)
                {
                    this.ValueCacheSize = 2;
                    this.TypeFullName = "$uint$";
                }
                else if (m_Value is System.UInt32)
                {
                    this.ValueCacheSize = 4;
                    this.TypeFullName = "$udint$";
                }
                else if (m_Value is System.UInt64)
                {
                    this.ValueCacheSize = 8;
                    this.TypeFullName = "$ulint$";
                }
                else if (m_Value is System.Single)
                {
                    this.ValueCacheSize = 4;
                    this.TypeFullName = "$real$";
                }
                else if (m_Value is System.Double)
                {
                    this.ValueCacheSize = 8;
                    this.TypeFullName = "$lreal$";
                }
                else if (m_Value is System.String)
                {
                    System.String s = m_Value as System.String;

                    // Two bytes per character plus two more; for example, "abc" gives 3*2+2 = 8.
                    this.ValueCacheSize = (uint)((2 * s.Length) + 2);
                    this.TypeFullName = "$string$";
                }
                else if (m_Value is byte[])
                {
                    byte[] s = m_Value as byte[];

                    // The size is simply the array length; for example, a 12-byte block gives 12.
                    this.ValueCacheSize = (uint)s.Length;
                    this.TypeFullName = ""; // This will be deducted from size
                }
                else
                {
                    throw new System.ArgumentException($"ServerVariableConstant: Invalid data type for value {m_Value.GetType().FullName}");
                }
            }
            else
            {
                // null value
                this.ValueCacheSize = 0;
                this.TypeFullName = "";
            }
        }

        protected override void WriteDescendantSpecificData(System.IO.BinaryWriter bw, UidMapper uidMapper,
            ImagePartSimpleInfo partInfo)
        {
            // A null value has a cache size of zero, so nothing is written
            if (m_Value == null)
            {
                return;
            }

            // If value is a byte[], struct and array data is serialized without any alignment
            if (m_Value is byte[])
            {
                // Written as is, with no alignment padding and no length prefix.
                byte[] buffer = m_Value as byte[];
                
                GenericBitConverter.WriteBytes(buffer, bw); 
                return;
            }
            else
            {
                // Scalars align to their own size of 1, 2, 4 or 8. Each is a power of two, which
                // the mask arithmetic below relies on.
                uint padding = m_ValueCacheSize;

                if (m_Value is string)
                {
                    // All strings are aligned to 2 bytes
                    padding = 2;
                }

                // Now do the alignment
                byte[] buffer = new byte[(bw.BaseStream.Position + padding - 1 & ~(padding - 1)) - bw.BaseStream.Position];

                // Writes the bytes needed to reach the next multiple of padding. At position 5
                // with padding 4, (5+3) & ~3 = 8, so 3 zero bytes are written; an aligned
                // position, or a padding of 1, writes none.
                bw.Write(buffer);
            }
                
            // For the fixed-size types each branch writes exactly the ValueCacheSize chosen in
            // DetermineLengthAndTypeForValue.
            if (m_Value is System.SByte)
            {
                GenericBitConverter.WriteInt8(Image.Endianness, (System.SByte)m_Value, bw);
            }
            else if (m_Value is System.Int16)
            {
                GenericBitConverter.WriteInt16(Image.Endianness, (System.Int16)m_Value, bw);
            }
            else if (m_Value is System.Int32)
            {
                GenericBitConverter.WriteInt32(Image.Endianness, (System.Int32)m_Value, bw);
            }
            else if (m_Value is System.Int64)
            {
                GenericBitConverter.WriteInt64(Image.Endianness, (System.Int64)m_Value, bw);
            }
            else if (m_Value is System.Byte)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (System.Byte)m_Value, bw);
            }
            else if (m_Value is System.UInt16)
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, (System.UInt16)m_Value, bw);
            }
            else if (m_Value is System.UInt32)
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, (System.UInt32)m_Value, bw);
            }
            else if (m_Value is System.UInt64)
            {
                GenericBitConverter.WriteUInt64(Image.Endianness, (System.UInt64)m_Value, bw);
            }
            else if (m_Value is System.Single)
            {
                GenericBitConverter.WriteFloat(Image.Endianness, (System.Single)m_Value, bw);
            }
            else if (m_Value is System.Double)
            {
                GenericBitConverter.WriteDouble(Image.Endianness, (System.Double)m_Value, bw);
            }
            else if (m_Value is System.String)
            {
                GenericBitConverter.WriteTerminatedString(Image.Endianness, (System.String)m_Value, true, bw);
            }
            else
            {
                // The constructor has already rejected every other type, and null and byte arrays
                // returned earlier, so values set through the constructors do not reach this
                // branch.
                throw new System.ArgumentException($"ServerVariableConstant: Invalid data type for value {m_Value.GetType().FullName}");
            }
        }

        protected override void ReadDescendantSpecificData(System.IO.BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Nothing to do
        }
    }
}
