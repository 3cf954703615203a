/*
 * Static helpers that build the request side of Modbus telegrams. They provide big-endian 16-bit
 * writes, clamp addresses and read quantities to protocol limits, and copy a pending write value
 * plus its write-function header into an outgoing buffer at a given offset. CopyValueToWrite uses
 * ConvertIntTo2Bytes for every address and count field and reports through data_length how many
 * bytes it placed after the offset, which the caller then adds to its own header size.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    abstract class CommonMethodsParsing
    {
        /// <summary>
        /// Writes the low 16 bits big-endian: 0x1234 puts 0x12 at offset and 0x34 at offset+1, and
        /// any higher bits are dropped.
        /// </summary>
        internal static void ConvertIntTo2Bytes(int number_to_convert, byte[] arr, int offset)
        {
            arr[offset + 1] = (byte)(number_to_convert & 0xff);
            number_to_convert >>= 8;
            arr[offset] = (byte)(number_to_convert & 0xff);
        }

        internal static int CheckStartingAddress(int starting_address)
        {
            // Clamps into the 16-bit address range 0–65535.
            if(starting_address > 65535)
            {
                starting_address = 65535;
            }
            else if(starting_address < 0)
            {
                starting_address = 0;
            }
            return starting_address;
        }

        internal static int CheckReadQuantity(ModbusHWAddress hwAddr)
        {
            int quantity_inputs = hwAddr.ReadQuantityInputs;
            switch (hwAddr.ReadFunctionCode)
            {
                case FunctionCode.ReadHoldingRegisters:
                case FunctionCode.ReadInputRegister:
                    // Register reads are capped at 125 registers divided by the number of
                    // registers the analog type takes, using integer division, so a size of 2
                    // gives 62.
                    int max = 125 / ModbusHWAddress.AnalogDataSizes[(int)hwAddr.AnalogType];
                    if (quantity_inputs > max)
                    {
                        quantity_inputs = max;
                    }
                    break;
                case FunctionCode.ReadCoil:
                case FunctionCode.ReadDiscreteInputs:
                    // Bit reads are capped at 2000 items.
                    if(quantity_inputs > 2000)
                    {
                        quantity_inputs = 2000;
                    }
                    break;
            }
            // Any other function code keeps the configured quantity, only raised to at least 1
            // here.
            if (quantity_inputs < 1)
            {
                quantity_inputs = 1;
            }
            int starting_address = hwAddr.ReadStartingAddress;
            // Trims the quantity so the read stays inside the address space: start 65530 with
            // quantity 10 becomes 5.
            if (starting_address + quantity_inputs > 0xffff)
            {
                quantity_inputs = 65535 - starting_address;
            }
            return quantity_inputs;
        }


        // data_length is the quantity of bytes for the write functions
        internal static void CopyValueToWrite(ValueToWriteHolder value_to_write, ModbusHWAddress hwAddr, byte[] data_to_send, int offset, out int data_length)
        {
            // Starts at the value's byte count, and each case adds the header bytes it writes
            // before the value; a write function not listed below writes nothing and leaves
            // data_length at DataSize.
            data_length = value_to_write.DataSize;
            // convert the data to write according to te write function
            switch (hwAddr.WriteFunctionCode)
            {
                case FunctionCode.WriteMultipleCoils:
                    ConvertIntTo2Bytes(hwAddr.WriteStartingAddress, data_to_send, offset);
                    // Writes exactly one coil: quantity 1, byte count 1 and the single data byte
                    // from the buffer.
                    ConvertIntTo2Bytes(1, data_to_send, offset + 2);
                    data_to_send[offset + 4] = (byte)1; // 1 byte
                    data_to_send[offset + 5] = value_to_write.Buffer[0];
                    data_length += 4;
                    break;
                case FunctionCode.WriteMultipleRegisters:
                    ConvertIntTo2Bytes(hwAddr.WriteStartingAddress, data_to_send, offset);
                    // DataSize 4 gives quantity 2 words, byte count 4, data from offset+5, and
                    // data_length 9.
                    ConvertIntTo2Bytes((value_to_write.DataSize / 2), data_to_send, offset + 2); // words
                    data_to_send[offset + 4] = (byte)value_to_write.DataSize; // bytes
                    for (int i = 0; i < value_to_write.DataSize; i++)
                    {
                        data_to_send[offset + i + 5] = value_to_write.Buffer[i];
                    }
                    data_length += 5;
                    break;
                case FunctionCode.WriteSingleCoil:
                case FunctionCode.WriteSingleRegister:
                    ConvertIntTo2Bytes(hwAddr.WriteStartingAddress, data_to_send, offset);
                    // The two value bytes follow the address directly, so data_length becomes
                    // DataSize plus 2.
                    data_to_send[offset + 2] = value_to_write.Buffer[0];
                    data_to_send[offset + 3] = value_to_write.Buffer[1];
                    data_length += 2;
                    break;
                case FunctionCode.IngeconWriteTan:
                case FunctionCode.IngeconWriteLimit:
                case FunctionCode.IngeconStartStop:
                    data_to_send[offset] = 0x08; // sub-function
                    offset += 1;
                    // The value bytes follow the marker byte unchanged, so data_length becomes
                    // DataSize plus 1.
                    for (int i = 0; i < value_to_write.DataSize; i++)
                    {
                        data_to_send[offset + i] = value_to_write.Buffer[i];
                    }
                    data_length += 1;
                    break;
            }           

        } //CopyValueToWrite


    } // fin clase base
}
