using System.Threading.Tasks;

namespace RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels
{
    /// <summary>
    /// The members of IClientDataUpdateChannel and IRalrovoSerializable the serial channel's other
    /// part lacks, done over its synchronous Read and Write.
    /// </summary>
    public partial class SerialClientUpdateChannel
    {
        public string DefaultName
        {
            get { return "serialChannel"; }
        }

        public Task WriteAsync(byte[] buffer, int offset, int length)
        {
            Write(buffer, offset, length);
            return Task.CompletedTask;
        }

        public Task<int> ReadAsync(byte[] buffer, int offset, int max_length)
        {
            return Task.FromResult(Read(buffer, offset, max_length));
        }

        /// <summary>
        /// Fills exactly max_length bytes; Read returns at once, so an empty read waits a moment.
        /// </summary>
        public async Task<int> ReadBlockAsync(byte[] buffer, int offset, int max_length)
        {
            int totalLen = 0;
            while (totalLen < max_length)
            {
                int length = Read(buffer, offset + totalLen, max_length - totalLen);
                if (length == 0)
                    await Task.Delay(1);
                totalLen += length;
            }
            return totalLen;
        }
    }
}
