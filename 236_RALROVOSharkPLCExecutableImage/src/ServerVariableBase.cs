/*
 * Base for a server variable record in the image. Write emits a type byte from
 * GetServerVariableType, a type reference, the value cache size, the subclass's own data, and
 * finally the address. Read consumes the same leading fields and then hands over to
 * ReadDescendantSpecificData. The type reference depends on InfrastructureSubPartsVersion: from
 * version 2 it is a UInt32 uid resolved from TypeFullName through the UidMapper, and before that a
 * single BuiltInTypeVmUids byte.
 */
using RALROVO.Core.Platforms;
using System;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public abstract class ServerVariableBase : ImagePartBase
    {
        /// <summary>
        /// Empty means no type, which Write stores as uint.MaxValue.
        /// </summary>
        protected string m_TypeFullName = "";

        protected ServerVariableAddress m_Address;
        public ServerVariableAddress Address
        {
            get => m_Address;
            set => m_Address = value;
        }

        /// <summary>
        /// Written and read only for records older than sub-part version 2.
        /// </summary>
        BuiltInTypeVmUids m_BuiltinType;
        [Obsolete]
        public BuiltInTypeVmUids BuiltinType
        {
            get => m_BuiltinType;
            set => m_BuiltinType = value;
        }

        public string TypeFullName
        {
            get => m_TypeFullName;
            set => m_TypeFullName = value;
        }

        protected uint m_ValueCacheSize;
        public uint ValueCacheSize
        {
            get => m_ValueCacheSize;
            set => m_ValueCacheSize = value;
        }

        /// <summary>
        /// Leaves TypeFullName empty, so a version 2 or later record from this constructor stores
        /// uint.MaxValue as the type uid.
        /// </summary>
        [Obsolete]
        public ServerVariableBase(SharkExecutableImage image, uint valueCacheSize, BuiltInTypeVmUids builtinType) : base(image)
        {
            m_ValueCacheSize = valueCacheSize;
            m_BuiltinType = builtinType;
        }

        public ServerVariableBase(SharkExecutableImage image, uint valueCacheSize, string typeFullName) : base(image)
        {
            m_ValueCacheSize = valueCacheSize;
            m_TypeFullName = typeFullName;
        }

        /// <summary>
        /// Descendant type of the ServerVariable type
        /// </summary>
        /// <returns></returns>
        protected abstract ServerVariableType GetServerVariableType();

        /// <summary>
        /// Address must be set before calling, because it is written unconditionally at the end of
        /// the record.
        /// </summary>
        public virtual void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            //Variable type
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)GetServerVariableType(), bw);
            if (partInfo.InfrastructureSubPartsVersion >= 2)
            {
                // uint.MaxValue is written when TypeFullName is empty. A name the mapper cannot
                // resolve also comes back as uint.MaxValue, and it is rejected with
                // ArgumentException so it cannot pass for "no type".
                uint typeUid = uint.MaxValue;
                if (m_TypeFullName != "")
                {
                    typeUid = uidMapper.GetUidByFqName(m_TypeFullName, uint.MaxValue);
                    if (typeUid == uint.MaxValue)
                    {
                        throw new ArgumentException($"Type UID for {m_TypeFullName} cannot be found");
                    }
                }
                GenericBitConverter.WriteUInt32(Image.Endianness, typeUid, bw);
            }
            else
            {
                //variable type
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_BuiltinType, bw);
            }

            //cache size
            GenericBitConverter.WriteUInt32(Image.Endianness, m_ValueCacheSize, bw);

            //descendant specific data
            WriteDescendantSpecificData(bw, uidMapper, partInfo);

            //data address
            m_Address.Write(bw, uidMapper, partInfo);
        }

        public virtual void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            //ServerVariable type
            _ = GenericBitConverter.ReadUInt8(Image.Endianness, br);

            // From version 2 the type uid is read but not kept, and TypeFullName is not restored
            // from it. Older versions restore BuiltinType.
            if (partInfo.InfrastructureSubPartsVersion >= 2)
            {
                _ = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            }
            else
            {
                m_BuiltinType = (BuiltInTypeVmUids)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            }

            m_ValueCacheSize = GenericBitConverter.ReadUInt32(Image.Endianness, br);

            // The subclass reads its own fields right after the cache size, in the order
            // WriteDescendantSpecificData wrote them.
            ReadDescendantSpecificData(br, partInfo);
        }

        protected abstract void WriteDescendantSpecificData(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo);

        protected abstract void ReadDescendantSpecificData(BinaryReader br, ImagePartSimpleInfo partInfo);
    }
}
