/*
 * Encodes the device extensions stored with a device, one subclass per extension type. The current
 * form writes a type tag, a 16-bit length, a 32-bit version and the type's content, and the static
 * Read dispatches on the tag to the matching subclass. Two obsolete types write only a one-byte
 * tag and their content, with no length or version, and Read handles them before the common
 * header. Subclasses provide only their tag and content unless, like the obsolete ones, they
 * override Write.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;


namespace RALROVO.SharkPLC.ExecutableImage
{
    // Device Extension Secton Interface
    public abstract class IImageDeviceExtension
    {
        /// <summary>
        /// Every subclass constructor here passes 1; SerialPortImageDeviceExt reads its content
        /// only when this is 1.
        /// </summary>
        protected uint m_Version = 1; // Device extensions are of version 1 by default. Versions exists to implement newer versions in PLC if needed in the future

        public IImageDeviceExtension(uint version)
        {
            this.m_Version = version;
        }

        /// <summary>
        /// The length is written as a placeholder and patched once the content size is known: for 3
        /// bytes of content the patched value is 2 + 4 + 3 = 9, since it counts the length field
        /// itself, the version and the content.
        /// </summary>
        public virtual void Write(Endianness endianness, BinaryWriter bw)
        {
            // Write the DeviceExtensionType enum as var-int32
            GenericBitConverter.WriteBytes(GenericBitConverter.WriteVarLength32IntLSB((Int32)this.GetExtensionType()), bw);
            // Save off previous offset to patch over length field
            long prevPosition = bw.BaseStream.Length;
            // Write place holder length
            GenericBitConverter.WriteUInt16(endianness, 0, bw);
            // Write out the version offset
            GenericBitConverter.WriteUInt32(endianness, this.m_Version, bw);
            // Write the data
            this.WriteContent(endianness, bw);

            // Calc length and patch len field
            var newPosition = bw.BaseStream.Position;
            // Jumping back to the recorded start overwrites the placeholder in place.
            bw.BaseStream.Seek(prevPosition, SeekOrigin.Begin);
            GenericBitConverter.WriteUInt16(endianness, (UInt16)(newPosition - prevPosition), bw);
            // Returns to the end so the next write follows this extension rather than landing
            // inside it.
            bw.BaseStream.Seek(0, SeekOrigin.End);
        }

        public abstract DeviceExtensionType GetExtensionType();

        public abstract void WriteContent(Endianness endianness, BinaryWriter bw);

        public abstract void ReadContent(Endianness endianness, BinaryReader br);

        /// <summary>
        /// The tag is read as a single byte in every branch; for the current format the length and
        /// version are read and discarded, and each new object keeps the version 1 set by its
        /// constructor.
        /// </summary>
        public static IImageDeviceExtension Read(Endianness endianness, BinaryReader br)
        {
            var extType = (DeviceExtensionType)GenericBitConverter.ReadUInt8(endianness, br);

            switch (extType)
            {
                // Special handling for obsolete objects
                case DeviceExtensionType.SerialObsolete:
                {
                    var serialDevOld = new SerialPortObsoleteImageDeviceExt(0); // Port number gets set in read
                    serialDevOld.ReadContent(endianness, br);
                    return serialDevOld;
                }
                case DeviceExtensionType.OneWireMasterObsolete:
                {
                    var oneWireMasterOld = new OneWireMasterObsoleteImageDeviceExt();
                    oneWireMasterOld.ReadContent(endianness, br);
                    return oneWireMasterOld;
                }
                default:
                {
                    // Read object length
                    GenericBitConverter.ReadUInt16(endianness, br);
                    // Read version idx
                    GenericBitConverter.ReadUInt32(endianness, br);

                    IImageDeviceExtension retVal = null;

                    // Only Serial and OneWireMaster are built here; any other tag leaves retVal
                    // null, and the method returns null.
                    switch (extType)
                    {
                        case DeviceExtensionType.Serial:
                            // Starts with an empty port array that ReadContent replaces.
                            retVal = new SerialPortImageDeviceExt(new UInt16[]{ });
                            break;
                        case DeviceExtensionType.OneWireMaster:
                            retVal = new OneWireMasterImageDeviceExt();
                            break;
                    }

                    retVal?.ReadContent(endianness, br);
                    return retVal;
                }
            }
        }
    }

    /// <summary>
    /// Legacy serial form: a one-byte tag and one 16-bit port number, with no length or version
    /// header.
    /// </summary>
    [Obsolete]
    public class SerialPortObsoleteImageDeviceExt : IImageDeviceExtension
    {
        private UInt16 m_ComPortNumber;

        public UInt16 ComPortNumber
        {
            get => this.m_ComPortNumber;
            set => this.m_ComPortNumber = value;
        }

        public SerialPortObsoleteImageDeviceExt(UInt16 comPortNumber) : base(1)
        {
            this.m_ComPortNumber = comPortNumber;
        }

        public override DeviceExtensionType GetExtensionType() => DeviceExtensionType.SerialObsolete;

        public override void Write(Endianness endianness, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt8(endianness, (byte) DeviceExtensionType.SerialObsolete, bw);
            this.WriteContent(endianness, bw);
        }

        public override void WriteContent(Endianness endianness, BinaryWriter bw)
        {
            GenericBitConverter.WriteUInt16(endianness, this.m_ComPortNumber, bw);
        }

        public override void ReadContent(Endianness endianness, BinaryReader br)
        {
            this.m_ComPortNumber = GenericBitConverter.ReadUInt16(endianness, br);
        }
    }

    // N comm ports 255 max
    public class SerialPortImageDeviceExt : IImageDeviceExtension
    {
        /// <summary>
        /// Each entry is one 16-bit port number; the whole array is replaced on read.
        /// </summary>
        UInt16[] m_ComPortNumbers;

        private DeviceExtensionType m_Type;

        public UInt16[] ComPortNumbers
        {
            get => this.m_ComPortNumbers;
            set => this.m_ComPortNumbers = value;
        }

        public SerialPortImageDeviceExt(UInt16[] comPortNumbers) : this(comPortNumbers, DeviceExtensionType.Serial) { }

        /// <summary>
        /// The type parameter lets the same port layout be written under another extension tag.
        /// </summary>
        public SerialPortImageDeviceExt(UInt16[] comPortNumbers, DeviceExtensionType type) : base(1)
        {
            this.m_ComPortNumbers = comPortNumbers;
            this.m_Type = type;
        }

        public override DeviceExtensionType GetExtensionType() => this.m_Type;

        /// <summary>
        /// Writes a one-byte count, then each port as 16 bits: ports {1, 3} give 2, 1, 3, five
        /// bytes in all.
        /// </summary>
        public override void WriteContent(Endianness endianness, BinaryWriter bw)
        {
            if (this.m_ComPortNumbers.Length <= 255)
            {
                GenericBitConverter.WriteUInt8(endianness, (byte) this.m_ComPortNumbers.Length, bw);

                for (int i = 0; i < this.m_ComPortNumbers.Length; i++)
                {
                    GenericBitConverter.WriteUInt16(endianness, this.m_ComPortNumbers[i], bw);
                }
            }
            else
            {
                // num comm ports > 255 not supported...
                GenericBitConverter.WriteUInt8(endianness, 0, bw);
            }
        }

        /// <summary>
        /// With any version other than 1 nothing is read and the current ports stay as they were.
        /// </summary>
        public override void ReadContent(Endianness endianness, BinaryReader br)
        {
            if (this.m_Version == 1)
            {
                byte nCommPorts = GenericBitConverter.ReadUInt8(endianness, br);
                this.m_ComPortNumbers = new UInt16[nCommPorts];

                if (nCommPorts > 0)
                {
                    for(int i = 0; i < nCommPorts; i++)
                    {
                        this.m_ComPortNumbers[i] = GenericBitConverter.ReadUInt16(endianness, br);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Legacy one-wire form: only the one-byte tag, with no content.
    /// </summary>
    [Obsolete]
    public class OneWireMasterObsoleteImageDeviceExt : IImageDeviceExtension
    {
        public OneWireMasterObsoleteImageDeviceExt() : base(1) { }

        public override DeviceExtensionType GetExtensionType() => DeviceExtensionType.OneWireMasterObsolete;

        public override void Write(Endianness endianness, BinaryWriter bw)
        {
            // Write the DeviceExtensionType enum as byte
            GenericBitConverter.WriteUInt8(endianness, (byte) DeviceExtensionType.OneWireMasterObsolete, bw);

            WriteContent(endianness, bw);
        }

        public override void WriteContent(Endianness endianness, BinaryWriter bw) { }

        public override void ReadContent(Endianness endianness, BinaryReader br) { }
    }

    /// <summary>
    /// Current one-wire form: the common header with an empty body, so its patched length is 2 + 4
    /// = 6.
    /// </summary>
    public class OneWireMasterImageDeviceExt : IImageDeviceExtension
    {
        public OneWireMasterImageDeviceExt() : base (1) { }

        public override DeviceExtensionType GetExtensionType() => DeviceExtensionType.OneWireMaster;

        public override void WriteContent(Endianness endianness, BinaryWriter bw) { }

        public override void ReadContent(Endianness endianness, BinaryReader br) { }
    }
}
