/*
 * Keeps the online data registers that group communication value properties by project and
 * channel, together with one DataUpdater. Properties register and unregister themselves into the
 * register named "<project id>-<channel name>", which is created on first registration. On a local
 * project start, the project's hardware configuration is loaded and each channel is handed to the
 * updater, which reads the matching register. On a stop, BeforeProjectStopped stops the updater
 * and ProjectStopped then removes the project's registers. The register dictionary also serves as
 * the lock, and methods ending in _ReqRegsLock expect the caller to hold it.
 */
using RALROVO.SCADA.Shared.Plugins;
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using System.Collections.Generic;
using System.Xml;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    public class KernelCommunicationInfrastructure
    {
        internal const string KernelStorageId = "KernelCommunicationInfrastructure";

        private IServerEnvironment m_ServerEnvironment;

        private Dictionary<string, OnlineDataRegister> m_OnlineDataRegisters;

        private DataUpdater m_Updater;

        /// <summary>
        /// Returns null for a null environment, or when the object stored under the library Guid
        /// and KernelStorageId is not of this type.
        /// </summary>
        internal static KernelCommunicationInfrastructure GetCommunicationInfrastructureFromKernelVolatileStorage(IServerEnvironment serverEnvironment)
        {
            if (serverEnvironment != null)
            {
                return serverEnvironment.VolatileStorage.GetFromVolatileStorage(PropertiesLibrary.m_LibraryGuid, KernelStorageId) as KernelCommunicationInfrastructure;
            }

            return null;
        }

        public KernelCommunicationInfrastructure(IServerEnvironment serverEnvironment)
        {
            m_ServerEnvironment = serverEnvironment;
            m_OnlineDataRegisters = new Dictionary<string, OnlineDataRegister>();
            m_Updater = new DataUpdater(this);
        }

        /// <summary>
        /// The managers are constructed and then discarded, so any loading is done by their
        /// constructors.
        /// </summary>
        internal static void LoadPlugins(string driversPath, string channelsPath)
        {
            _ = new DriversManager(driversPath);
            _ = new ChannelsManager(channelsPath);
        }

        /// <summary>
        /// Exposes the dictionary itself as the lock object, so DataUpdater takes the same lock as
        /// RegisterProperty and UnregisterProperty.
        /// </summary>
        internal object OnlineDataRegisterLock => m_OnlineDataRegisters;

        internal OnlineDataRegister GetOnlineDataRegister_ReqRegsLock(string registerName)
        {
            if (m_OnlineDataRegisters.TryGetValue(registerName, out var value))
            {
                return value;
            }

            return null;
        }

        internal static string GetOnlineDataRegisterName(Project project, string channelName)
        {
            // XmlConvert renders the Guid as lowercase hex with hyphens, giving for example
            // "<id>-Pump1". The same project and channel name always produce the same key.
            return XmlConvert.ToString(project.Id) + "-" + channelName;
        }

        internal static string GetOnlineDataRegisterNamePrefix(Project project)
        {
            // The prefix is the id alone, so StartsWith in ProjectStopped matches every channel
            // register of the project.
            return XmlConvert.ToString(project.Id);
        }

        internal static string GetOnlineDataRegisterName(CommunicationValueProperty communicationValueProperty)
        {
            return GetOnlineDataRegisterName(communicationValueProperty.ParentDataPoint.ParentProject, communicationValueProperty.AssignedChannelName);
        }

        private OnlineDataRegister GetOnlineDataRegister_ReqRegsLock(string registerName, bool createIfNotExists)
        {
            // With createIfNotExists set, a missing register is created and stored under its name.
            // Otherwise null is returned.
            OnlineDataRegister onlineDataRegister = GetOnlineDataRegister_ReqRegsLock(registerName);
            if (onlineDataRegister == null & createIfNotExists)
            {
                onlineDataRegister = new OnlineDataRegister(registerName);
                m_OnlineDataRegisters.Add(registerName, onlineDataRegister);
            }

            return onlineDataRegister;
        }

        internal void RegisterProperty(CommunicationValueProperty communicationValueProperty)
        {
            lock (m_OnlineDataRegisters)
            {
                OnlineDataRegister onlineDataRegister_ReqRegsLock = GetOnlineDataRegister_ReqRegsLock(GetOnlineDataRegisterName(communicationValueProperty), createIfNotExists: true);
                onlineDataRegister_ReqRegsLock.RegisterProperty(communicationValueProperty);
            }
        }

        internal void UnregisterProperty(CommunicationValueProperty communicationValueProperty)
        {
            lock (m_OnlineDataRegisters)
            {
                // Unregistering never creates a register, and a property whose register no longer
                // exists is ignored.
                OnlineDataRegister onlineDataRegister_ReqRegsLock = GetOnlineDataRegister_ReqRegsLock(GetOnlineDataRegisterName(communicationValueProperty), createIfNotExists: false);
                if (onlineDataRegister_ReqRegsLock != null)
                {
                    onlineDataRegister_ReqRegsLock.UnregisterProperty(communicationValueProperty);
                }
            }
        }

        private List<ChannelConfiguration> GetProjectChannelConfigurations(Project project, IServerEnvironment serverEnvironment)
        {
            List<ChannelConfiguration> startedChannelConfigs = new List<ChannelConfiguration>();

            // .Result blocks until the configuration task completes. A null configuration yields
            // an empty list, so no channels start.
            ProjectHWConfiguration projectHWConfig = ProjectHWConfiguration.LoadConfiguration(project, serverEnvironment).Result;
            if (projectHWConfig != null)
            {
                foreach (var channelConfig in projectHWConfig.Channels)
                {
                    startedChannelConfigs.Add(channelConfig.Value);
                }
            }

            return startedChannelConfigs;
        }

        internal void ProjectStarted(ProjectStartingParams startingParams, RunCommand runCommand)
        {
            // Proceeds only when the LocalStart flag is among the run command flags.
            if ((runCommand & RunCommand.LocalStart) != RunCommand.LocalStart)
            {
                return;
            }

            var startedChannels = this.GetProjectChannelConfigurations(startingParams.Project, startingParams.ServerEnvironment);

            for (int i = 0; i < startedChannels.Count; i++)
            {
                this.m_Updater.Start(startingParams.Project, startedChannels[i]);
            }
        }

        internal void BeforeProjectStopped(ProjectStoppingParams stoppingParams)
        {
            // Stops the updater only when the diagnostic reports a stop in progress. Otherwise the
            // channels keep running.
            if (stoppingParams.ParentDiag.IsStopping())
            {
                m_Updater.Stop(stoppingParams.Project);
            }
        }

        internal void ProjectStopped(ProjectStoppingParams stoppingParams)
        {
            // Uses the same IsStopping condition as BeforeProjectStopped, so registers are removed
            // only after the updater has been asked to stop.
            if (!stoppingParams.ParentDiag.IsStopping())
            {
                return;
            }

            string onlineDataRegisterNamePrefix = GetOnlineDataRegisterNamePrefix(stoppingParams.Project);
            lock (m_OnlineDataRegisters)
            {
                List<string> list = null;
                // Keys are collected first because removing from a Dictionary while enumerating
                // its Keys throws InvalidOperationException.
                foreach (string key in m_OnlineDataRegisters.Keys)
                {
                    if (key.StartsWith(onlineDataRegisterNamePrefix))
                    {
                        if (list == null)
                        {
                            list = new List<string>();
                        }

                        list.Add(key);
                    }
                }

                list?.ForEach(delegate (string a)
                {
                    m_OnlineDataRegisters.Remove(a);
                });
            }
        }
    }
}
