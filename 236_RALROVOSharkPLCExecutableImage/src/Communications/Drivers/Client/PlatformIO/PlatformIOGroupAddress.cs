/*
 * Serializes and parses the address of a PlatformIO variable group. Write emits a length-prefixed
 * address, the group configuration's register presets, the register or command and the length, a
 * flag byte, and then optional fields that depend on those flags and on partInfo.SectionVersion.
 * Read consumes the same sequence and sets the same fields. The two methods must change together,
 * since each optional field is present only when the condition Read tests held at write time. The
 * properties are plain accessors over the fields these two methods use.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    /////////////////////////////////////////////////////////////////////////////
    //
    //
    public class PlatformIOGroupAddress : GroupAddress
    {
        ////////////////////////////fields/////////////////////////////////////
        //
        //
        private byte m_AdrressLength = 1;
        /// <summary>
        /// With lengths 1, 2, 4 and 8, only the low 8, 16, 32 or all 64 bits of this value are
        /// written.
        /// </summary>
        private ulong m_Address;
        /// <summary>
        /// The constructor does not set this; Write dereferences it, so it must be assigned before
        /// Write, while Read replaces it with a new instance.
        /// </summary>
        private PlatformIODeviceConfiguration m_GroupConfiguration;
        private ushort m_Length;
        private bool m_ReadBeforeWrite;
        private ushort m_RegisterOrCommand;
        /// <summary>
        /// Written only when the polarity is not Disabled; Read sets it to 0 otherwise.
        /// </summary>
        private ushort m_StatusBit;
        private StatusBitPolarity m_StatusBitPolarity;
        private bool m_EnableCrcCheck;
        private CrcAlgorithm m_UsedCrcAlgorithm;
        /// <summary>
        /// Held as a uint but stored in the image as a UInt16, so values above 65535 keep only
        /// their low 16 bits.
        /// </summary>
        private uint m_CrcOffset;
        private bool m_TwoByteCommand;
        /// <summary>
        /// Set only by Read, from the mask length byte; Write uses InputFilterMask.Length instead.
        /// </summary>
        private byte m_InputMaskLength;
        /// <summary>
        /// Both masks start empty; Read sizes both from the one length byte, so they are expected
        /// to have equal lengths when written.
        /// </summary>
        private byte[] m_InputFilterMask;
        private byte[] m_InputExpectedMask;


        /////////////////////////////////////////////////////////////////////
        //
        //
        public byte AddressLength
        {
            get
            {
                return m_AdrressLength;
            }
            // Any byte is accepted; a value other than 1, 2, 4 or 8 makes Write emit the length
            // byte alone and makes Read leave Address unchanged.
            set
            {
                m_AdrressLength = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public ulong Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public PlatformIODeviceConfiguration GroupConfiguration
        {
            get
            {
                return m_GroupConfiguration;
            }
            // Stores the reference, so later changes to its RegistersContent show up in what Write
            // emits.
            set
            {
                m_GroupConfiguration = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public ushort Length
        {
            get
            {
                return m_Length;
            }
            set
            {
                m_Length = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public bool ReadBeforeWrite
        {
            get
            {
                return m_ReadBeforeWrite;
            }
            set
            {
                m_ReadBeforeWrite = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public ushort RegisterOrCommand
        {
            get
            {
                return m_RegisterOrCommand;
            }
            set
            {
                m_RegisterOrCommand = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public StatusBitPolarity StatusBitPolarity
        {
            get
            {
                return m_StatusBitPolarity;
            }
            set
            {
                m_StatusBitPolarity = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public ushort StatusBit
        {
            get
            {
                return m_StatusBit;
            }
            set
            {
                m_StatusBit = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public bool EnableCrcCheck
        {
            get
            {
                return m_EnableCrcCheck;
            }
            set
            {
                m_EnableCrcCheck = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public CrcAlgorithm UsedCrcAlgorithm
        {
            get
            {
                return m_UsedCrcAlgorithm;
            }
            set
            {
                m_UsedCrcAlgorithm = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public uint CrcOffset
        {
            get
            {
                return m_CrcOffset;
            }
            set
            {
                m_CrcOffset = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public bool TwoByteCommand
        {
            get
            {
                return m_TwoByteCommand;
            }
            set
            {
                m_TwoByteCommand = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public byte InputMaskLength
        {
            get
            {
                return m_InputMaskLength;
            }
            // Setting this resizes neither mask and does not affect Write.
            set
            {
                m_InputMaskLength = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public byte[] InputFilterMask
        {
            get
            {
                return m_InputFilterMask;
            }
            set
            {
                m_InputFilterMask = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public byte[] InputExpectedMask
        {
            get
            {
                return m_InputExpectedMask;
            }
            set
            {
                m_InputExpectedMask = value;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public PlatformIOGroupAddress(VariableGroup group, ushort registerOrCommand, bool twoByteCommand, ushort length)
            : base(group)
        {
            // Starts as a one-byte address of 0, so Write emits 0x01 then 0x00 unless these are
            // changed.
            m_AdrressLength = 1;
            m_Address = 0;

            m_RegisterOrCommand = registerOrCommand;
            m_TwoByteCommand = twoByteCommand;
            m_Length = length;
            // The read-before-write flag, the CRC settings and the status polarity are left at
            // their default values; only the command form and the length come from the caller.
            m_ReadBeforeWrite = false;

            // Empty masks write a zero length byte in section version 4 and later.
            m_InputFilterMask = new byte[0];
            m_InputExpectedMask = new byte[0];
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // The length byte comes first so Read knows how many address bytes follow; for length
            // 2 and address 0x1234 this writes 0x02, then the two bytes of 0x1234 in image
            // endianness.
            GenericBitConverter.WriteUInt8(this.Image.Endianness, m_AdrressLength, bw);
            switch (m_AdrressLength)
            {
                case 1:
                    GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte) m_Address, bw);
                    break;
                case 2:
                    GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) m_Address, bw);
                    break;
                case 4:
                    GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint) m_Address, bw);
                    break;
                case 8:
                    GenericBitConverter.WriteUInt64(this.Image.Endianness, m_Address, bw);
                    break;
            }

            // Write the device specific registers content
            //
            GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) m_GroupConfiguration.RegistersContent.Count, bw);
            // Each preset is a UInt16 register, a UInt32 length and the bytes; each value must be
            // non-null, since its Length is read.
            foreach (KeyValuePair<ushort, byte[]> keyPair in m_GroupConfiguration.RegistersContent)
            {
                GenericBitConverter.WriteUInt16(this.Image.Endianness, keyPair.Key, bw);
                GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint) keyPair.Value.Length, bw);
                GenericBitConverter.WriteBytes(keyPair.Value, bw);
            }

            // Write the address
            //
            GenericBitConverter.WriteUInt16(this.Image.Endianness, m_RegisterOrCommand, bw);
            // The register or command, then the length, two bytes each, come before the flag byte.
            GenericBitConverter.WriteUInt16(this.Image.Endianness, m_Length, bw);


            // Packs three flags into one byte: bit 0 read-before-write, bit 1 two-byte command,
            // bit 2 CRC check; read-before-write plus CRC gives 1 | 4 = 5.
            int read_before_write = 0;
            read_before_write |= m_ReadBeforeWrite != false ? (1 << 0) : (0 << 0);
            read_before_write |= m_TwoByteCommand ? (1 << 1) : (0 << 1);
            read_before_write |= m_EnableCrcCheck ? (1 << 2) : (0 << 2);

            GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte) read_before_write, bw);

            // The extra byte appears only when bit 1 is set, the same bit Read tests before
            // skipping it.
            if (m_TwoByteCommand)
            {
                // Already in rrr group space, save 8 bits
                //
                GenericBitConverter.WriteUInt8(this.Image.Endianness, 0x02, bw);
            }

            // The polarity byte is always written; the status bit follows only when the polarity
            // is not Disabled, matching Read.
            GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte) m_StatusBitPolarity, bw);
            if (m_StatusBitPolarity != StatusBitPolarity.Disabled)
            {
                GenericBitConverter.WriteUInt16(this.Image.Endianness, m_StatusBit, bw);
            }

            // Since version 3 of infrastructure section part
            //
            if (m_EnableCrcCheck && partInfo.SectionVersion >= 3)
            {
                // The algorithm and offset, two bytes each, appear only when CRC is enabled and
                // the section version is at least 3; with an earlier version they are left out
                // even though bit 2 stays set.
                GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) m_UsedCrcAlgorithm, bw);
                GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) m_CrcOffset, bw);
            }

            // Since version 4 of infrastructure section part
            //

            if (partInfo.SectionVersion >= 4)
            {
                // One length byte taken from the filter mask, then the filter bytes, then the
                // expected bytes with no length of their own; a 2-byte filter writes 0x02, then 2
                // filter bytes and 2 expected bytes.
                GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte) m_InputFilterMask.Length, bw);

                for (int i = 0; i < m_InputFilterMask.Length; i++)
                {
                    GenericBitConverter.WriteUInt8(this.Image.Endianness, m_InputFilterMask[i], bw);
                }

                for (int i = 0; i < m_InputExpectedMask.Length; i++)
                {
                    GenericBitConverter.WriteUInt8(this.Image.Endianness, m_InputExpectedMask[i], bw);
                }
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            // Mirrors Write step by step; any change to the order in one method must be made in
            // the other.
            m_AdrressLength = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
            // For a length outside 1, 2, 4 and 8, no address bytes are read and m_Address keeps
            // its previous value.
            switch (m_AdrressLength)
            {
                case 1:
                    m_Address = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                    break;
                case 2:
                    m_Address = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
                    break;
                case 4:
                    m_Address = GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
                    break;
                case 8:
                    m_Address = GenericBitConverter.ReadUInt64(this.Image.Endianness, br);
                    break;
            }

            // Read the device specific registers content
            //
            m_GroupConfiguration = new PlatformIODeviceConfiguration();
            // A fresh configuration replaces any previous one, so only RegistersContent is filled
            // from the image; its other settings keep their defaults.
            ushort configCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            for (ushort i = 0; i < configCount; i++)
            {
                ushort regAdr = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
                uint contentLength = GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
                byte[] regContent = GenericBitConverter.ReadBytes(br, (int) contentLength);

                // Presets are appended in image order, duplicates included.
                m_GroupConfiguration.RegistersContent.Add(new KeyValuePair<ushort, byte[]>(regAdr, regContent));
            }


            m_RegisterOrCommand = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            m_Length = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);

            // Bit 1 is the two-byte command flag; it also decides whether the padding byte is
            // skipped.
            int read_before_write = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
            // Each flag is tested on its own, so a flag byte of 5 sets read-before-write and the
            // CRC check and leaves the two-byte command off.
            m_ReadBeforeWrite = (read_before_write & 0x01) != 0;
            m_TwoByteCommand = (read_before_write & 0x02) != 0;
            m_EnableCrcCheck = (read_before_write & 0x04) != 0;
                        
            // The padding byte's value is discarded.
            if ((read_before_write & 0x02) != 0)
            {
                // Already in rrr group space, save 8 bits
                //
                GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
            }

            // Any byte value is cast to StatusBitPolarity without being checked against the
            // defined members.
            byte statusBitPolarity = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
            m_StatusBitPolarity = (StatusBitPolarity) statusBitPolarity;
            // With polarity Disabled, no bytes are consumed and the status bit is reset to 0.
            m_StatusBit = m_StatusBitPolarity != StatusBitPolarity.Disabled ? GenericBitConverter.ReadUInt16(this.Image.Endianness, br) : (ushort) 0;

            // Tests the raw bit 2, which agrees with m_EnableCrcCheck; when this block is skipped,
            // the algorithm and offset keep their earlier values.
            if ((read_before_write & 0x04) != 0 && partInfo.SectionVersion >= 3)
            {
                m_UsedCrcAlgorithm = (CrcAlgorithm)GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
                m_CrcOffset = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            }

            // Before version 4 neither mask is read, and both keep their current contents, which
            // are empty for an address built by the constructor.
            if (partInfo.SectionVersion >= 4)
            {
                m_InputMaskLength = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                m_InputFilterMask = new byte[m_InputMaskLength];
                for (int i = 0; i < m_InputFilterMask.Length; i++)
                {
                    m_InputFilterMask[i] = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                }

                m_InputExpectedMask = new byte[m_InputMaskLength];
                for (int i = 0; i < m_InputExpectedMask.Length; i++)
                {
                    m_InputExpectedMask[i] = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                }
            }
        }
    }
}
