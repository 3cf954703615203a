/*
 * Writes the per-group settings of a PlatformIO V5p client driver and reads them back. These
 * settings are the group's device, register contents, the register or command word and length,
 * option flags, a status bit, CRC settings and input masks. Write finds the enclosing
 * PlatformIOSectionV5p and stores the device as its index in that section's Devices list. Read
 * turns the index back into a device from the parent section, so the section's devices must
 * already be loaded when its groups are read. Some fields depend on the section version in
 * partInfo: CRC details need version 3 or later, and input masks need version 4 or later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    public class PlatformIOGroupAddressV5p : GroupAddress
    {
        /// <summary>
        /// Only its RegistersContent is used here. Write dereferences it, so it must be set before
        /// writing, and Read replaces it with a new configuration.
        /// </summary>
        private PlatformIODeviceConfiguration m_GroupConfiguration;
        private ushort m_Length;
        private bool m_ReadBeforeWrite;
        private ushort m_RegisterOrCommand;
        /// <summary>
        /// Written and read only when StatusBitPolarity is not Disabled; Read sets it to 0
        /// otherwise.
        /// </summary>
        private ushort m_StatusBit;
        private StatusBitPolarity m_StatusBitPolarity;
        private bool m_EnableCrcCheck;
        private CrcAlgorithm m_UsedCrcAlgorithm;
        /// <summary>
        /// Held as 32 bits but written and read as 16 bits, so only values up to 65535 keep their
        /// value.
        /// </summary>
        private uint m_CrcOffset;
        private bool m_TwoByteCommand;
        private bool m_SendAsBroadcast;
        /// <summary>
        /// Set only by Read; Write takes the length from InputFilterMask instead.
        /// </summary>
        private byte m_InputMaskLength;
        /// <summary>
        /// The filter and expected masks share one length byte in the image. InputExpectedMask
        /// therefore needs as many bytes as InputFilterMask for Read to stay aligned.
        /// </summary>
        private byte[] m_InputFilterMask;
        private byte[] m_InputExpectedMask;

        public PlatformIODeviceConfiguration GroupConfiguration
        {
            get { return m_GroupConfiguration; }
            set { m_GroupConfiguration = value; }
        }
        public ushort Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }
        public bool ReadBeforeWrite
        {
            get { return m_ReadBeforeWrite; }
            set { m_ReadBeforeWrite = value; }
        }
        public ushort RegisterOrCommand
        {
            get { return m_RegisterOrCommand; }
            set { m_RegisterOrCommand = value; }
        }
        public StatusBitPolarity StatusBitPolarity
        {
            get { return m_StatusBitPolarity; }
            set { m_StatusBitPolarity = value; }
        }
        public ushort StatusBit
        {
            get { return m_StatusBit; }
            set { m_StatusBit = value; }
        }
        public bool EnableCrcCheck
        {
            get { return m_EnableCrcCheck; }
            set { m_EnableCrcCheck = value; }
        }
        public CrcAlgorithm UsedCrcAlgorithm
        {
            get { return m_UsedCrcAlgorithm; }
            set { m_UsedCrcAlgorithm = value; }
        }
        public uint CrcOffset
        {
            get { return m_CrcOffset; }
            set { m_CrcOffset = value; }
        }
        public bool TwoByteCommand
        {
            get { return m_TwoByteCommand; }
            set { m_TwoByteCommand = value; }
        }
        public bool SendAsBrodcast
        {
            get { return m_SendAsBroadcast; }
            set { m_SendAsBroadcast = value; }
        }

        public byte InputMaskLength
        {
            get { return m_InputMaskLength; }
            set { m_InputMaskLength = value; }
        }

        public byte[] InputFilterMask
        {
            get { return m_InputFilterMask; }
            set { m_InputFilterMask = value; }
        }

        public byte[] InputExpectedMask
        {
            get { return m_InputExpectedMask; }
            set { m_InputExpectedMask = value; }
        }

        /// <summary>
        /// ReadBeforeWrite starts false and both masks start empty, so a version 4 Write with no
        /// masks set emits a zero length byte and no mask bytes.
        /// </summary>
        public PlatformIOGroupAddressV5p(VariableGroup group, ushort registerOrCommand, bool twoByteCommand, ushort length) : base(group)
        {
            m_RegisterOrCommand = registerOrCommand;
            m_TwoByteCommand = twoByteCommand;
            m_Length = length;
            m_ReadBeforeWrite = false;
            m_InputFilterMask = new byte[0];
            m_InputExpectedMask = new byte[0];
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // Write walks up to the enclosing client driver section and throws if that section is
            // not a PlatformIOSectionV5p, because the device index is taken from its Devices list.
            PlatformIOSectionV5p driverSection = Parent.FindParent<ClientDriverSection>() as PlatformIOSectionV5p;
            if (driverSection == null)
                throw new ArgumentNullException("driverSection");

            // The device is stored as its position in the section's Devices list and must fit in
            // 16 bits.
            int deviceAddressIndex = driverSection.Devices.IndexOf(this.DeviceAddress);
            if (deviceAddressIndex > ushort.MaxValue)
                throw new ArgumentOutOfRangeException("deviceAddressIndex");

            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)deviceAddressIndex, bw);
            // Register contents use the same layout as in the device address: a 16-bit count, then
            // for each entry a 16-bit address, a 32-bit length and the bytes.
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_GroupConfiguration.RegistersContent.Count, bw);
            foreach (KeyValuePair<ushort, byte[]> registerContent in m_GroupConfiguration.RegistersContent)
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, registerContent.Key, bw);
                GenericBitConverter.WriteUInt32(Image.Endianness, (uint)registerContent.Value.Length, bw);
                GenericBitConverter.WriteBytes(registerContent.Value, bw);
            }
            GenericBitConverter.WriteUInt16(Image.Endianness, m_RegisterOrCommand, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, m_Length, bw);

            // Flag bits are 1 for read-before-write, 2 for two-byte command, 4 for CRC check and 8
            // for broadcast. For example, read-before-write with CRC gives 1 | 4 = 5.
            int groupFlags = 0;
            groupFlags |= m_ReadBeforeWrite ? 1 : 0;
            groupFlags |= m_TwoByteCommand ? 2 : 0;
            groupFlags |= m_EnableCrcCheck ? 4 : 0;
            groupFlags |= m_SendAsBroadcast ? 8 : 0;
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)groupFlags, bw);

            // A two-byte command adds a constant byte of 2 after the flags, and Read skips that
            // byte.
            if(m_TwoByteCommand)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, 2, bw);
            }
            
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_StatusBitPolarity, bw);
            // The status bit word follows the polarity byte only when the polarity is not
            // Disabled.
            if(m_StatusBitPolarity != StatusBitPolarity.Disabled)
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, m_StatusBit, bw);
            }

            // CRC algorithm and offset are written only when CRC checking is on and the section
            // version is at least 3, each as 16 bits.
            if (m_EnableCrcCheck && partInfo.SectionVersion >= 3)
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_UsedCrcAlgorithm, bw);
                GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_CrcOffset, bw);
            }

            if (partInfo.SectionVersion >= 4)
            {
                // One count byte covers both masks. The filter bytes follow it, then the expected
                // bytes, with no separate count for the expected mask.
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_InputFilterMask.Length, bw);

                for(int k = 0; k < m_InputFilterMask.Length; ++k)
                {
                    GenericBitConverter.WriteUInt8(Image.Endianness, m_InputFilterMask[k], bw);
                }

                for(int k = 0; k < m_InputExpectedMask.Length; ++k)
                {
                    GenericBitConverter.WriteUInt8(Image.Endianness, m_InputExpectedMask[k], bw);
                }
            }
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // The device index comes first and must be below the number of devices already in the
            // parent section; otherwise ArgumentOutOfRangeException is thrown.
            ushort deviceAddressIndex = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            PlatformIOSectionV5p driverSection = Parent as PlatformIOSectionV5p;
            if (driverSection == null)
                throw new ArgumentNullException("driverSection");

            if (deviceAddressIndex < driverSection.Devices.Count)
                DeviceAddress = driverSection.Devices[deviceAddressIndex];
            else
                throw new ArgumentOutOfRangeException("deviceAddressIndex");

            // A fresh configuration is created on each Read, so register contents from an earlier
            // read are not kept.
            m_GroupConfiguration = new PlatformIODeviceConfiguration();
            ushort registerCount = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            for (ushort k = 0; k < registerCount; ++k)
            {
                ushort registerAddress = GenericBitConverter.ReadUInt16(Image.Endianness, br);
                uint registerValueLength = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                byte[] registerValue = GenericBitConverter.ReadBytes(br, (int)registerValueLength);

                m_GroupConfiguration.RegistersContent.Add(new KeyValuePair<ushort, byte[]>(registerAddress, registerValue));
            }
            m_RegisterOrCommand = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            m_Length = GenericBitConverter.ReadUInt16(Image.Endianness, br);

            // The read-before-write, two-byte, CRC and broadcast bits are restored into their
            // properties.
            byte groupFlags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_ReadBeforeWrite = (groupFlags & 1) != 0;
            m_TwoByteCommand = (groupFlags & 2) != 0;
            m_EnableCrcCheck = (groupFlags & 4) != 0;
            m_SendAsBroadcast = (groupFlags & 8) != 0;
            // This discards the constant byte that Write adds for two-byte commands.
            if((groupFlags & 2) != 0)
            {
                GenericBitConverter.ReadUInt8(Image.Endianness, br);
            }

            byte statusBitPolarity = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_StatusBitPolarity = (StatusBitPolarity)statusBitPolarity;
            // When the polarity is Disabled, no word is read and the bit is set to 0, matching
            // Write, which skips it.
            m_StatusBit = m_StatusBitPolarity != StatusBitPolarity.Disabled ? GenericBitConverter.ReadUInt16(Image.Endianness, br) : (ushort)0;

            // The CRC fields are read only under the same condition Write used. Otherwise the
            // algorithm and offset keep their previous values.
            if ((groupFlags & 4) != 0 && partInfo.SectionVersion >= 3)
            {
                m_UsedCrcAlgorithm = (CrcAlgorithm)GenericBitConverter.ReadUInt16(Image.Endianness, br);
                m_CrcOffset = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            }

            // Below version 4 no mask data is present, and both masks keep their previous
            // contents.
            if(partInfo.SectionVersion >= 4)
            {
                // Both masks are allocated at the single shared length and filled in the order
                // Write used: filter first, then expected.
                m_InputMaskLength = GenericBitConverter.ReadUInt8(Image.Endianness, br);

                m_InputFilterMask = new byte[m_InputMaskLength];
                for(int k = 0; k < m_InputFilterMask.Length; ++k)
                {
                    m_InputFilterMask[k] = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                }

                m_InputExpectedMask = new byte[m_InputMaskLength];
                for (int k = 0; k < m_InputExpectedMask.Length; ++k)
                {
                    m_InputExpectedMask[k] = GenericBitConverter.ReadUInt8(Image.Endianness, br);
                }
            }
        }
    }
}
