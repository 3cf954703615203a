/*
 * Describes a server variable that is bound to a BACnet object and property, adding an object id,
 * a property id and a value tag to the base server variable. Write and Read append these three
 * fields after the base fields, in the image's endianness and in the same fixed order. Equality
 * looks only at the object and property ids.
 */
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet
{
    public class BacnetVariableAddress : ServerVariableVM
    {
        private uint m_ObjectId;
        public uint ObjectId
        {
            get { return m_ObjectId; }
            set { m_ObjectId = value; }
        }
        private uint m_PropertyId;
        public uint PropertyId
        {
            get { return m_PropertyId; }
            set { m_PropertyId = value; }
        }
        private BacnetTag m_ValueType;
        public BacnetTag ValueType
        {
            get { return m_ValueType; }
            set { m_ValueType = value; }
        }

        ///BACnet_Comm address for a variable
        [System.Obsolete]
        public BacnetVariableAddress(SharkExecutableImage image, FqNameAndOffset variableAndOffset, uint length,
            BuiltInTypeVmUids builtinType, uint objectId, uint propertyId, BacnetTag valueType) : 
            base(image, variableAndOffset, length, builtinType)
        {
            m_ObjectId = objectId;
            m_PropertyId = propertyId;
            m_ValueType = valueType;
        }

        ///BACnet_Comm address for a variable
        public BacnetVariableAddress(SharkExecutableImage image, FqNameAndOffset variableAndOffset, uint length,
            string typeFullName, uint objectId, uint propertyId, BacnetTag valueType) : 
            base(image, variableAndOffset, length, typeFullName)
        {
            m_ObjectId = objectId;
            m_PropertyId = propertyId;
            m_ValueType = valueType;
        }

        ///BACnet_Comm address for the default creator.
        public BacnetVariableAddress (SharkExecutableImage image) : this(image, new FqNameAndOffset(), 0, "", 0, 0, BacnetTag.Null)
        {
        }

        /// <summary>
        /// Emits the base record first, then 10 more bytes: object id (4), property id (4) and
        /// value tag (2). Read depends on exactly this layout.
        /// </summary>
        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_ObjectId, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_PropertyId, bw);
            // The tag is stored in two bytes, so Read must read back a 16-bit value and cast it to
            // the enum.
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_ValueType, bw);
        }
        
        /// <summary>
        /// Consumes the base record and then the same 10 bytes in Write's order. Reading fields out
        /// of order or with a different endianness would shift every later value.
        /// </summary>
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);
            m_ObjectId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            m_PropertyId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            m_ValueType = (BacnetTag)GenericBitConverter.ReadUInt16(Image.Endianness, br); 
        }

        /// <summary>
        /// Value type and base fields are ignored, so two addresses for different variables can
        /// compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            BacnetVariableAddress other = obj as BacnetVariableAddress;
            if (other == null)
                return false;
            // For example, object 5 and property 85 equal object 5 and property 85, even when one
            // tag is Null and the other is not.
            return this.m_ObjectId == other.ObjectId && this.m_PropertyId == other.PropertyId;
        }
    }
}
