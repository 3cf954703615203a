/*
 * Records one Modbus read request sent during a serial scan. It copies the port settings and read
 * parameters into flat properties and renders them as a single log line.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog
{
    internal class ModbusScanEntry
    {
        public ModbusScanEntry(string portName, SerialScanner.PortSettings settings,
                               ModbusFunctionCodeEnum function, ModbusReadFunctionParameters readFunctionParameters,
                               DateTime? time = null)
        {
            // When no time is passed, the current UTC time is used; ToString prints only its
            // time-of-day part.
            Time = time ?? DateTime.UtcNow;
            PortName = portName;
            BaudRate = settings.BaudRate;
            Parity = settings.Parity;
            StopBits = settings.StopBits;
            DataBits = settings.DataBits;
            Function = function;
            Address = readFunctionParameters.SlaveAddress;
            // The offset is zero-based and the shown element is one-based, so an offset of 0
            // displays as 1 and an offset of 99 as 100.
            StartingElement = (uint)(readFunctionParameters.StartingElementOffset + 1);
            ElementCount = readFunctionParameters.ElementCount;
            // Response holds "..." until it is set later.
            Response = "...";
        }

        public DateTime Time { get; set; }

        public string PortName { get; set; }

        public int BaudRate { get; set; }

        public System.IO.Ports.Parity Parity { get; set; }

        public System.IO.Ports.StopBits StopBits { get; set; }

        public int DataBits { get; set; }

        public ModbusFunctionCodeEnum Function { get; set; }

        public byte Address { get; set; }

        public uint StartingElement { get; set; }

        public ushort ElementCount { get; set; }

        public string Response { get; set; }

        public override string ToString()
        {
            // The time comes first, followed by a pipe, then the fields joined by dashes, then an
            // arrow before the response, in the column order of ModbusScannerLog.Header.
            return $"{Time.TimeOfDay}|" +
                   $"{PortName}-" +
                   $"{BaudRate}-" +
                   $"{Parity.GetLocalized()}-" +
                   $"{StopBits.GetLocalized()}-" +
                   $"{DataBits}-" +
                   $"{Function.GetLocalized()}-" +
                   $"{Address}-" +
                   $"{StartingElement}-" +
                   $"{ElementCount}->" +
                   $"{Response}";
        }
    }
}
