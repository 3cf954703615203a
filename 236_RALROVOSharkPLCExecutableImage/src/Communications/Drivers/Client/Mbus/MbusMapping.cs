/*
 * Writes M-Bus client driver parts into the executable image, and reads back the section and group
 * addresses, with GenericBitConverter in the image's endianness. Group addresses come in two
 * forms, chosen by section version. MbusGroupAddress carries the device addressing inline and
 * handles versions up to 6. MbusGroupAddressV2 handles version 7 and up and refers to a device by
 * its index in the parent MbusSection's Devices list. For version 7 and up, the section reads its
 * device list before its base content, and V2 records need that list filled when they resolve
 * their index. Each writer and its reader must keep the same field order for a given version.
 */
using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus
{
    /// <summary>
    /// Layout for section versions up to 6: primary address (1), secondary address (4), telegram
    /// number (1), response structure (1) and timeout in ms (4). From version 3 a flags byte
    /// follows, so a record is 11 or 12 bytes.
    /// </summary>
    public class MbusGroupAddress : GroupAddress
    {
        private byte m_PrimaryAddress;
        private uint m_SecondaryAddress;
        private byte m_TelegramNo;
        private byte m_ResponseStructure;
        private TimeSpan m_ResponseTimeout;
        private bool m_UseSecondaryAddress;
        private bool m_UseOffsetForValues;

        public byte PrimaryAddress { get => m_PrimaryAddress; set => m_PrimaryAddress = value; }
        public uint SecondaryAddress { get => m_SecondaryAddress; set => m_SecondaryAddress = value; }
        public byte TelegramNo { get => m_TelegramNo; set => m_TelegramNo = value; }
        public byte ResponseStructure { get => m_ResponseStructure; set => m_ResponseStructure = value; }
        public TimeSpan ResponseTimeout { get => m_ResponseTimeout; set => m_ResponseTimeout = value; }
        public bool UseSecondaryAddress { get => m_UseSecondaryAddress; set => m_UseSecondaryAddress = value; }
        public bool UseOffsetForValues { get => m_UseOffsetForValues; set => m_UseOffsetForValues = value; }

        public MbusGroupAddress(VariableGroup group, byte primaryAddress, uint secondaryAddress, byte telegramCount,
            byte telegramNo, byte responseStructure, TimeSpan readTimeout, bool useSecondaryAddress)
            : base(group)
        {
            this.m_PrimaryAddress = primaryAddress;
            this.m_SecondaryAddress = secondaryAddress;
            this.m_TelegramNo = telegramNo;
            this.m_ResponseStructure = responseStructure;
            this.m_ResponseTimeout = readTimeout;
            this.m_UseSecondaryAddress = useSecondaryAddress;
            // Offsets for values default to on. A record read from a version below 6 leaves this
            // value as the constructor or an earlier setter left it.
            this.m_UseOffsetForValues = true;
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // Versions 7 and up use MbusGroupAddressV2, so both Write and Read reject them here.
            if (partInfo.SectionVersion > 6)
            {
                throw new NotSupportedException("This version is not supported for this class (use MbusGroupAddressV2)");
            }

            GenericBitConverter.WriteUInt8(Image.Endianness, m_PrimaryAddress, bw);
            GenericBitConverter.WriteUInt32(Image.Endianness, m_SecondaryAddress, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_TelegramNo, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_ResponseStructure, bw);
            // The timeout is stored as whole milliseconds in 32 bits, so 1500.5 ms becomes 1500.
            GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_ResponseTimeout.TotalMilliseconds, bw);

            if (partInfo.SectionVersion >= 3)
            {
                int flags = 0;
                if (m_UseSecondaryAddress)
                {
                    flags |= 1;
                }
                // Bit 0 is UseSecondaryAddress from version 3, and bit 1 is set only from version
                // 6. For example, with both flags true, version 6 writes 3 and version 5 writes 1.
                if (partInfo.SectionVersion >= 6 && m_UseOffsetForValues)
                {
                    flags |= 1 << 1;
                }

                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)flags, bw);
            }
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            if (partInfo.SectionVersion > 6)
            {
                throw new NotSupportedException("This version is not supported for this class");
            }

            m_PrimaryAddress = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_SecondaryAddress = GenericBitConverter.ReadUInt32(Image.Endianness, br);
            m_TelegramNo = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_ResponseStructure = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            // The stored milliseconds become a TimeSpan again, so any fraction dropped by Write is
            // gone.
            m_ResponseTimeout = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt32(Image.Endianness, br));

            // Below version 3 there is no flags byte, so UseSecondaryAddress keeps the value the
            // constructor gave it.
            if (partInfo.SectionVersion >= 3)
            {
                int flags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                m_UseSecondaryAddress = (flags & 1) != 0;
                if (partInfo.SectionVersion >= 6)
                {
                    m_UseOffsetForValues = (flags & (1 << 1)) != 0;
                }
            }
        }
    }

    /// <summary>
    /// From version 7, device addressing lives in the section's device list. This record holds the
    /// telegram number, the response structure, a flags byte and a 32-bit device index, which is 7
    /// bytes.
    /// </summary>
    public class MbusGroupAddressV2 : GroupAddress
    {
        private byte m_TelegramNo;
        private MbusCommunicationType m_ResponseStructure;
        private bool m_UseOffsetForValues;

        public byte TelegramNo { get => m_TelegramNo; set => m_TelegramNo = value; }
        public MbusCommunicationType ResponseStructure { get => m_ResponseStructure; set => m_ResponseStructure = value; }
        public bool UseOffsetForValues { get => m_UseOffsetForValues; set => m_UseOffsetForValues = value; }

        public MbusGroupAddressV2(VariableGroup group)
            : base(group)
        {
            this.m_UseOffsetForValues = true;
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            if (partInfo.SectionVersion < 7)
            {
                throw new NotSupportedException("This version is not supported for this class (use MbusGroupAddress)");
            }

            GenericBitConverter.WriteUInt8(Image.Endianness, m_TelegramNo, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_ResponseStructure, bw);
            int flags = 0;
            if (m_UseOffsetForValues)
            {
                // Only bit 1 is used, the same bit the older class uses for this flag, so bit 0
                // stays clear.
                flags |= 1 << 1;
            }
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)flags, bw);

            // The device index needs the enclosing MbusSection. Without one, the method throws
            // after the first three bytes have already gone to the writer. A DeviceAddress missing
            // from Devices gives IndexOf -1, which is written as 4294967295.
            MbusSection parent = this.FindParent<MbusSection>();
            if (parent != null)
            {
                uint deviceIndex = (uint) parent.Devices.IndexOf(DeviceAddress);
                GenericBitConverter.WriteUInt32(Image.Endianness, deviceIndex, bw);
                return;
            }
            throw new NullReferenceException("Missing parent MbusSection");
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            if (partInfo.SectionVersion >= 7)
            {
                m_TelegramNo = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                byte tmpStructure = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                m_ResponseStructure = (MbusCommunicationType)tmpStructure;
                byte flags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                // Bit 1 is the only flag read, which mirrors Write.
                m_UseOffsetForValues = (flags & (1 << 1)) != 0;
                uint deviceIndex = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                // Resolving the index needs the parent's Devices list to be filled already.
                // MbusSection.ReadContent reads its devices before its base content for this
                // reason.
                MbusSection parent = this.FindParent<MbusSection>();
                if (parent != null)
                {
                    DeviceAddress = parent.Devices[(int) deviceIndex];
                    return;
                }
                throw new NullReferenceException("Missing parent MbusSection");
            }
            // Reading this class at version 6 or below throws, because those records belong to
            // MbusGroupAddress.
            throw new NotSupportedException("This version is not supported for this class");
        }

        public override string ToString()
        {
            return String.Format("Structure: {0}, Address: {1}", m_ResponseStructure, DeviceAddress.ToString());
        }
    }

    public class MbusSection : ClientDriverSection
    {
        ushort m_NumberOfRetries = 3;

        MbusCollisionDetection m_CollisionDetection;
        /// <summary>
        /// These defaults stay in effect when reading versions below 9, which carry no
        /// commissioning timeouts.
        /// </summary>
        TimeSpan m_WaitForSelectCommisMode = TimeSpan.FromMilliseconds(1000);
        TimeSpan m_ReadTimeoutCommisModeInMs = TimeSpan.FromMilliseconds(1500);

        public MbusCollisionDetection CollisionDetection { get => m_CollisionDetection; set => m_CollisionDetection = value; }
        public ushort NumberOfRetries { get => m_NumberOfRetries; set => m_NumberOfRetries = value; }
        public TimeSpan ReadTimeoutCommisModeInMs { get => m_ReadTimeoutCommisModeInMs; set => m_ReadTimeoutCommisModeInMs = value; }
        public TimeSpan WaitForSelectCommisMode { get => m_WaitForSelectCommisMode; set => m_WaitForSelectCommisMode = value; }

        public MbusSection(SharkExecutableImage image, string commErrorVariableFqName, string prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion)
            : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1296192851u)
        {
        }
        
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // Version 1 has four extra bytes ahead of the retry count. They are written as zero
            // and skipped on read.
            if (m_SectionCustomDataLikeVersion == 1)
            {
                GenericBitConverter.WriteUInt32(Image.Endianness, 0, bw);
            }

            GenericBitConverter.WriteUInt16(Image.Endianness, m_NumberOfRetries, bw);

            // Each later version only adds fields after the earlier ones: version 4 adds the
            // collision-detection byte, version 7 the device list, and version 9 the two
            // commissioning timeouts. For example, version 1 writes 4 + 2 bytes and version 4
            // writes 2 + 1 bytes before the base content.
            if (m_SectionCustomDataLikeVersion >= 4)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_CollisionDetection, bw);
                if (this.m_SectionCustomDataLikeVersion >= 7)
                {
                    ImagePartSimpleInfo infrastructureInfo = new ImagePartSimpleInfo(this.m_SectionCustomDataLikeVersion, 0, this.m_InfrastructureSubPartsVersion, false);
                    WriteDevices(bw, infrastructureInfo);


                    if (this.m_SectionCustomDataLikeVersion >= 9)
                    {
                      // These are 16-bit millisecond fields, so the timeouts must stay at or below
                      // 65535 ms to fit.
                      GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_WaitForSelectCommisMode.TotalMilliseconds, bw);
                      GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_ReadTimeoutCommisModeInMs.TotalMilliseconds, bw);
                    }
                }
            }

            base.WriteContent(bw, uidMapper);
        }

        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage)
        {
            if (m_SectionCustomDataLikeVersion == 1)
            {
                // The value is discarded; it is read only to skip the four bytes that Write puts
                // in for version 1.
                GenericBitConverter.ReadUInt32(Image.Endianness, br);
            }

            m_NumberOfRetries = GenericBitConverter.ReadUInt16(Image.Endianness, br);

            if (m_SectionCustomDataLikeVersion >= 4)
            {
                m_CollisionDetection = (MbusCollisionDetection)GenericBitConverter.ReadUInt8(Image.Endianness, br);
                if (this.m_SectionCustomDataLikeVersion >= 7)
                {
                    ImagePartSimpleInfo infrastructureInfo = new ImagePartSimpleInfo(this.m_SectionCustomDataLikeVersion, 0, this.m_InfrastructureSubPartsVersion, strippedImage);
                    ReadDevices(br, infrastructureInfo);

                    if (this.m_SectionCustomDataLikeVersion >= 9)
                    {
                        m_WaitForSelectCommisMode = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt16(Image.Endianness, br));
                        m_ReadTimeoutCommisModeInMs = TimeSpan.FromMilliseconds(GenericBitConverter.ReadUInt16(Image.Endianness, br));
                    }
                }
            }

            // The base content is read last, as it is written, after the device list it may refer
            // to.
            base.ReadContent(br, sectionLength, strippedImage);
        }

        public override DeviceAddress CreateDeviceAddress()
        {
            // Device addresses for this section are created as MbusDeviceAddress instances bound
            // to it.
            return new MbusDeviceAddress(this);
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
    /// A variable address holds binary-parsing parameters, a built-in type uid, the raw DIF/VIF
    /// bytes and a ParseVif flag. All of these are appended after the base variable-address fields.
    /// </summary>
    public class MbusVariableAddress : VariableAddress
    {
        IOBinaryParsingBaseParameters m_BaseParameters;
        byte m_BuiltInTypeUid;
        byte[] m_DifVif;
        bool m_ParseVif;

        public MbusVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables,
            IOBinaryParsingBaseParameters baseParameters, byte builtInTypeUid, byte[] difVif, bool parseVif)
            : base(group, variableAndOffset, userMappedVariables)
        {
            m_BaseParameters = baseParameters;
            m_BuiltInTypeUid = builtInTypeUid;
            m_DifVif = difVif;
            m_ParseVif = parseVif;
        }

        public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)    
        {
            base.Write(bw, uidMapper, partInfo);

            m_BaseParameters.Write(Image.Endianness, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, m_BuiltInTypeUid, bw);
            // The DIF/VIF bytes are preceded by a one-byte count, so the count only matches for
            // arrays of at most 255 bytes. An array of 2 writes the count 2 and then two bytes.
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_DifVif.Length, bw);
            for (int i = 0; i < m_DifVif.Length; i++)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, m_DifVif[i], bw);
            }
            // ParseVif is written as a bool only from section version 4, so older images end this
            // record right after the DIF/VIF bytes.
            if (partInfo.SectionVersion >= 4)
            {
                GenericBitConverter.WriteBool(Image.Endianness, m_ParseVif, bw);
            }
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override string ToString()
        {
            // Only the base parameters are shown, not the DIF/VIF bytes or the type uid.
            return m_BaseParameters.ToString();
        }
    }
}
