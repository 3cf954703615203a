/*
 * Base class for a channel that stores its channel ID and parent channel ID, both set once in the
 * constructor. The protected Read and Write hooks throw NotSupportedException by default. A
 * derived class must override the ones its code calls.
 */
using RALROVO.SharkPLC.ExecutableImage;
using System;
using System.Threading.Tasks;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public abstract class NetReadWriteStreamChannel : INetChannel
    {
        public NetReadWriteStreamChannel(uint channelId, uint parentChannelId)
        {
            ChannelId = channelId;
            ParentChannelId = parentChannelId;
        }

        public uint ChannelId { get; private set; }
        public uint ParentChannelId { get; private set; }

        /// <summary>
        /// minCount is the least number of bytes the override is expected to read into buffer.
        /// </summary>
        protected virtual ValueTask Read(Memory<byte> buffer, int minCount) => throw new NotSupportedException();
        protected virtual ValueTask Write(Memory<byte> buffer, int count) => throw new NotSupportedException();
    }
}
