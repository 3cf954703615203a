/*
 * Holds the shared state of one SCADA bundle build for a target device: the workspace, temporary
 * data points, history profiles in use, an error flag and a table of registered connections.
 * Validation results pass through EmitValidationResult, which formats them, attaches context such
 * as template items and position, and logs them as error, warning or info. An error also sets the
 * flag. Later export steps look items up by reference to get their connection data, image, id map,
 * PLC environment or history definitions. Each lookup returns null or false for an item never
 * passed to RegisterConnection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Data.Commons;
using RALROVO.SCADA.Shared.Data.DataPoints;
using RALROVO.Drivers.SscpParser;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Module;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CustomEquipment;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.ExportImport.Scada.Definitions;
using RALROVO.SharkPLC.SoftMemory;


namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
    public class BuildScadaBundleParameters : TaskBundleParameters, IValidationResultEmitter
    {
        /// <summary>
        /// Holds one entry per registered item reference. RegisterConnection and the lookup methods
        /// guard it with m_MainLock.
        /// </summary>
        Dictionary<ItemReference, ScadaConnectionInfoStorage> m_Connections;
        private Workspace          m_Workspace;
        private Item               m_TargetDevice;
        private DeployPlatformRegistration   m_DeployPlatform;
        private TaskBundleParameters m_ParentParameters;
        private bool m_ContainsError;


        #region Load Props
        /// <summary>
        /// Shared workspace to deploy common structures
        /// </summary>
        public Workspace Workspace { get { return m_Workspace; } }
        /// <summary>
        /// Deployment target device
        /// </summary>
        public Item TargetDevice { get { return m_TargetDevice; } }
        /// <summary>
        /// Deployment platform
        /// </summary>
        public DeployPlatformRegistration DeployPlatform { get { return m_DeployPlatform; } }
        /// <summary>
        /// Parent parameters
        /// </summary>
        public TaskBundleParameters ParentParameters { get { return m_ParentParameters; } }
        #endregion Load Props

        /// <summary>
        /// Latches: setting it to true marks the build as failed, and setting it to false is
        /// ignored. Once an error is seen, the flag stays set for the rest of the build.
        /// </summary>
        public bool ContainsError
        {
            get { return m_ContainsError; }
            set { if (value) m_ContainsError = true; }
        }

        /// <summary>
        /// Get/set the export working directory, to be copied to output directory
        /// </summary>
        public DirectoryInfo WorkingDirectory { get; set; }
        /// <summary>
        /// Gets or sets the log category for tasks
        /// </summary>
        public string LogCategory { get; private set; }
        /// <summary>
        /// This member keeps an image of SCADA project as it is deployed.
        /// </summary>
        public Project Project { get; internal set;  }

        public DataPointsStorage TemporaryDataPoints { get; private set; }

        public HashSet<Guid> UsedHistoryProfileIds { get; private set; }

        /// <summary>
        /// Serializes access to m_Connections between RegisterConnection and the lookups made
        /// through TryGetConnectionStorage.
        /// </summary>
        private readonly object m_MainLock = new object();


        public BuildScadaBundleParameters(Item device, DeployPlatformRegistration platform, TaskBundleParameters parentParameters)
        {
            m_TargetDevice = device;
            m_DeployPlatform = platform;
            m_ParentParameters = parentParameters;

            UsedHistoryProfileIds = new HashSet<Guid>();
            TemporaryDataPoints = new DataPointsStorage();

            m_Workspace = new Workspace();
            
            m_Connections = new Dictionary<ItemReference, ScadaConnectionInfoStorage>();
        }

        /// <summary>
        /// Delegates to the platform manager with this build's platform, passing the optional
        /// native platform through.
        /// </summary>
        public string GetCapsKey(DeployPlatform nativePlatform = null)
        {
            return DeployPlatformsManager.Current.GetCapsKey(m_DeployPlatform.Platform, nativePlatform);
        }

        public void EmitDpTableItemValidationResult(DpTableItem item, ValidationResult validationResult, PropertyDefinitionBase property = null)
        {
            DataPointTableValidationHelpers.EmitDpTableItemValidationResult(this, item, validationResult, property);
        }

        /// <summary>
        /// Range results get current/maximum and a percentage with at most one decimal. For
        /// example, Current 5, Max 8 and Pct 62.54 give "Msg 5/8 (62.5%)". Other results give only
        /// the message. Either form is prefixed with the property's display name when a property is
        /// passed.
        /// </summary>
        public virtual string FormatValidationResult(ValidationResult validationResult, PropertyDefinitionBase property)
        {
            if (validationResult is RangeValidationResult)
            {
                RangeValidationResult rangeResult = validationResult as RangeValidationResult;
                if (property != null)
                {
                    return string.Format("{0}: {1} {2}/{3} ({4:0.#}%)", property.GetMetadataDisplayName(), rangeResult.Message,
                                                 rangeResult.Current, rangeResult.Max, rangeResult.Pct);
                }

                return string.Format("{0} {1}/{2} ({3:0.#}%)", rangeResult.Message, rangeResult.Current,
                                             rangeResult.Max, rangeResult.Pct);
            }
            if (property != null)
            {
                return string.Format("{0}: {1}", property.GetMetadataDisplayName(), validationResult.Message);
            }
            return validationResult.Message;
        }

        /// <summary>
        /// Results that are null or below Info are dropped without any trace. Otherwise the trace
        /// entry carries the log category, target device, template items (empty when none),
        /// formatted message, and line and column, which both default to -1.
        /// </summary>
        public void EmitValidationResult(ValidationResult validationResult, Item[] templateItems = null,
                                         int line = -1, int column = -1, PropertyDefinitionBase property = null,
                                         params FactoryPrototypeSetter[] traceProps)
        {
            if (validationResult == null) return;
            if (validationResult.Level < ValidationResult.Levels.Info) return;

            CommonTraceEntryContent validationResoultTrace =
                new CommonTraceEntryContent
                    {
                        Category = LogCategory,
                        Item = TargetDevice,
                        SubItems = templateItems ?? new Item[] { },
                        Message = FormatValidationResult(validationResult, property),
                        Line = line,
                        Column = column
                    };
            // Each setter writes one extra property onto the trace entry before it is emitted,
            // which lets callers add context that the fixed fields lack.
            if (traceProps != null)
            {
                for (int i = 0; i < traceProps.Length; i++)
                    traceProps[i].Property.Set(validationResoultTrace, traceProps[i].Value);
            }

            // Only errors set ContainsError. Warnings and info are reported but leave the build's
            // error state unchanged.
            if (validationResult.Level >= ValidationResult.Levels.Error)
            {
                ContainsError = true;
                CommonTaskHelpers.EmitError(validationResoultTrace, SharkIdeInfTraceTags.DeployEngine);
            }
            else if (validationResult.Level >= ValidationResult.Levels.Warning)
            {
                CommonTaskHelpers.EmitWarning(validationResoultTrace, SharkIdeInfTraceTags.DeployEngine);
            }
            else
            {
                CommonTaskHelpers.EmitInfo(validationResoultTrace, SharkIdeInfTraceTags.DeployEngine);
            }
        }

        /// <summary>
        /// Ids are handed out in registration order from the current count, so the first item gets
        /// 0, the second 1, and so on. Registering the same item twice throws, after the lock has
        /// been released.
        /// </summary>
        internal void RegisterConnection(Item device, HmiConnectionData connectionData, PlcEnvironment environment)
        {
            ItemReference device_ref = device.GetRef();
            lock (m_MainLock)
            {
                ScadaConnectionInfoStorage tempStorage;
                if (!TryGetConnectionStorage(device_ref, out tempStorage))
                {
                    m_Connections.Add(device_ref, new ScadaConnectionInfoStorage(connectionData, m_Connections.Count, environment));
                    return;
                }
            }
            throw new Exception();
        }

        /// <summary>
        /// Returns null rather than throwing for an unregistered target. The other getters follow
        /// the same pattern through TryGetConnectionStorage.
        /// </summary>
        public HmiConnectionData TryGetConnection(ItemReference targetRef)
        {
            ScadaConnectionInfoStorage tempStorage;
            return TryGetConnectionStorage(targetRef, out tempStorage) ? tempStorage.ConnectionData : null;
        }

        bool TryGetConnectionStorage(ItemReference targetRef, out ScadaConnectionInfoStorage result)
        {
            lock (m_MainLock)
            {
                return m_Connections.TryGetValue(targetRef, out result);
            }
        }

        /// <summary>
        /// Enumerated lazily, so the pairs come from the dictionary as it stands when the caller
        /// iterates, in the dictionary's enumeration order.
        /// </summary>
        internal IEnumerable<Tuple<ItemReference, HmiConnectionData>> GetConnections()
        {
            foreach (var conn in m_Connections)
                yield  return Tuple.Create(conn.Key, conn.Value.ConnectionData);
        }

        /// <summary>
        /// Looks up the image through the item's stored connection and yields null for an item that
        /// was never registered.
        /// </summary>
        public SharkPLC.ImageParser.Image GetImage(Item variableSource)
        {
            ScadaConnectionInfoStorage tempStorage;
            return TryGetConnectionStorage(variableSource.GetRef(), out tempStorage)
                    ? tempStorage.GetImage(variableSource) : null;
        }

        /// <summary>
        /// The registered item's id map (a controller's IdMap or a data source's CommunicationUidSection), as the
        /// offset cache reads it beside the image; null for any other item.
        /// </summary>
        public object GetIdMap(Item variableSource)
        {
            ScadaConnectionInfoStorage tempStorage;
            return TryGetConnectionStorage(variableSource.GetRef(), out tempStorage)
                    ? tempStorage.GetIdMap(variableSource) : null;
        }

        /// <summary>
        /// Returns the environment given at registration, or null when the item is unregistered.
        /// </summary>
        internal PlcEnvironment GetPlcEnvironment(Item item)
        {
            ScadaConnectionInfoStorage tempStorage;
            return TryGetConnectionStorage(item.GetRef(), out tempStorage)
                    ? tempStorage.Environment : null;
        }
        
        /// <summary>
        /// Unregistered items fail early with a default struct, so callers must check the return
        /// value before reading historyInfo.
        /// </summary>
        public bool TryGetHistoryInfo(Item item, HmiOffsetData offsetData, out HistoryProbeStruct historyInfo)
        {
            ScadaConnectionInfoStorage tempStorage;
            if(TryGetConnectionStorage(item.GetRef(), out tempStorage))
            {
                return tempStorage.TryGetHistoryInfo(item, offsetData, out historyInfo);
            }
            else
            {
                historyInfo = default(HistoryProbeStruct);
                return false;
            }
        }
        
    }

    /// <summary>
    /// Pairs the IDE-side probe of a variable with the matching history definition from the
    /// executable image. Both are set together, or the struct is left at its default.
    /// </summary>
    public struct HistoryProbeStruct
    {
        public VariableProbe IdeHistoryProbe { get; set; }
        public RALROVO.SharkPLC.ExecutableImage.History.HistoryVariableDefinition ImageHistoryProbe { get; set; }
    }


    /// <summary>
    /// Extends the base connection storage with the PLC environment passed at registration, which
    /// the history lookups need.
    /// </summary>
    class ScadaConnectionInfoStorage: ConnectionInfoStorage
    {

        public PlcEnvironment Environment { get; private set; }
        #region Creation

        public ScadaConnectionInfoStorage(HmiConnectionData connectionData, int id, PlcEnvironment environment) : base(connectionData, id)
        {
            Environment = environment;
        }
        #endregion Creation

        /// <summary>
        /// Written from its caller (the SCADA task parameters): the controller's history probe of the
        /// variable at the offset and the history definition its executable image keeps for it, matched by the
        /// variable's full name; false when the item has no environment or either is missing.
        /// </summary>
        public bool TryGetHistoryInfo(Item item, HmiOffsetData offsetData, out HistoryProbeStruct historyInfo)
        {
            historyInfo = default(HistoryProbeStruct);
            // The environment may be absent, and its lookup for the item may return nothing.
            // Either case, or offset data that is missing or not correct, ends the search with
            // false.
            var plcEnvironment = Environment?.TryGetPlcEnvironment(item);
            if (plcEnvironment == null || offsetData == null || !offsetData.IsCorrect)
                return false;
            // A probe's path is its escaped variable name plus "." and the field path when one
            // exists, compared case-insensitively. For example, variable Main.Tank with field path
            // Level matches the offset path main.tank.level.
            var probe = plcEnvironment.AllPlcProbes.FirstOrDefault(p =>
                string.Equals(p.VariableFullNameEscaped + (string.IsNullOrEmpty(p.FieldPath) ? string.Empty : "." + p.FieldPath), offsetData.FullPath, StringComparison.OrdinalIgnoreCase));
            // An image without history data leaves the definition null. Otherwise the first
            // variable across all history definitions whose qualified name equals the offset path
            // is used.
            var definition = plcEnvironment.SharkImage.History?.HistoryDefinition
                .SelectMany(history => history.Variables)
                .FirstOrDefault(variable => string.Equals(variable.FqName, offsetData.FullPath, StringComparison.OrdinalIgnoreCase));
            if (probe == null || definition == null)
                return false;
            historyInfo = new HistoryProbeStruct { IdeHistoryProbe = probe, ImageHistoryProbe = definition };
            return true;
        }
    }
}
