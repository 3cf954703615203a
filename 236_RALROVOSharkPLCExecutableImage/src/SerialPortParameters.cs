/*
 * Holds one serial port's settings and converts them to and from a small binary record whose
 * layout grows with the format version. Write and Read handle the fields in the same order and
 * with the same widths, so a field added to one must be added to the other under the same version
 * test. Version 1 uses 9 bytes: 2 for the port, 4 for the baud rate, and 1 each for data bits,
 * parity and stop bits. Version 2 adds a mode byte and two padding bytes for 12, and version 3
 * adds a flow-control byte for 13.
 */
using RALROVO.Core.Platforms;
using System;
using System.IO;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public struct SerialPortParameters
    {
        /// <summary>
        /// Fills FlowControl with None and passes everything else through to the full constructor.
        /// </summary>
        [Obsolete]
        public SerialPortParameters(ushort commPortNumber, uint baudRate, uint dataBits, Parity parity, StopBits stopBits, SerialPortMode mode) : this(commPortNumber, baudRate, dataBits, parity, stopBits, mode, SerialPortFlowControl.None)
        { }
        public SerialPortParameters(ushort commPortNumber, uint baudRate, uint dataBits, Parity parity, StopBits stopBits, SerialPortMode mode, SerialPortFlowControl flowControl)
        {
            CommPortNumber = commPortNumber;
            BaudRate = baudRate;
            DataBits = dataBits;
            Parity = parity;
            StopBits = stopBits;
            Mode = mode;
            FlowControl= flowControl;
        }

        public ushort CommPortNumber;
        public uint BaudRate;
        public uint DataBits;
        public Parity Parity;
        public StopBits StopBits;
        public SerialPortMode Mode;
        public SerialPortFlowControl FlowControl;


        public void Write( RALROVO.Core.Platforms.Endianness endian, BinaryWriter bw, ulong version )
        {
            GenericBitConverter.WriteUInt16(endian, CommPortNumber, bw);
            GenericBitConverter.WriteUInt32(endian, BaudRate, bw);
            // Data bits, parity and stop bits are stored as single bytes, so a value above 255
            // keeps only its low byte; for example, 264 is written as 8.
            GenericBitConverter.WriteUInt8(endian, (byte)DataBits, bw);
            GenericBitConverter.WriteUInt8(endian, (byte)Parity, bw);
            GenericBitConverter.WriteUInt8(endian, (byte)StopBits, bw);
            if (version >= 2)
            {
                GenericBitConverter.WriteUInt8(endian, (byte)Mode, bw);
                // Two zero padding bytes; Read consumes and discards them so the version 3
                // flow-control byte is found at the right place.
                GenericBitConverter.WriteUInt16(endian, 0, bw);

                if (version >= 3)
                {
                    GenericBitConverter.WriteUInt8(endian, (byte)FlowControl, bw);
                }
            }
        }

        public void Read(Endianness endian, BinaryReader br, ulong version)
        {
            CommPortNumber = GenericBitConverter.ReadUInt16(endian, br);
            BaudRate = GenericBitConverter.ReadUInt32(endian, br);
            DataBits = GenericBitConverter.ReadUInt8(endian, br);
            Parity = (Parity)GenericBitConverter.ReadUInt8(endian, br);
            StopBits = (StopBits)GenericBitConverter.ReadUInt8(endian, br);

            // Defaults for images older than version 2 or 3, which carry no mode or flow-control
            // byte; without them a reused struct would keep values from an earlier Read.
            Mode = SerialPortMode.DontChange;
            FlowControl = SerialPortFlowControl.None;

            if (version >= 2)
            {
                Mode = (SerialPortMode)GenericBitConverter.ReadUInt8(endian, br);
                GenericBitConverter.ReadUInt16(endian, br);

                if ( version >= 3 )
                {
                    FlowControl = (SerialPortFlowControl)GenericBitConverter.ReadUInt8(endian, br);
                }
            }
        }

    }
}
