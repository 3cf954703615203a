using System;
using System.Xml;
using RALROVO.AlvoTix.CommServer.Shared.ServerChannel;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

namespace RALROVO.AlvoTix.CommServer.Shared.Parser
{
    /// <summary>
    /// A protocol parser plug-in (loaded from the Parsers folder): set up from its "parser" node of the
    /// mapping file, it answers the telegrams arriving on a server channel from the runtime variables.
    /// </summary>
    public interface ICommunicationParser
    {
        Guid TypeGuid { get; }

        ConnectionsManager AlvoTixConnectionsManager { get; set; }

        void SetupParser(XmlNode parserData, ConnectionsManager connectionsManager);

        ICommunicationParser CloneParser();

        void StartRefreshing();

        void SetStopRequest();

        bool WaitForStop(TimeSpan timeout);

        /// <summary>
        /// Reads one telegram from the channel and writes the answer to it.
        /// </summary>
        void Execute(IServerChannel serverChannel);
    }
}
