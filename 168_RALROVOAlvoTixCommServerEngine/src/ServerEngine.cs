/*
 * Runs one server made of a factory parser and its channels. StartServer gives each channel the
 * result of its own CloneParser call and starts it, while SetStopRequest and WaitForStop forward
 * to every channel.
 */
using System;
using RALROVO.AlvoTix.CommServer.Shared;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.CommServer.Shared.ServerChannel;
using RALROVO.AlvoTix.CommServer.Shared.Parser;

namespace RALROVO.AlvoTix.CommServer.Engine
{
    public class ServerEngine
    {
        private ConnectionsManager mConnectionsManager;

        private ICommunicationParser mFactoryParser;
        private IServerChannel[] mChannels;

        public IServerChannel[] Channels
        {
            get { return mChannels; }
            set { mChannels = value; }
        }

        public ICommunicationParser FactoryParser
        {
            get { return mFactoryParser; }
            set { mFactoryParser = value; }
        }

        public ServerEngine(ConnectionsManager connectionsManager, ICommunicationParser parser, IServerChannel[] channels)
        {
            // A null connections manager is accepted here and is rejected only when StartServer
            // runs.
            if (parser == null || channels == null)
            {
                throw new ArgumentNullException();
            }
            mFactoryParser = parser;
            mConnectionsManager = connectionsManager;
            // The parser receives the manager at construction, before any channel gets a clone.
            mFactoryParser.AlvoTixConnectionsManager = connectionsManager;
            this.mChannels = channels;
        }

        
        public bool StartServer()
        {
            if (mConnectionsManager == null)
            {
                throw new ArgumentNullException("Connections manager cannot be null.");
            }

            bool locStarted = true;
            for (int i = 0; i < mChannels.Length; i++)
            {
                // Each channel gets the result of a separate CloneParser call rather than the
                // factory parser itself.
                mChannels[i].AssociateParser(mFactoryParser.CloneParser());
                // The non-short-circuit &= still starts every channel after one fails: with three
                // channels where the second returns false, all three are started and the result is
                // false.
                locStarted &= mChannels[i].Start();
            }

            return locStarted;
        }

        public void SetStopRequest()
        {
            for (int i = 0; i < mChannels.Length; i++)
            {
                mChannels[i].SetStopRequest();
            }
        }
        
        public bool WaitForStop(TimeSpan timeout)
        {
            bool locOK = true;
            for (int i = 0; i < mChannels.Length; i++)
            {
                // The timeout is passed to each channel separately rather than shared, and every
                // channel is waited on even after one reports failure.
                locOK &= mChannels[i].WaitForStop(timeout);
            }
            return locOK;
        }
    }
}
