/*
 * Contract for the driver server as seen by the connection code. Start and Stop control its
 * lifecycle, and accepted sockets are handed over with RegisterConnection. The signaling members
 * report status, check whether a function is allowed in the current server state, record upload
 * and parameter progress, and load or unload an image. Group reads and writes carry the channel ID
 * that selects the driver. FillDataFomPortMonitor copies queued port monitor records into a span
 * and returns an int.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.SharkPLC.NetDriver.Shared;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public interface INetDriverServer : IPortMonitorDriverAccess
    {
        bool IsRunning { get; }

        Task Start();
        Task Stop();

        void RegisterConnection(Socket socket);
        void GetStatus(out Guid imageGuid, out uint imageUniqueId, out ServerState serverStatus);
        void UploadingImage(int currentOffset, int imageSize);
        /// <summary>
        /// Returns whether the function may run, and hands back the current state through the out
        /// parameter so a caller can report it.
        /// </summary>
        bool ValidStateForFunction(Function function, out ServerState state);
        void SendingOemKeyValue();
        void SendingSerialPortMapItem();

        /// <summary>
        /// Takes the whole image as bytes together with the OEM parameters, the serial port map
        /// nodes and a commissioning flag, and returns a response frame built in buffer.
        /// </summary>
        ValueTask<CommunicationFrame> LoadImageFromBufferAndStart(byte[] image, Dictionary<string, object> oemParameters, List<SerialPortMapNode> m_PortMapNodes, bool commissioningMode, Memory<byte> buffer);
        ValueTask<bool> StopAndUnloadImage();

        ValueTask<CommunicationFrame> ReadGroup(uint channelId, uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer);
        ValueTask<CommunicationFrame> WriteGroup(uint channelId, uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset);

        int FillDataFomPortMonitor(Span<byte> buffer);
    }
}
