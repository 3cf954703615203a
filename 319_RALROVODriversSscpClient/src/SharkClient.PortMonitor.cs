using System;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    // The requests 424's address view sends (ControllerDriverModbusAccess), written from those callers like
    // RebootPlc: the port monitor of a channel through 334's system command PortMonitorControl (0xc), its parameter
    // the callers' arguments in their order (channel id, big-endian, then the command byte; a layout chosen here), and
    // the controller's UTC clock through 334's extended time setup (GetUTC).
    public abstract partial class SharkClient<T>
    {
        /// <summary>
        /// Sends a port-monitor command for a channel; an error answer surfaces as SscpErrorException.
        /// </summary>
        public bool PortMonitorControl(T header, uint channelId, PortMonitorCommand command)
        {
            var parameter = new byte[5];
            BEConverter.SetUint32ToBuffer(parameter, 0, channelId);
            parameter[4] = (byte)command;
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateExecuteSystemCommandMessage(m_DataBuffer, 0, SystemCommand.PortMonitorControl, null, parameter));
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }

        /// <summary>
        /// The controller's real-time clock in UTC.
        /// </summary>
        public DateTime GetPlcUtcRtc(T header)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateTimeSetupExtendedMessage(m_DataBuffer, 0, TimeSetupCommand.GetUTC, 0, null));
                parser.ProcessTimeSetupExtendedMessage(m_DataBuffer, 0, TimeSetupCommand.GetUTC, out var timeStamp, out _);
                return timeStamp;
            }
        }
    }
}
