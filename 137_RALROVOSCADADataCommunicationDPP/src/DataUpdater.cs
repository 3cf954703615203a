/*
 * Runs the online updating of communication value properties per project and channel. Start takes
 * a channel configuration and binds its first driver to the channel. It then copies every non-null
 * property from the matching online data register into an OnlineChannelDataList and into the
 * driver's registration list, and starts either asynchronous updating or an updater thread. Stop
 * asks every channel list of a project to stop, polls until they report stopped or the pass budget
 * runs out, stops the drivers and forgets the project. The m_OnlineChannels dictionary is both the
 * shared state and the lock for Start and Stop.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.SCADA.Shared.Data;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    internal class DataUpdater
    {
        private KernelCommunicationInfrastructure m_CommInfrastructure;

        /// <summary>
        /// Maps project Id to channel name to the list of items updated for that channel. Start
        /// adds entries, and Stop removes the whole project entry.
        /// </summary>
        private Dictionary<Guid, Dictionary<string, OnlineChannelDataList>> m_OnlineChannels;

        public DataUpdater(KernelCommunicationInfrastructure commInfrastructure)
        {
            m_CommInfrastructure = commInfrastructure;
            m_OnlineChannels = new Dictionary<Guid, Dictionary<string, OnlineChannelDataList>>();
        }

        internal void Start(Project project, ChannelConfiguration channelConfig)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            // This lock is held for the whole setup, and the register lock is taken inside it.
            // That is the nesting order the two locks have here.
            lock (m_OnlineChannels)
            {
                OnlineChannelDataList onlineChannelDataList;
                Dictionary<string, OnlineChannelDataList> projectChannels;
                IDataUpdateChannel channel = GetChannel(channelConfig);

                // GetDriver returns null when reading the first driver throws, for example on an
                // empty driver list. A missing driver therefore ends in the ArgumentException
                // below.
                IDataUpdatingDriver driver = this.GetDriver(channelConfig, channel);

                if (!(driver is IClientUpdatesDriver updatesDriver))
                {
                    throw new ArgumentException("Driver must implement IClientUpdatesDriver");
                }

                // The handler is attached before InitDriver and RegisterData run.
                updatesDriver.OnCommunicationError += driver_OnCommunicationError;
                if (!m_OnlineChannels.TryGetValue(project.Id, out projectChannels))
                {
                    projectChannels = new Dictionary<string, OnlineChannelDataList>();
                    m_OnlineChannels.Add(project.Id, projectChannels);
                }

                // A channel already known for this project keeps its existing list and driver, and
                // the items below are added to that list.
                if (!projectChannels.TryGetValue(channelConfig.Name, out onlineChannelDataList))
                {
                    onlineChannelDataList = new OnlineChannelDataList(updatesDriver, $"{project.Name}: {channelConfig.Name}");
                    projectChannels.Add(channelConfig.Name, onlineChannelDataList);
                }

                UpdaterItemsList updaterItemsList = new UpdaterItemsList();
                lock (m_CommInfrastructure.OnlineDataRegisterLock)
                {
                    // The register name is "<project id>-<channel name>", the key under which
                    // RegisterProperty files properties. If there is no register, no items are
                    // added and the driver gets an empty list.
                    OnlineDataRegister corOnlineDataRegister_ReqRegsLock = m_CommInfrastructure.GetOnlineDataRegister_ReqRegsLock(KernelCommunicationInfrastructure.GetOnlineDataRegisterName(project, channelConfig.Name));
                    if (corOnlineDataRegister_ReqRegsLock != null)
                    {
                        for (int i = 0; i < corOnlineDataRegister_ReqRegsLock.RegisteredPropertiesCount; i++)
                        {
                            CommunicationValueProperty communicationValueProperty = corOnlineDataRegister_ReqRegsLock[i];
                            if (communicationValueProperty != null)
                            {
                                DataUpdaterItem dataUpdaterItem = new DataUpdaterItem(communicationValueProperty);
                                // Links the variable back to its property, so
                                // driver_OnCommunicationError can go from an UpdaterItem's
                                // CommVariable to the property whose attributes it sets.
                                communicationValueProperty.CommVariable.ParentStructure = communicationValueProperty;
                                onlineChannelDataList.Add(dataUpdaterItem);
                                updaterItemsList.Add(dataUpdaterItem.UpdaterItem);
                            }
                        }
                    }
                }

                // Initialisation and registration run after the register lock is released, but
                // still under m_OnlineChannels.
                driver.InitDriver(null);
                driver.RegisterData(updaterItemsList);
                // The return keeps channels whose driver supports async from also getting an
                // updater thread.
                if (updatesDriver.SupportsAsync)
                {
                    onlineChannelDataList.StartUpdatingInAsyncMode();
                    return;
                }

                onlineChannelDataList.CreateUpdaterThread();
            }
        }

        /// <summary>
        /// Turns the driver attributes of the failing variable's communication-side value into
        /// property attributes. Items without a variable, or whose parent is not a
        /// CommunicationValueProperty, are ignored. Any exception is swallowed, so it never reaches
        /// the code that raised the event.
        /// </summary>
        private void driver_OnCommunicationError(IDataUpdatingDriver driver, UpdaterItem variable_item)
        {
            try
            {
                if (variable_item != null)
                {
                    CommunicationVariable commVariable = variable_item.CommVariable;
                    if (commVariable != null && commVariable.ParentStructure is CommunicationValueProperty communicationValueProperty)
                    {
                        communicationValueProperty.SetAttributes(CommunicationValueProperty.GetAtrributesFromDriverAttributes(commVariable.GetValueData(ValueSelection.Comm)));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only the first configured driver is used, and it is pointed at the channel before being
        /// returned.
        /// </summary>
        private IDataUpdatingDriver GetDriver(ChannelConfiguration channelConfig, IDataUpdateChannel channel)
        {
            try
            {
                IDataUpdatingDriver dataUpdatingDriver = channelConfig.Drivers[0];
                dataUpdatingDriver.AssociatedChannel = channel;
                return dataUpdatingDriver;
            }
            catch
            {
            }

            return null;
        }

        private IDataUpdateChannel GetChannel(ChannelConfiguration channelConfig)
        {
            return channelConfig.Channel;
        }

        internal void Stop(Project project)
        {
            lock (m_OnlineChannels)
            {
                if (m_OnlineChannels.TryGetValue(project.Id, out var projectChannels))
                {
                    // The pass budget counts down once per pass, after the sleeps. Passes at 35
                    // down to 5 wait 1 second each, and passes at 4 down to 0 force the stop and
                    // wait 2 seconds. The pass that sees 0 ends the loop, so there are at most 36
                    // passes and about 41 seconds of sleeping.
                    uint passesLeft = 35u;
                    // Every channel gets its stop request before any waiting, so all channels wind
                    // down together.
                    foreach (OnlineChannelDataList onlineChannelDataList in projectChannels.Values)
                    {
                        onlineChannelDataList.SetStopRequest();
                    }

                    while (true)
                    {
                        int notStopped = 0;
                        bool forceStop = passesLeft < 5;
                        foreach (OnlineChannelDataList onlineChannelDataList in projectChannels.Values)
                        {
                            if (!onlineChannelDataList.WaitForStop(forceStop))
                            {
                                notStopped++;
                            }
                        }

                        if (notStopped == 0)
                        {
                            break;
                        }

                        if (forceStop)
                        {
                            Thread.Sleep(1000);
                        }

                        Thread.Sleep(1000);
                        if (passesLeft-- <= 0)
                        {
                            break;
                        }
                    }

                    // Drivers are stopped whether or not their lists reported stopped.
                    foreach (OnlineChannelDataList onlineChannelDataList in projectChannels.Values)
                    {
                        onlineChannelDataList.Driver.StopDriver();
                    }

                    m_OnlineChannels.Remove(project.Id);
                }
            }
        }
    }
}
