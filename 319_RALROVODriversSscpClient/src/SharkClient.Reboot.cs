using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    // The reboot the IDE's licensing dialog (273) sends after uploading a licence, written from that caller
    // through 334's system command (0x601, SystemCommand.WarmRestart, no parameter); the two-argument form (a cold
    // restart or not) is in SharkClient.Controller.cs.
    // The new image's acceptance the deploy task (340) asks for after uploading /sys/sexm, the same way.
    // The terminals' directory clear (284), SystemCommand.ClearDirectory with the directory id as its
    // parameter byte.
    public abstract partial class SharkClient<T>
    {
        /// <summary>
        /// Asks the device to restart; an error answer surfaces as SscpErrorException.
        /// </summary>
        public bool RebootPlc(T header)
        {
            lock (m_Lock)
            {
                var parser = ExchangeSystemCommand(header, SystemCommand.WarmRestart, null);
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }

        /// <summary>
        /// Asks the device to delete every file of one of its known directories.
        /// </summary>
        public bool ClearDirectory(T header, KnownDirectoryId directory)
        {
            lock (m_Lock)
            {
                var parser = ExchangeSystemCommand(header, SystemCommand.ClearDirectory, (byte)directory);
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }

        /// <summary>
        /// Asks the device to take the uploaded image (SystemCommand.AcceptNewImage). The flags go in
        /// the command's parameter byte in their order, bit 0 upwards: online change, clear the retain
        /// memory, keep the program running. No part shows the layout: it is chosen here. The device
        /// answers OK (started) or an error, which surfaces as SscpErrorException.
        /// </summary>
        public bool AcceptNewImageV3(T header, bool onlineChange, bool clearRetain, bool keepRunning, out bool started)
        {
            byte parameter = (byte)((onlineChange ? 1 : 0) | (clearRetain ? 2 : 0) | (keepRunning ? 4 : 0));
            lock (m_Lock)
            {
                var parser = ExchangeSystemCommand(header, SystemCommand.AcceptNewImage, parameter);
                started = parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
                return started;
            }
        }
    }
}
