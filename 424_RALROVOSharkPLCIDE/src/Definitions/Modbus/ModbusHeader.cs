using System.Diagnostics;
using RALROVO.Core.Gettext;
namespace RALROVO.SharkPLC.IDE.Definitions.Modbus
{
    /// <summary>
    /// Represents a Modbus Header for serial communication frames.
    /// </summary>
    [DebuggerDisplay("SerialHeader: {SlaveAddress}")]
    public class ModbusSerialHeader : IModbusHeader
    {
        /// <summary>
        /// Size in bytes of the serial header on the wire: the one-byte slave address only.
        /// </summary>
        public const int Length = 1;

        public byte SlaveAddress { get; set; }

        /// <summary>
        /// Shows the address as four hex digits, so a byte such as 17 prints as 0x0011 (17).
        /// </summary>
        public override string ToString()
        {
            return SH.Format(GT._("Slave address: 0x{0} ({1})"),
                SlaveAddress.ToString("X4"), SlaveAddress);
        }
    }

    /// <summary>
    /// Represents a Modbus Header for Application Layer communication frames.
    /// </summary>
    [DebuggerDisplay("ApplicationHeader: {TransactionIdentifier}, {ProtocolIdentifier}, {MessageLength}, {UnitIdentifier}")]
    public class ModbusApplicationHeader : IModbusHeader
    {
        /// <summary>
        /// Size in bytes of the application header: three 16-bit fields (transaction, protocol,
        /// length) plus the one-byte unit identifier, 2+2+2+1 = 7.
        /// </summary>
        public const int Length = 7;

        /// <summary>
        /// The transaction id is used to differentiate the current transaction from the others.
        /// As response may arrive several times for several requests,
        /// ordering response does not fit and a transaction id made it possible.
        /// </summary>
        public ushort TransactionIdentifier { get; set; }

        /// <summary>
        /// The protocol id is used when a change in future modbus evolution is required. Please make it zero.
        /// </summary>
        public ushort ProtocolIdentifier { get; set; }

        /// <summary>
        /// The message length represents the number of remaining bytes.
        /// </summary>
        public ushort MessageLength { get; set; }

        /// <summary>
        /// The unit identifier corresponds to the serial line or internal communication address of the destination station.
        /// This field is mainly useful when several communication systems are bridged together.
        /// </summary>
        public byte UnitIdentifier { get; set; }

        /// <summary>
        /// Produces one localized line with every field in hex and decimal. The unit identifier is
        /// a byte and prints as two hex digits; the ushort fields print as four.
        /// </summary>
        public override string ToString()
        {
            return SH.Format(GT._("Transaction identifier: 0x{0} ({1}), Protocol identifier: 0x{2} ({3}), Message Length: 0x{4} ({5}), Unit identifier: 0x{6} ({7})"),
                TransactionIdentifier.ToString("X4"), TransactionIdentifier, ProtocolIdentifier.ToString("X4"), ProtocolIdentifier,
                MessageLength.ToString("X4"), MessageLength, UnitIdentifier.ToString("X2"), UnitIdentifier);
        }
    }
}
