/*
 * Declares asynchronous stream operations, each bounded by a TimeSpan timeout and returning a
 * Task: two reads taking a stream and a count, and a write of a buffer range.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Serialization;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Networking.Tcp.Server
{
    public interface IDataCommunicator
    {
        Task Read(Stream stream, int count, TimeSpan timeout);
        Task ReadExactCount(Stream stream, int count, TimeSpan timeout);
        Task Write(byte[] buffer, int offset, int count, TimeSpan timeout);
    }

}
