using RALROVO.Core.Platforms;
using System;
using System.Collections.Generic;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus
{
    public enum KbusTerminalExtensionType {
        None = 0,
        Serial = 1
    }

    /// <summary>
    /// Kbus terminal process image data format
    /// </summary>
    public enum KbusDataType
    {
        /// <summary>
        /// Unknown, include Counter terminals
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Array of bytes without any control status bytes
        /// </summary>
        ArrayOfBytes = 1,
        /// <summary>
        /// Array of bytes with control status byte
        /// </summary>
        CS_ArrayOfBytes = 2,
        /// <summary>
        /// Array of words without any control status words
        /// </summary>
        ArrayOfWords = 3,
        /// <summary>
        /// Array of words with control status word
        /// </summary>
        CS_ArrayOfWords = 4,
        /// <summary>
        /// Array of dwords without any control status words
        /// </summary>
        ArrayOfDwords = 5,
        /// <summary>
        /// Array of dwords with control status word
        /// </summary>
        CS_ArrayOfDwords = 6,
        /// <summary>
        /// One word with control status word
        /// </summary>
        CS_Word = 7,
        /// <summary>
        /// One dword with control status word
        /// </summary>
        CS_Dword = 8
    }

    public enum KbusDiagnostics
    { 
        /// <summary>
        /// No diagnostics available
        /// </summary>
        None = 0,
        /// <summary>
        /// Diagnostics available as a status byte
        /// </summary>
        StatusByte = 1,
        /// <summary>
        /// Diagnostics available as a 6 byte register (register 36)
        /// </summary>
        Register36 = 2
    }

    /// <summary>
    /// Describes an specifc terminal in a Kbus fieldbus
    /// </summary>
    public class KbusTerminalDescription : DeviceAddress
    {
        private byte m_Position;
		/// <summary>
        /// Ordinal associated with the terminal current instance.<br/>
        /// Indicates the slot where it is placed, starting from zero (the coupler)
        /// </summary>
        public byte Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }
        
        private KbusType m_Type;
		/// <summary>
        /// Description of the kind of terminal described by the current instance
        /// </summary>
        public KbusType Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        private ushort m_InBitOffset;
		/// <summary>
        /// Bit region offset (global from all the fieldbus terminals) where starts the present terminal associated bits
        /// </summary>
        public ushort InBitOffset
        {
            get { return m_InBitOffset; }
            set { m_InBitOffset = value; }
        }

        private ushort m_InBitCount;
		/// <summary>
        /// Number of bits used by the current terminal.<br/>
        /// This bits are located from offset <see cref="InBitOffset"/>
        /// </summary>
        public ushort InBitCount
        {
            get { return m_InBitCount; }
            set { m_InBitCount = value; }
        }

        private ushort m_OutBitOffset;
		/// <summary>
        /// Bit region offset (global from all the fieldbus terminals) where starts the present terminal associated bits
        /// </summary>
        public ushort OutBitOffset
        {
            get { return m_OutBitOffset; }
            set { m_OutBitOffset = value; }
        }

        private ushort m_OutBitCount;
		/// <summary>
        /// Number of bits used by the current terminal.<br/>
        /// This bits are located from offset <see cref="OutBitOffset"/>
        /// </summary>
        public ushort OutBitCount
        {
            get { return m_OutBitCount; }
            set { m_OutBitCount = value; }
        }

        private KbusDiagnostics m_DiagnosticsAvailable;
		/// <summary>
        /// Kind of diagnostics available
        /// </summary>
        public KbusDiagnostics DiagnosticsAvailable
        {
            get { return m_DiagnosticsAvailable; }
            set { m_DiagnosticsAvailable = value; }
        }

        private ushort m_Password;
		/// <summary>
        /// Informational only
        /// </summary>
        public ushort Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        private byte m_ChannelCount;
		/// <summary>
        /// Number of channels for specific terminal.<br/>
        /// May be used to limit counter channel monitoring
        /// </summary>
        public byte ChannelCount
        {
            get { return m_ChannelCount; }
            set { m_ChannelCount = value; }
        }

        private KbusDataType m_PiFormat;
		/// <summary>
        /// Device format for the process image
        /// </summary>
        public KbusDataType PiFormat
        {
            get { return m_PiFormat; }
            set { m_PiFormat = value; }
        }
        
        private IImageDeviceExtension m_Extension;
		/// <summary>
        /// Extensions for specific terminals
        /// </summary>
        public IImageDeviceExtension Extension
        {
            get { return m_Extension; }
            set { m_Extension = value; }
        }
        
        /// <summary>
        /// Keys are channel numbers. Each inner map goes from register number to its initial value.
        /// </summary>
        private readonly Dictionary<byte, Dictionary<ushort, ushort>> m_RegisterContent = new Dictionary<byte,Dictionary<ushort,ushort>>();
        /// <summary>
        /// Device initial contents for language based terminals (counters for example).<br/>
        /// Could be used to set counter limits
        /// </summary>
        public Dictionary<byte, Dictionary<ushort, ushort>> RegisterContent { get { return m_RegisterContent; } }
        /// <summary>
        /// Creates a new instance related to the provided driver section
        /// </summary>
        /// <param name="driver">Driver section associated with the new instance</param>
        public KbusTerminalDescription(ClientDriverSection driver, byte position, KbusType type, ushort inBitOffset, ushort inBitCount, ushort outBitOffset, ushort outBitCount, KbusDiagnostics diagnosticsAvailable, ushort password, byte channelCount, KbusDataType piFormat)
            : base(driver)
        { 
            m_Position = position;
            m_Type = type;
            m_InBitOffset = inBitOffset;
            m_InBitCount = inBitCount;
            m_OutBitOffset = outBitOffset;
            m_OutBitCount = outBitCount;
            m_DiagnosticsAvailable = diagnosticsAvailable;
            m_Password = password;
            m_ChannelCount = channelCount;
            m_PiFormat = piFormat;
            // One empty register map is created per channel, with keys 0 to ChannelCount-1.
            // Presets can then be added by channel without creating keys. A ChannelCount of zero
            // leaves the map empty.
            for (int ch = 0; ch < m_ChannelCount; ch++)
            {
                m_RegisterContent.Add((byte)ch, new Dictionary<ushort,ushort>());
            }
        }

        public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
        {
            // From version 4 the base device data comes first, and Read checks the same version to
            // stay in step.
            if (partInfo.SectionVersion >= 4)
            {
                base.Write(bw, partInfo);
            }
            GenericBitConverter.WriteUInt8 (Image.Endianness, Position, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, Type.TypeId, bw);
            // Series, extended variant and variant exist only from version 3. Earlier layouts
            // carry just the type id.
            if (partInfo.SectionVersion >= 3)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)Type.Series, bw);
                GenericBitConverter.WriteUInt32(Image.Endianness, Type.VariantExtended, bw);
                GenericBitConverter.WriteUInt8(Image.Endianness, Type.Variant, bw);
            }
            GenericBitConverter.WriteUInt16(Image.Endianness, InBitOffset, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, InBitCount, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, OutBitOffset, bw);
            GenericBitConverter.WriteUInt16(Image.Endianness, OutBitCount, bw);
            // Before version 3, diagnostics are a single flag byte with 0x02 set when any kind is
            // available. From version 3 the enum value is written unchanged.
            if (partInfo.SectionVersion < 3)
            {
                byte diag = 0;
                if (DiagnosticsAvailable != KbusDiagnostics.None)
                {
                    diag |= 0x02;
                }
                GenericBitConverter.WriteUInt8(Image.Endianness, diag, bw);
            }
            else
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)DiagnosticsAvailable, bw);
            }
            
            GenericBitConverter.WriteUInt16(Image.Endianness, Password, bw);
            GenericBitConverter.WriteUInt8 (Image.Endianness, ChannelCount, bw);
            // The pre-version-3 layout has one extra zero byte here, which keeps the following
            // fields at their old positions.
            if (partInfo.SectionVersion < 3)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, 0, bw);
            }
            GenericBitConverter.WriteUInt8 (Image.Endianness, (byte)PiFormat, bw);
            // Without an extension, a None type byte is still written so the layout always has a
            // type byte at this point.
            if (Extension != null)
            {
                Extension.Write(Image.Endianness, bw);
            }
            else
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)KbusTerminalExtensionType.None, bw);
            }
            
            // The number of register blocks is bounded by both the channel count and the number of
            // maps present.
            int registersToWrite = Math.Min(ChannelCount, m_RegisterContent.Count);
            int count = 0;
            
            foreach (KeyValuePair<byte, Dictionary<ushort,ushort>> pair in m_RegisterContent)
            {
                GenericBitConverter.WriteUInt8(Image.Endianness, pair.Key, bw);
                // The per-channel register count is capped at 63 so that it fits the format limit.
                int byteCount = Math.Min(63, pair.Value.Count); // KBUS format specifies MAX = 64
                GenericBitConverter.WriteUInt8(Image.Endianness, (byte)byteCount, bw);
                int subCount = 0;
                foreach (KeyValuePair<ushort, ushort> registerPair in pair.Value)
                {
                    // From version 4 register numbers take 16 bits. Earlier they must fit in one
                    // byte, and a larger number throws.
                    if (partInfo.SectionVersion >= 4)
                    {
                        GenericBitConverter.WriteUInt16(Image.Endianness, registerPair.Key, bw);
                    }
                    else
                    {
                        if (registerPair.Key > byte.MaxValue)
                        {
                            throw new ArgumentException("KBUS Parameters setup not supported for this section version");
                        }
                        GenericBitConverter.WriteUInt8(Image.Endianness, (byte)registerPair.Key, bw);
                    }
                    GenericBitConverter.WriteUInt16(Image.Endianness, registerPair.Value, bw);
                    if (++subCount >= byteCount)
                    { 
                        break;
                    }
                }
                if (count++ >= registersToWrite)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only the base device data is read, and only from version 4. The terminal fields are not
        /// read back.
        /// </summary>
        public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            if (partInfo.SectionVersion >= 4)
            {
                base.Read(br, partInfo);
            }
        }
    }
}
