using System;
using System.Xml;
using RALROVO.AlvoTix.CommServer.Shared.Parser;

namespace RALROVO.AlvoTix.CommServer.Shared.ServerChannel
{
    /// <summary>
    /// A server channel plug-in (loaded from the Channels folder): the line a parser reads its requests
    /// from and writes its answers to, set up from its "channel" node of the mapping file.
    /// </summary>
    public interface IServerChannel
    {
        Guid TypeGuid { get; }

        int ChannelIndex { get; set; }

        bool SetupChannel(XmlNode channelData);

        string GetParameterString();

        void AssociateParser(ICommunicationParser parser);

        bool Start();

        bool SetStopRequest();

        bool WaitForStop(TimeSpan timeout);

        bool WriteData(byte[] data, int offset, int len);

        int ReadData(byte[] data, int offset, int len, TimeSpan timeout);

        bool WaitForData(TimeSpan timeout);

        void ClearInput();
    }
}
