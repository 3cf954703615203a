/*
 * Builds and runs communication servers from configuration. The constructor loads parser and
 * channel plugins from two folders and takes the name of a variable-mapping XML file from the
 * client configuration, defaulting to "modbus.mmc". It then turns each "server" element of that
 * file into a ServerEngine: one new parser plus the channels listed for it, all sharing one
 * ConnectionsManager. StartServers starts the manager's refresh before the engines, and
 * StopServers stops it before asking them to stop. Constructor exceptions are only logged, so a
 * failed setup leaves later fields null, which both methods check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Plugins;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.AlvoTix.CommServer.Shared.ServerChannel;
using RALROVO.AlvoTix.CommServer.Shared.Parser;
using System.Xml;

namespace RALROVO.AlvoTix.CommServer.Engine
{
    public class CommunicationServer
    {
        ParsersManipulation mParsersManipulation;
        ServerChannelsManipulation mServerChannelsManipulation;
        /// <summary>
        /// Stays null if construction failed before the mapping file was loaded and parsed;
        /// StartServers and StopServers then touch only the connections manager.
        /// </summary>
        private ServerEngine[] mServerEngines;
        /// <summary>
        /// The same instance is handed to every engine and parser built here, so its refresh state
        /// governs all servers at once.
        /// </summary>
        private ConnectionsManager mConnectionsManager;
        /// <summary>
        /// May be null; every write through it is guarded.
        /// </summary>
        private ILog mLog;

        public CommunicationServer(ClientConfig clientConfig, string parsersPath, string channelsPath, ILog log)
        {
            mLog = log;

            try
            {
                // Plugins loading
                mParsersManipulation = new ParsersManipulation(parsersPath);
                mServerChannelsManipulation = new ServerChannelsManipulation(channelsPath);
                mConnectionsManager = new ConnectionsManager(clientConfig);

                XmlDocument modbusDocument = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities referenced by
                // the mapping file.
                modbusDocument.XmlResolver = null;

                // search file for variable mapping settings
                string locFileName = "modbus.mmc";

                // Only a node with this exact name and namespace is read, and a later
                // "variableMappingConfigFile" overrides an earlier one, so with two such elements
                // the second name is used.
                for (int index = 0; index < clientConfig.ClientSpecificNodesCount; index++)
                {
                    XmlNode node = clientConfig.GetClientSpecificNode(index);
                    if (node.Name == "commServerCommonProperties" &&
                        node.NamespaceURI =="http://dev.jalmedor.net/xml/config/client/commServer")
                    {
                        foreach (XmlNode propNode in node.ChildNodes)
                        {
                            switch (propNode.Name)
                            {
                                case "variableMappingConfigFile":
                                    try
                                    {
                                        locFileName = propNode.InnerText;
                                    }
                                    catch
                                    {
                                        // If reading the element text throws, the default name is
                                        // restored rather than leaving a partial value.
                                        locFileName = "modbus.mmc";
                                    }
                                    break;
                            }
                        }
                    }
                }


                if (mLog != null)
                {
                    mLog.WriteLine(string.Format("Loading variable mapping settings from: {0}", locFileName), EventLogEntryType.Information);
                }

                // A relative name is resolved against the process's current directory; a missing
                // file throws, which is caught below and leaves no engines loaded.
                using (FileStream locFS = new FileStream(locFileName, FileMode.Open, FileAccess.Read))
                {
                    modbusDocument.Load(locFS);
                }

                #region  servers loading
                this.mServerEngines = LoadServerEngines(mConnectionsManager, modbusDocument, mParsersManipulation, mServerChannelsManipulation, log).ToArray();
                #endregion
            }
            catch (Exception e)
            {
                // Log exception.
                if (mLog != null)
                {
                    // Only the message is logged and nothing is rethrown, so callers learn of the
                    // failure only through the start and stop results.
                    mLog.WriteLine(string.Format("Error during communication server initialization: {0}", e.Message), EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Only direct children of the root with local name "servers" are searched, so any
        /// namespace prefix matches, and several "servers" elements all contribute. Servers that
        /// fail to load are dropped without a log entry, so the list can be empty or shorter than
        /// the configuration.
        /// </summary>
        public static List<ServerEngine> LoadServerEngines(ConnectionsManager connectionsManager, XmlDocument doc, ParsersManipulation parsers, ServerChannelsManipulation channels, ILog log)
        {
            List<ServerEngine> locEngines = new List<ServerEngine>();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.LocalName == "servers")
                {
                    foreach (XmlNode server in node.ChildNodes)
                    {
                        if (server.LocalName == "server")
                        {
                            ServerEngine locEngine = LoadServerEngine(connectionsManager, server, parsers, channels, log);
                            if (locEngine != null)
                            {
                                locEngines.Add(locEngine);
                            }
                        }
                    }
                }
            }
            return locEngines;
        }

        /// <summary>
        /// Returns null when the parser GUID matches no loaded plugin, when no channel could be
        /// created, or when anything throws; all such errors are swallowed silently.
        /// </summary>
        private static ServerEngine LoadServerEngine(ConnectionsManager connectionsManager, XmlNode server, ParsersManipulation parsers, ServerChannelsManipulation channels, ILog log)
        {
            try
            {
                // Counts only channels that were actually created, in document order: with three
                // channel elements whose second has an unknown GUID, the others get indexes 0 and
                // 1.
                int locChannelIndex = 0;
                // A missing or malformed "parserGuid" makes this throw, which discards the whole
                // server through the catch below.
                Guid locParserTypeGUID = XmlConvert.ToGuid(Auxiliary.StringFromXMLAttribute(server.Attributes["parserGuid"]));

                ICommunicationParser factoryCommunicationsParser;

                factoryCommunicationsParser = parsers.CreateNewInstance(locParserTypeGUID);
                if (factoryCommunicationsParser != null)
                {
                    List<IServerChannel> factoryServerChannelsList = new List<IServerChannel>();

                    foreach (XmlNode node in server.ChildNodes)
                    {
                        switch (node.LocalName)
                        {
                            case "parser":
                                // Each "parser" element configures the same new parser with the
                                // shared manager; without one, the parser is used unconfigured.
                                factoryCommunicationsParser.SetupParser(node, connectionsManager);
                                break;
                            case "channels":
                                foreach (XmlNode channel in node.ChildNodes)
                                {
                                    if (channel.LocalName == "channel")
                                    {
                                        // A malformed "channelGuid" throws here and discards the
                                        // whole server, including channels already built for it.
                                        Guid locChannelTypeGUID = XmlConvert.ToGuid(Auxiliary.StringFromXMLAttribute(channel.Attributes["channelGuid"]));

                                        IServerChannel factoryServerChannel = channels.CreateNewInstance(locChannelTypeGUID);

                                        if (factoryServerChannel != null)
                                        {
                                            factoryServerChannel.SetupChannel(channel);
                                            factoryServerChannel.ChannelIndex = locChannelIndex;
                                            locChannelIndex++;
                                            factoryServerChannelsList.Add(factoryServerChannel);
                                            if (log != null)
                                            {
                                                log.WriteLine(factoryServerChannel.GetParameterString());
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // A server whose channels all failed produces no engine at all.
                    if (factoryServerChannelsList.Count > 0)
                    {
                        return new ServerEngine(connectionsManager, factoryCommunicationsParser, factoryServerChannelsList.ToArray());
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// True means only that the manager's refresh started; engine start results are ignored,
        /// and engines are started only after refresh succeeds.
        /// </summary>
        public bool StartServers()
        {
            if (mConnectionsManager == null)
            {
                return false;
            }
            bool locSuccesfullyStarted =  mConnectionsManager.StartRefresh();
            if (locSuccesfullyStarted && mServerEngines != null)
            {
                for (int i = 0; i < mServerEngines.Length; i++)
                {
                    mServerEngines[i].StartServer();
                }
            }
            return locSuccesfullyStarted;
        }

        /// <summary>
        /// Only requests a stop and does not wait for channels to finish; engines are asked only if
        /// the refresh stopped successfully.
        /// </summary>
        public bool StopServers()
        {
            if (mConnectionsManager == null)
            {
                return false;
            }
            bool locSuccesfullyStopped = mConnectionsManager.StopRefresh();
            if (locSuccesfullyStopped && mServerEngines != null)
            {
                for (int i = 0; i < mServerEngines.Length; i++)
                {
                    mServerEngines[i].SetStopRequest();
                }
            }
            return locSuccesfullyStopped;
        }
    }

    public interface ILog
    {
        void WriteLine(string text, params object[] parms);

        void WriteLine(string text);

        void WriteLine(string text, EventLogEntryType type);
    }
}
