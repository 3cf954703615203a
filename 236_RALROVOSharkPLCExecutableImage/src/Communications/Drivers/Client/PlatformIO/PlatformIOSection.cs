/*
 * Writes and reads the PlatformIO client driver section. The layout is a UInt16 count of devices,
 * then for each device its UInt64 address, initialization delay, mode, flag byte, optional driver
 * extension and register presets, followed by the ClientDriverSection base content. ReadContent
 * clears the dictionary and rebuilds it from the same sequence.
 */
using System.Collections.Generic;
using System.IO;

using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO
{
    public class PlatformIOSection : ClientDriverSection
    {
        ////////////////////////////fields/////////////////////////////////////
        //
        //
        private Dictionary<ulong, PlatformIODeviceConfiguration> m_DeviceConfiguration = new Dictionary<ulong, PlatformIODeviceConfiguration>();

        /////////////////////////////////////////////////////////////////////
        //
        //
        public Dictionary<ulong, PlatformIODeviceConfiguration> DeviceConfiguration
        {
            // Has no setter; callers add devices to this dictionary, keyed by device address,
            // before writing.
            get
            {
                return m_DeviceConfiguration;
            }
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public PlatformIOSection(SharkExecutableImage image, string commErrorVariableFqName, string prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion)
            : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1146112335u)
        {
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
        {
            // Devices are written in the dictionary's enumeration order.
            GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) m_DeviceConfiguration.Count, bw);
            foreach (KeyValuePair<ulong, PlatformIODeviceConfiguration> deviceConfig in m_DeviceConfiguration)
            {
                GenericBitConverter.WriteUInt64(this.Image.Endianness, deviceConfig.Key, bw);
                // The delay is stored as whole milliseconds in two bytes: 250.7 ms becomes 250 and
                // is read back as exactly 250 ms.
                GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) deviceConfig.Value.InitializationDelay.TotalMilliseconds, bw);
                GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)deviceConfig.Value.InitializationMode, bw);

                // Bit 0 carries NonRegisteredDevice; the other bits stay zero.
                byte value = 0;
                if (deviceConfig.Value.NonRegisteredDevice)
                {
                    value |= 0x01;
                }
                GenericBitConverter.WriteUInt8(this.Image.Endianness, value, bw);

                // Write Extension
                //
                if (deviceConfig.Value.DriverExtension != null)
                {
                    deviceConfig.Value.DriverExtension.Write(this.Image.Endianness, bw);
                }
                else
                {
                    // Without an extension, a single zero byte is written in its place, which
                    // keeps the register presets at a known position.
                    GenericBitConverter.WriteUInt8(this.Image.Endianness, (byte)0, bw);
                }


                // Write specific Device configuration registers
                //
                GenericBitConverter.WriteUInt16(this.Image.Endianness, (ushort) deviceConfig.Value.RegistersContent.Count, bw);
                // Same layout as the group address presets: UInt16 register, UInt32 length, then
                // the bytes; each value must be non-null.
                foreach (KeyValuePair<ushort, byte[]> regContent in deviceConfig.Value.RegistersContent)
                {
                    GenericBitConverter.WriteUInt16(this.Image.Endianness, regContent.Key, bw);
                    GenericBitConverter.WriteUInt32(this.Image.Endianness, (uint) regContent.Value.Length, bw);
                    GenericBitConverter.WriteBytes(regContent.Value, bw);
                }
            }

            // The base content follows the device list, matching the order ReadContent consumes.
            base.WriteContent(bw, uidMapper);
        }


        /////////////////////////////////////////////////////////////////////
        //
        //
        public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
        {
            // Clearing first means a second read replaces the devices rather than merging them.
            m_DeviceConfiguration.Clear();

            ushort bufferCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
            for (ushort i = 0; i < bufferCount; i++)
            {
                ulong address = GenericBitConverter.ReadUInt64(this.Image.Endianness, br);
                // Dictionary.Add throws on a duplicate address, so the image must list each
                // address once.
                m_DeviceConfiguration.Add(address, new PlatformIODeviceConfiguration());

                ushort millis = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
                m_DeviceConfiguration[address].InitializationDelay = System.TimeSpan.FromMilliseconds(millis);
                // The mode byte is cast to DeviceInitializationType with no range check.
                m_DeviceConfiguration[address].InitializationMode = (DeviceInitializationType) GenericBitConverter.ReadUInt8(this.Image.Endianness, br);

                byte value = GenericBitConverter.ReadUInt8(this.Image.Endianness, br);
                // Only bit 0 is used; the other bits of this byte are ignored.
                m_DeviceConfiguration[address].NonRegisteredDevice = (value & 0x01) != 0;

                // no extension is the single None byte; an extension starts with its own type byte
                if (GenericBitConverter.ReadUInt8(this.Image.Endianness, br) != (byte)DeviceExtensionType.None)
                {
                    // Seeking one byte back gives the peeked byte back to the extension reader;
                    // this needs a seekable base stream, since Stream.Seek throws
                    // NotSupportedException otherwise.
                    br.BaseStream.Seek(-1, SeekOrigin.Current);
                    m_DeviceConfiguration[address].DriverExtension = IImageDeviceExtension.Read(this.Image.Endianness, br);
                }

                // When the extension byte matched None, DriverExtension stays null and the
                // register count comes next.
                ushort regCount = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
                for (ushort j = 0; j < regCount; j++)
                {
                    ushort regAdr = GenericBitConverter.ReadUInt16(this.Image.Endianness, br);
                    uint contentLength = GenericBitConverter.ReadUInt32(this.Image.Endianness, br);
                    byte[] regContent = GenericBitConverter.ReadBytes(br, (int) contentLength);

                    // Presets are appended in image order, so a write after this read reproduces
                    // the same sequence.
                    m_DeviceConfiguration[address].RegistersContent.Add(new KeyValuePair<ushort, byte[]>(regAdr, regContent));
                }
            }

            // The base content is read only after every device, mirroring WriteContent.
            base.ReadContent(br, sectionLength, strippedImage);
        }

        // The addresses the base section's reader makes for its devices, groups and variables (the hardware
        // module 404 writes this section); their fields are read into them
        public override DeviceAddress CreateDeviceAddress() => new PlatformIODeviceAddress(this);

        /// <summary>
        /// Uses the non-V5p group address, whose Read also creates the group configuration from the
        /// image.
        /// </summary>
        public override GroupAddress CreateGroupAddress(VariableGroup group) => new PlatformIOGroupAddress(group, 0, false, 0);

        /// <summary>
        /// The variable address starts with an empty name, no mapped variables, default parsing
        /// parameters, a maximum offset of 0 and an empty byte order.
        /// </summary>
        public override VariableAddress CreateVariableAddress(VariableGroup group) => new PlatformIOVariableAddress(group, FqNameAndOffset.Empty, null, default, 0, new byte[0]);
    }
}
