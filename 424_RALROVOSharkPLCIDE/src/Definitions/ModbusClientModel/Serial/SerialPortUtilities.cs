using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel.Serial
{
    public static class SerialPortUtilities
    {
        /// <summary>
        /// Returns whether exactly readLength bytes came back and the offset just past the data
        /// read.
        /// </summary>
        public static async Task<(bool, int)> TryReadPortAsync(SerialPort port, byte[] buffer, int bufferOffset, int readLength, CancellationToken cancellationToken = default)
        {
            var readBytes = await port.BaseStream.ReadAsync(buffer, bufferOffset, readLength, cancellationToken).ConfigureAwait(false);

            return (readBytes == readLength, bufferOffset + readBytes);
        }

        /// <summary>
        /// Polls every 15 ms until the buffer is full or ReadTimeout milliseconds pass. It never
        /// reads past expectedResponseSize, and leaves a partly filled buffer on timeout.
        /// </summary>
        internal static void TryReadPort(SerialPort port, byte[] buffer, int bufferOffset, int expectedResponseSize)
        {
            var before = DateTime.Now;
            while ((DateTime.Now - before).TotalMilliseconds < port.ReadTimeout)//< The port shall first attempt to read incoming data
            {
                if (port.BytesToRead > 0)//<aftper that the response should be successfully read
                {
                    var read = Math.Min(expectedResponseSize - bufferOffset, port.BytesToRead);
                    bufferOffset += port.Read(buffer, bufferOffset, read);
                }
                if (bufferOffset == expectedResponseSize)//< Otherwise, it should eventually timeout and result in failure to read
                {
                    break;
                }

                Thread.Sleep(15);
            }
        }
    }
}
