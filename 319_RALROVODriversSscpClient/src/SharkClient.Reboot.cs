using RALROVO.Drivers.SscpParser;

namespace RALROVO.Drivers.SscpClient
{
    // issue 18: the reboot the IDE's licensing dialog (273) sends after uploading a licence, written from that caller
    // through 334's system command (0x601, SystemCommand.WarmRestart, no parameter). 284/375 call a two-argument form
    // (header, bool) whose flag no part explains: not written.
    public abstract partial class SharkClient<T>
    {
        /// <summary>
        /// Asks the device to restart; an error answer surfaces as SscpErrorException.
        /// </summary>
        public bool RebootPlc(T header)
        {
            lock (m_Lock)
            {
                var parser = Exchange(header, p => p.CreateExecuteSystemCommandMessage(m_DataBuffer, 0, SystemCommand.WarmRestart, null, null));
                return parser.ProcessExecuteSystemCommandMessage(m_DataBuffer, 0);
            }
        }
    }
}
