/*
 * Writes a platform I/O device address into the image and reads it back, adding its fields after
 * the data handled by the base DeviceAddress. Write and Read walk the same field order: base data,
 * a width byte and the address at that width, a 16-bit initialization delay in milliseconds, an
 * initialization mode byte, a flags byte, a counted list of register address and content pairs,
 * and then an optional driver extension. The properties only hold the values that Write emits and
 * Read restores. Every multi-byte value goes through the image's endianness setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    public class PlatformIODeviceAddress : DeviceAddress
    {
        /// <summary>
        /// Width in bytes of Address in the image. Write and Read accept only 1, 2, 4 or 8 and
        /// throw ArgumentOutOfRangeException for anything else, so the default of 1 limits the
        /// address to one byte.
        /// </summary>
        private byte m_AdrressLength = 1;
        private ulong m_Address;
        /// <summary>
        /// Stored in the image as whole milliseconds in 16 bits, so a fractional part is dropped:
        /// 1500.7 ms is written as 1500. Only delays below 65536 ms round-trip.
        /// </summary>
        private TimeSpan m_InitializationDelay = TimeSpan.FromSeconds(0);
        private IImageDeviceExtension m_DriverExtension;
        private DeviceInitializationType m_InitializationMode;
        /// <summary>
        /// Register address and raw content pairs, written in list order. Each content length goes
        /// out as 32 bits, so contents can differ in size. Read clears and refills this same list
        /// instead of replacing it.
        /// </summary>
        private List<KeyValuePair<ushort, byte[]>> m_RegistersContent = new List<KeyValuePair<ushort, byte[]>>();
        private bool m_NonRegisteredDevice;

        public byte AddressLength
        {
            get { return m_AdrressLength; }
            set { m_AdrressLength = value; }
        }

        public ulong Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public IImageDeviceExtension DriverExtension
        {
            get { return m_DriverExtension; }
            set { m_DriverExtension = value; }
        }

        public TimeSpan InitializationDelay
        {
            get { return m_InitializationDelay; }
            set { m_InitializationDelay = value; }
        }

        public DeviceInitializationType InitializationMode
        {
            get { return m_InitializationMode; }
            set { m_InitializationMode = value; }
        }

        public bool NonRegisteredDevice
        {
            get { return m_NonRegisteredDevice; }
            set { m_NonRegisteredDevice = value; }
        }

        public List<KeyValuePair<ushort, byte[]>> RegistersContent
        {
            get { return m_RegistersContent; }
        }

        public PlatformIODeviceAddress(ClientDriverSectionBase driver) : base(driver)
        {
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            base.Write(bw, partInfo);

            GenericBitConverter.WriteUInt8(Image.Endianness, m_AdrressLength, bw);
            // The address is cut to the chosen width. With AddressLength 2, an Address of 70000 is
            // written as 4464, its low 16 bits.
            switch (m_AdrressLength)
            {
                case 1: GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Address, bw); break;
                case 2: GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_Address, bw); break;
                case 4: GenericBitConverter.WriteUInt32(Image.Endianness, (uint)m_Address, bw); break;
                case 8: GenericBitConverter.WriteUInt64(Image.Endianness, m_Address, bw); break;
                default: throw new ArgumentOutOfRangeException("AddressLength");
            }

            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_InitializationDelay.TotalMilliseconds, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_InitializationMode, bw);
            // Only bit 0 of the flags byte is used, for NonRegisteredDevice; the other bits stay
            // zero, and Read looks only at bit 0.
            byte b = 0;
            if(m_NonRegisteredDevice)
            {
                b |= 1;
            }
            GenericBitConverter.WriteUInt8(Image.Endianness, b, bw);

            // The count is 16 bits. Each entry is a 16-bit register address, a 32-bit content
            // length and then the content bytes.
            GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_RegistersContent.Count, bw);
            foreach (KeyValuePair<ushort, byte[]> registerContent in m_RegistersContent)
            {
                GenericBitConverter.WriteUInt16(Image.Endianness, registerContent.Key, bw);
                GenericBitConverter.WriteUInt32(Image.Endianness, (uint)registerContent.Value.Length, bw);
                GenericBitConverter.WriteBytes(registerContent.Value, bw);
            }
            if (m_DriverExtension != null)
            {
                m_DriverExtension.Write(Image.Endianness, bw);
            }
            else
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)0, bw);
            }
        }

        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            base.Read(br, partInfo);

            // Read must consume fields in exactly the order Write produced them. An unknown width
            // byte throws before any later field is touched, but the fields read by the base class
            // have already changed.
            m_AdrressLength = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            switch (m_AdrressLength)
            {
                case 1: m_Address = GenericBitConverter.ReadUInt8(Image.Endianness, br); break;
                case 2: m_Address = GenericBitConverter.ReadUInt16(Image.Endianness, br); break;
                case 4: m_Address = GenericBitConverter.ReadUInt32(Image.Endianness, br); break;
                case 8: m_Address = GenericBitConverter.ReadUInt64(Image.Endianness, br); break;
                default: throw new ArgumentOutOfRangeException("AddressLength");
            }

            ushort initializationDelay = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            m_InitializationDelay = TimeSpan.FromMilliseconds(initializationDelay);
            m_InitializationMode = (DeviceInitializationType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
            byte flags = GenericBitConverter.ReadUInt8(Image.Endianness, br);
            m_NonRegisteredDevice = (flags & 1) != 0;
            
            // Clearing first stops a second Read on the same object from appending to registers
            // left by an earlier one.
            m_RegistersContent.Clear();
            ushort registerCount = GenericBitConverter.ReadUInt16(Image.Endianness, br);
            for (ushort k = 0; k < registerCount; ++k)
            {
                ushort registerAddress = GenericBitConverter.ReadUInt16(Image.Endianness, br);
                uint registerValueLength = GenericBitConverter.ReadUInt32(Image.Endianness, br);
                // The 32-bit length is cast to int for ReadBytes, so each content is read back at
                // the size Write recorded.
                byte[] registerValue = GenericBitConverter.ReadBytes(br, (int)registerValueLength);

                m_RegistersContent.Add(new KeyValuePair<ushort, byte[]>(registerAddress, registerValue));
            }
            // no extension is the single None byte; an extension starts with its own type byte
            if (GenericBitConverter.ReadUInt8(Image.Endianness, br) != (byte)DeviceExtensionType.None)
            {
                // Stepping back one byte hands the type byte to IImageDeviceExtension.Read, which
                // reads it again itself, so the stream must be seekable. When the byte is None,
                // the existing DriverExtension is left as it was.
                br.BaseStream.Seek(-1, SeekOrigin.Current);
                m_DriverExtension = IImageDeviceExtension.Read(Image.Endianness, br);
            }
        }
    }
}
