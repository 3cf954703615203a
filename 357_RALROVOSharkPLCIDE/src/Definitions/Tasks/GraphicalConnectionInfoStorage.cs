using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.HmiData;
using Variable = RALROVO.SharkPLC.IDE.HmiData.Variable;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    // The graphic export's connection store (BuildHmiGraphicTemplateBundleParameters, 159's
    // display export), written from its callers: one HMI connection in the export's connection profile,
    // its variables created once for each communication id, offset and length, and the history ids the
    // device image gives them.
    /// <summary>
    /// The connection a graphic template's export reads a device through: the connection put into the
    /// export's <see cref="ConnectionProfile"/>, the variables the pages link (one for each communication
    /// id, offset and length, named by the variable's path) and the history id map of the device's image.
    /// </summary>
    public class GraphicalConnectionInfoStorage : ConnectionInfoStorage
    {
        /// <summary>The name prefix of a device's system date-time variable (the web export finds it by it).</summary>
        public const string SystemDateTimeVariablePrefix = "systemTime_";

        private object m_HistoryIdMap = PropertyDefinitionBase.UnsetValue;

        public GraphicalConnectionInfoStorage(HmiConnectionData connectionData, ConnectionProfile connectionProfile, int id)
            : base(connectionData, id)
        {
            Connection = new Connection
            {
                Name = connectionData.ConnectionName,
                HostnameOrIp = connectionData.HostnameOrIp,
                Port = (ushort)connectionData.Port,
                Ssl = connectionData.Ssl,
                ValidateCertificate = connectionData.ValidateCertificate,
                UserName = connectionData.UserName,
                Password = connectionData.Password,
                SscpAddress = connectionData.SSCPAddress,
                ProxyId = connectionData.ProxyID,
                TimeZone = connectionData.TimeZone,
            };
            lock (connectionProfile)
                connectionProfile.Connections.Add(Connection);
        }

        /// <summary>The connection this device is read through in the exported connection profile.</summary>
        public Connection Connection { get; }

        /// <summary>
        /// The history ids of the device's variables: a controller's <see cref="HistoryIdMap"/>, a data
        /// source's image history section; null where the device has none.
        /// </summary>
        public object GetHistoryIdMap(Item device)
        {
            object map = m_HistoryIdMap;
            if (map != PropertyDefinitionBase.UnsetValue)
                return map;

            if (device.TypeId == "controller")
                Interlocked.CompareExchange(ref m_HistoryIdMap, HistoryCompilationProperties.PersistentHistoryIdMapProperty.Get(device), PropertyDefinitionBase.UnsetValue);
            else if (device.TypeId == "dataSource")
                InitDataSourceData(device);
            else
                Interlocked.CompareExchange(ref m_HistoryIdMap, null, PropertyDefinitionBase.UnsetValue);
            return m_HistoryIdMap;
        }

        protected override void InitFromDsImage(SharkExecutableImage exsImg)
        {
            base.InitFromDsImage(exsImg);
            Interlocked.CompareExchange(ref m_HistoryIdMap, exsImg?.History, PropertyDefinitionBase.UnsetValue);
        }

        /// <summary>
        /// The history id of the linked variable (by its full path, as the image's history names it);
        /// 0 where the device keeps no history of it.
        /// </summary>
        public uint GetRetrieveHistoryId(Item variableSource, IHmiExportableVariableLink variableLink, HmiOffsetData offsetData)
        {
            if (variableLink == null || offsetData == null || string.IsNullOrEmpty(offsetData.FullPath))
                return 0;

            var map = GetHistoryIdMap(variableSource);
            if (map is HistoryIdMap historyIdMap)
                return historyIdMap.GetHistoryId(offsetData.FullPath, out uint historyId) ? historyId : 0;

            if (map is ExecutableImage.History.HistorySection section)
            {
                var definition = section.HistoryDefinition
                    .SelectMany(history => history.Variables)
                    .FirstOrDefault(v => string.Equals(v.FqName, offsetData.FullPath, StringComparison.OrdinalIgnoreCase));
                return definition?.HistoryId ?? 0;
            }
            return 0;
        }

        /// <summary>The variable read at the offset data's id, offset and length, created at its first use.</summary>
        public Variable GetCreateVariable(HmiOffsetData offsetData, string timeZoneSource)
        {
            lock (m_PersonalLock)
            {
                var variable = FindVariable(offsetData);
                if (variable == null)
                {
                    variable = new Variable
                    {
                        Name = offsetData.FullPath,
                        UId = offsetData.UID,
                        Offset = (int)offsetData.Offset,
                        Length = (int)offsetData.Size,
                        Type = offsetData.TypeSection != null ? (byte)HmiVariableTypesExtensions.GetVariableTypeId(offsetData.TypeSection) : (byte)0,
                    };
                    Connection.Variables.Add(variable);
                }
                return variable;
            }
        }

        /// <summary>The variable created for the offset data, or null.</summary>
        public Variable GetVariable(HmiOffsetData offsetData)
        {
            lock (m_PersonalLock)
                return FindVariable(offsetData);
        }

        private Variable FindVariable(HmiOffsetData offsetData) =>
            Connection.Variables.FirstOrDefault(v => v.UId == offsetData.UID && v.Offset == (int)offsetData.Offset && v.Length == (int)offsetData.Size);

        /// <summary>
        /// The device's date and time (its real-time clock) in the time zone named, created at its first
        /// use: a DT variable named <see cref="SystemDateTimeVariablePrefix"/> and the time zone source.
        /// </summary>
        public Variable GetCreateSystemDateTimeVariable(Guid deviceId, string timeZoneSource)
        {
            var name = SystemDateTimeVariablePrefix + timeZoneSource;
            lock (m_PersonalLock)
            {
                var variable = Connection.Variables.FirstOrDefault(v => v.Name == name);
                if (variable == null)
                {
                    variable = new Variable { Name = name, TimeZoneSource = timeZoneSource, Type = (byte)HmiVariableTypesExtensions.GetVariableTypeId(ElementaryType.Kind.Dt) };
                    Connection.Variables.Add(variable);
                }
                return variable;
            }
        }

        /// <summary>The device's first system date-time variable, or null before one is created.</summary>
        public Variable GetSystemDateTimeVariable()
        {
            lock (m_PersonalLock)
                return Connection.Variables.FirstOrDefault(v => v.Name.StartsWith(SystemDateTimeVariablePrefix, StringComparison.Ordinal));
        }
    }
}
