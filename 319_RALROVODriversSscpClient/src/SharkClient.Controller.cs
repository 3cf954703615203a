using System;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    // The controller operations of the IDE's HW tools (375: reboot with or without retain data, factory
    // reset, boot project, clock setup, file removal), written from those callers through 334's requests: system
    // commands (cold restart = without retain data; the boot project's area is the parameter byte), the extended
    // time setup (SetUTC/SetLocal with the time) and the file removal message.
    public abstract partial class SharkClient<T>
    {
        /// <summary>
        /// Restarts the device: a cold restart (the retain data are not kept) or a warm one.
        /// </summary>
        public bool RebootPlc(T header, bool coldRestart)
        {
            lock (m_Lock)
            {
                var parser = ExchangeSystemCommand(header, coldRestart ? SystemCommand.ColdRestart : SystemCommand.WarmRestart, null);
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }

        public bool ResetToFactoryDefaults(T header)
        {
            lock (m_Lock)
            {
                var parser = ExchangeSystemCommand(header, SystemCommand.ResetToFactoryDefaults, null);
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }

        /// <summary>Stores the running image as the boot project of the area (its number in the parameter byte).</summary>
        public bool CreateBootProject(T header, byte area)
        {
            lock (m_Lock)
            {
                var parser = ExchangeSystemCommand(header, SystemCommand.CreateBootProject, area);
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }

        /// <summary>Sets the device's clock, the time given in UTC or in the device's local time.</summary>
        public void SetPlcRtc(T header, DateTime time, bool utc)
        {
            var command = utc ? TimeSetupCommand.SetUTC : TimeSetupCommand.SetLocal;
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateTimeSetupExtendedMessage(m_DataBuffer, 0, command, 0, time));
                parser.ProcessTimeSetupExtendedMessage(m_DataBuffer, 0, command, out _, out _);
            }
        }

        public bool DeleteFile(T header, string name)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateDeleteFileMessage(m_DataBuffer, 0, name));
                return parser.ProcessDeleteFile(m_DataBuffer, 0);
            }
        }
    }
}
