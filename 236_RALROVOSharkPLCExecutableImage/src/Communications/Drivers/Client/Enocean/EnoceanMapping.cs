/*
 * Writes the EnOcean client driver's parts into the executable image, each field passed through
 * GenericBitConverter in the image's endianness. EnoceanSection writes its device list first for
 * custom-data version 4 and up, then the protocol type byte, then the base section content. From
 * version 4 on, group addresses refer to a device by its position in that list instead of carrying
 * an id of their own. Device and variable addresses append their own fields after what their base
 * class writes, while the group address writes only its own fields. The set of fields depends on
 * the section version carried in ImagePartSimpleInfo.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean
{
    /// <summary>
    /// A device record holds the base fields, a 32-bit id, a learn-algorithm byte, a 16-bit
    /// linked-device index and a flags byte, in that order.
    /// </summary>
    public class EnoceanDeviceAddress : DeviceAddress
    {
        uint m_IdNumber;
        EnoceanLearnAlgorithm m_LearnAlgorithm;
        EnoceanDeviceAddress m_LinkedDevice;
        bool m_UseBaseId;

        public uint IdNumber { get => m_IdNumber; set => m_IdNumber = value; }
        public EnoceanLearnAlgorithm LearnAlgorithm { get => m_LearnAlgorithm; set => m_LearnAlgorithm = value; }
        public EnoceanDeviceAddress LinkedDevice { get => m_LinkedDevice; set => m_LinkedDevice = value; }
        public bool UseBaseId { get => m_UseBaseId; set => m_UseBaseId = value; }

        public EnoceanDeviceAddress(ClientDriverSection driver) : base(driver)
        {
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, partInfo);

            GenericBitConverter.WriteUInt32(Image.Endianness, m_IdNumber, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_LearnAlgorithm, bw);
            // The linked device is stored as its index in the parent section's Devices list, and
            // 65535 (ushort.MaxValue) stands for no linked device. IndexOf returns -1 for a device
            // that is not in the list, and the cast also turns that into 65535, so in the image
            // both cases look the same.
            ushort linkedDeviceIndex = (m_LinkedDevice != null ? (ushort)(Parent as EnoceanSection).Devices.IndexOf(m_LinkedDevice) : ushort.MaxValue);
            GenericBitConverter.WriteUInt16(Image.Endianness, linkedDeviceIndex, bw);
            // Bit 0 carries UseBaseId, and the other bits stay zero.
            byte flags = 0;
            if (m_UseBaseId)
            {
                flags |= 1;
            }
            GenericBitConverter.WriteUInt8(Image.Endianness, flags, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);

            m_IdNumber = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            m_LearnAlgorithm = (EnoceanLearnAlgorithm)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // The linked-device index is read only to move past its two bytes, so LinkedDevice is
            // not set from it here.
            GenericBitConverter.ReadUInt16(Image.Endianness, br);

            byte flags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // Only bit 0 is inspected, which matches the single bit that Write sets.
            m_UseBaseId = (flags & 1) != 0;
        }
    }

    /// <summary>
    /// A group address whose fields change with the section version. The properties marked Obsolete
    /// reach the image only for section versions below 4.
    /// </summary>
    public class EnoceanGroupAddress : GroupAddress
    {
        EnoceanAction m_Action;
        byte m_Eep1, m_Eep2, m_Eep3;
        uint m_IdNumber;
        EnoceanLearnAlgorithm m_LearnAlgorithm;
        EnoceanTelegramType m_TelegramType;
        EnoceanRpsType m_RpsTelegramType;
        byte m_VariableLengthData;
        bool m_UseBaseId;

        public EnoceanAction Action { get => m_Action; set => m_Action = value; }
        public byte Eep1 { get => m_Eep1; set => m_Eep1 = value; }
        public byte Eep2 { get => m_Eep2; set => m_Eep2 = value; }
        public byte Eep3 { get => m_Eep3; set => m_Eep3 = value; }
        
        [Obsolete]
        public uint IdNumber { get => m_IdNumber; set => m_IdNumber = value; }

        [Obsolete]
        public EnoceanLearnAlgorithm LearnAlgorithm { get => m_LearnAlgorithm; set => m_LearnAlgorithm = value; }

        [Obsolete]
        public EnoceanRpsType RpsTelegramType { get => m_RpsTelegramType; set => m_RpsTelegramType = value; }

        [Obsolete]
        public EnoceanTelegramType TelegramType { get => m_TelegramType; set => m_TelegramType = value; }

        [Obsolete]
        public bool UseBaseId { get => m_UseBaseId; set => m_UseBaseId = value; }

        public byte VariableLengthData { get => m_VariableLengthData; set => m_VariableLengthData = value; }

        public EnoceanGroupAddress(VariableGroup group, EnoceanAction action)
            : base(group)
        {
            this.m_Action = action;
        }

        /// <summary>
        /// Layouts by section version. Version 1 writes id (4), action (1) and telegram type (1),
        /// which is 6 bytes. Versions 2 and 3 add RPS type (2), variable-length data (1), learn
        /// algorithm (1) and flags (1), which is 11 bytes. Version 4 and up writes action (1),
        /// device index (2), three EEP bytes and variable-length data (1), which is 7 bytes.
        /// </summary>
        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // Before Version 4 the deviceaddress was not a foreign key but had the IdNumber property for itself
            if (partInfo.SectionVersion < 4)
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, m_IdNumber, bw);
            }

            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Action, bw);

            // Since Version 4: EEP and Device as Foreign Key
            if (partInfo.SectionVersion >= 4)
            {
                // DeviceAddress must be in the enclosing EnoceanSection's Devices list, which that
                // section writes ahead of its base content. A device that is not in the list gives
                // -1, which is written as 65535.
                ushort deviceIndex = (ushort)FindParent<EnoceanSection>().Devices.IndexOf(DeviceAddress);
                GenericBitConverter.WriteUInt16(Image.Endianness, deviceIndex, bw);
                GenericBitConverter.WriteUInt8(Image.Endianness, m_Eep1, bw);
                GenericBitConverter.WriteUInt8(Image.Endianness, m_Eep2, bw);
                GenericBitConverter.WriteUInt8(Image.Endianness, m_Eep3, bw);
            }

            if (partInfo.SectionVersion <= 3)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_TelegramType, bw);
            }

            if (partInfo.SectionVersion >= 2)
            {
                if (partInfo.SectionVersion <= 3)
                {
                    GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_RpsTelegramType, bw);
                }
                // Variable-length data is written for every version from 2 onward, including 4 and
                // up, unlike the fields on either side of it.
                GenericBitConverter.WriteUInt8(Image.Endianness, m_VariableLengthData, bw);

                // Before Version 4: Learn algorithm was in the cell
                // Since Version 4 in DeviceAddress
                if (partInfo.SectionVersion < 4)
                {
                    GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_LearnAlgorithm, bw);

                    byte flags = 0;
                    if (m_UseBaseId)
                    {
                        flags |= 1;
                    }
                    // Bit 0 carries UseBaseId, the same layout that the device record uses from
                    // version 4.
                    GenericBitConverter.WriteUInt8(Image.Endianness, flags, bw);
                }
            }
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
        }
    }

    public class EnoceanSection : ClientDriverSection
    {
        EnoceanProtocolType m_ProtocolType;

        public EnoceanProtocolType ProtocolType { get => m_ProtocolType; set => m_ProtocolType = value; }

        public EnoceanSection(SharkExecutableImage image, FqNameAndOffset commErrorVariableFqName, FqNameAndOffset prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion)
            : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1145392719u)
        {
            // ESP3 is the default until ReadContent or the ProtocolType setter replaces it.
            m_ProtocolType = EnoceanProtocolType.ESP3;
        }

        /// <summary>
        /// Maps the section version to the infrastructure sub-part version. Versions 1 and 2 give
        /// 1. Versions 3 through 7, and any other value such as 0 or 8, fall to the shared branch
        /// and give 2.
        /// </summary>
        protected override uint GetInfrastructureSubPartVersion(ulong sectionVersion)
        {
            switch (sectionVersion)
            {
                case 1:
                case 2:
                    return 1;
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                default:
                    return 2;
            }
        }

        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // Devices go first so that later records can refer to them by index. ReadContent must
            // keep the same order: devices, then the protocol byte, then the base content.
            if (this.m_SectionCustomDataLikeVersion >= 4)
            {
                // The part info passes the section version down to each device's Write. The last
                // argument is false when writing, while ReadContent fills it from strippedImage.
                ImagePartSimpleInfo infrastructureInfo = new ImagePartSimpleInfo(this.m_SectionCustomDataLikeVersion, 0, this.m_InfrastructureSubPartsVersion, false);
                WriteDevices(bw, infrastructureInfo);
            }

            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_ProtocolType, bw);

            base.WriteContent(bw, uidMapper);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
        {
            if (m_SectionCustomDataLikeVersion >= 4)
            {
                ImagePartSimpleInfo infrastructureInfo = new ImagePartSimpleInfo(this.m_SectionCustomDataLikeVersion, 0, this.m_InfrastructureSubPartsVersion, strippedImage);
                ReadDevices(br, infrastructureInfo);
            }

            m_ProtocolType = (EnoceanProtocolType)GenericBitConverter.ReadUInt8(Image.Endianness, br);

            base.ReadContent(br, sectionLength, strippedImage);
        }

        public override DeviceAddress CreateDeviceAddress()
        {
            throw new NotImplementedException();
        }

        public override GroupAddress CreateGroupAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }

        public override VariableAddress CreateVariableAddress(VariableGroup group)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A variable address holds binary-parsing parameters, a maximum offset, an optional multi-byte
    /// order and an RPS button. All of these are appended after the base variable-address fields.
    /// </summary>
    public class EnoceanVariableAddress : VariableAddress
    {
        IOBinaryParsingBaseParameters m_BaseParameters;
        ushort m_MaxOffset;
        byte[] m_MultiByteOrder;
        EnoceanRpsButton m_RpsButton;

        public EnoceanVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables,
            IOBinaryParsingBaseParameters baseParameters, ushort maxOffset, byte[] multiByteOrder, EnoceanRpsButton button)
            : base(group, variableAndOffset, userMappedVariables)
        {
            m_BaseParameters = baseParameters;
            m_MaxOffset = maxOffset;
            m_MultiByteOrder = multiByteOrder;
            m_RpsButton = button;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, uidMapper, partInfo);

            m_BaseParameters.Write(Image.Endianness, bw);

            GenericBitConverter.WriteUInt16(Image.Endianness, m_MaxOffset, bw);

            // The multi-byte order bytes are written only for built-in types, and no count is
            // written before them, so the reader must know how many follow. For example, a
            // three-byte array adds three bytes here, while a type that is not built in adds none.
            if (m_BaseParameters.Type == IOBinaryParsingBaseParameters.VariableType.BuiltIn)
            {
                for (int i = 0; i < m_MultiByteOrder.Length; i++)
                {
                    GenericBitConverter.WriteUInt8(Image.Endianness, m_MultiByteOrder[i], bw);
                }
            }

            // The RPS button byte is always the last field of the record.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_RpsButton, bw);
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string ToString()
        {
            // Only the base parameters are shown, not the offset, byte order or button.
            return m_BaseParameters.ToString();
        }
    }
}
