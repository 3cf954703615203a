/*
 * Downloads logged history values from each enabled controller and writes them to a
 * separator-delimited text file. DownloadHistoryImpl logs in to each controller and maps the
 * history log's probes for that controller to history ids. It then pages through ReadHistory one
 * variable at a time, storing samples and any error code in DownloadHistoryResult.Result, keyed by
 * controller reference. SaveDownloadedHistoryImpl reads that shared dictionary and registers one
 * column for each variable of every resolved, error-free controller. It then decodes each raw
 * value by its target type into an ExportTable, which groups values into rows by timestamp
 * truncated to the second and writes the file. All columns must be registered before the first
 * value is added, because each row's width is fixed when the row is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.NT.LifetimeManagement;
using RALROVO.Core.Platforms;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Links a probed variable model and its full name to the history read definition built from
    /// its history id.
    /// </summary>
    struct HistoryDownloadMapping
    {
        public VariableModel Variable;
        public string VariableFullName;
        public HistoryVariableDefinition VarDefintion;

        public HistoryDownloadMapping(VariableModel variable, string variableFullName, uint historyId)
        {
            this.Variable = variable;
            this.VariableFullName = variableFullName;
            this.VarDefintion = new HistoryVariableDefinition(historyId, 0, 100000);
        }
    }

    /// <summary>
    /// Holds one controller's download outcome: the error code, the variable mappings that were
    /// requested and the samples that were received.
    /// </summary>
    class DownloadHistoryForController
    {
        public ErrorCodes ErrorCode;
        public HistoryDownloadMapping[] Variables;
        public HistoryCollections DownloadedHistory;

        /// <summary>
        /// Does a linear scan and returns the variable of the first mapping whose definition Uid
        /// matches, or null if none matches.
        /// </summary>
        public VariableModel FindVariableModelForUid(uint uid)
        {
            for (int i = 0; i < this.Variables.Length; i++)
            {
                if (this.Variables[i].VarDefintion.Uid == uid)
                {
                    return this.Variables[i].Variable;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Carries the export settings into both tasks, and carries the per-controller outcomes from
    /// the download to the save.
    /// </summary>
    class DownloadHistoryResult : TaskBundleParameters
    {
        public DownloadHistoryControllerItem[] Controllers;
        public Item HistoryLog;
        public string FileName = "";
        public char Separator = ';';
        public Encoding FileEncoding = Encoding.UTF8;
        /// <summary>
        /// Together with ToTime, the defaults request the whole available time range.
        /// </summary>
        public DateTime FromTime = DateTime.MinValue;
        public DateTime ToTime = DateTime.MaxValue;
        public bool UseUtcTime;

        /// <summary>
        /// Filled by DownloadHistoryImpl and read by SaveDownloadedHistoryImpl; a controller that
        /// failed still gets an entry, holding its error code.
        /// </summary>
        public Dictionary<ItemReference, DownloadHistoryForController> Result = new Dictionary<ItemReference, DownloadHistoryForController>();
        
        public DownloadHistoryResult(CancellationToken ct)
            : base(ct) { }
    }

    static class DownloadHistoryLog
    {
        #region Task Bundles
        public const string DownloadHistoryBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.History.DownloadHistory";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters> Bundle =
            new TaskBundleDefinition<TaskBundleParameters>(DownloadHistoryBundleKey);
        #endregion

        #region Task Implementations

        public const string SaveDownloadedHistoryBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.History.SaveDownloadHistory";

        [Task(SaveDownloadedHistoryBundleKey, DownloadHistoryBundleKey)]
        private static void SaveDownloadedHistoryImpl(DownloadHistoryResult param)
        {
            TaskInstance.Current.OperationStatus = GT._("Saving");
            TaskInstance.Current.CompletionStatus = 0;

            try
            {
                var sContent = new ExportTable();
                // order columns:
                foreach (var kvp in param.Result)
                {
                    
                    // This filter matches the one in the data loop below, so columns are created
                    // only for controllers whose values will be written.
                    if (kvp.Key.IsResolved && kvp.Value.ErrorCode == ErrorCodes.NoError)
                    {
                        var rtId = HistoryLogProperties.RuntimeId.Get(kvp.Key.Element);
                        foreach (var variable in kvp.Value.Variables)
                        {
                            // Mappings whose variable could not be found get no column, and their
                            // values are skipped below.
                            if (variable.Variable == null)
                                continue;
                            var columnName = GetColumnName(kvp.Key.Element, rtId, variable.Variable);
                            sContent.RegisterColumn(columnName);
                        }
                    }
                    
                }

                // iterate all controllers
                foreach (var kvp in param.Result) {
                    // controller is not resolved or error occurred during data transfer
                    if (!kvp.Key.IsResolved || kvp.Value.ErrorCode != ErrorCodes.NoError)
                        continue;

                    // retrieve controller id used in history log
                    var rtId = HistoryLogProperties.RuntimeId.Get(kvp.Key.Element);

                    // iterate all the archived time stamps
                    var timestamps = kvp.Value.DownloadedHistory.Keys;
                    // Each timestamp maps to the raw values received at that time, keyed by
                    // history Uid.
                    foreach (DateTime timeStamp in timestamps)
                    {
                        // retrieve the values corresponding to the time stamp
                        var values = kvp.Value.DownloadedHistory[timeStamp];

                        // iterate all the values
                        foreach (var variable in kvp.Value.Variables) {
                            // if there is a value for the variable at the given history id and time stamp, output it
                            if (!values.ContainsKey(variable.VarDefintion.Uid))
                                continue;

                            var variableModel = variable.Variable;
                            var virtualSourceValue = values[variable.VarDefintion.Uid];
                            if (variableModel != null) {
                                string columnValue = "";
                                // Raw values are big-endian byte arrays; for example, an Int
                                // stored as 0x01 0x02 decodes to 258.
                                switch (variableModel.Type.GetStTargetType(true)) {
                                    case StTargetType.Bool:
                                        // Any nonzero first byte becomes "true".
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadUInt8(Endianness.Network, virtualSourceValue) != 0);
                                        break;
                                    case StTargetType.Sint:
                                        // Reads the single byte directly as a signed value.
                                        columnValue = XmlConvert.ToString((sbyte)virtualSourceValue[0]);
                                        break;
                                    case StTargetType.Int:
                                        // XmlConvert produces culture-invariant text, so numbers
                                        // are written the same way whatever the locale.
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadInt16(Endianness.Network, virtualSourceValue));
                                        break;
                                    case StTargetType.Dint:
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadInt32(Endianness.Network, virtualSourceValue));
                                        break;
                                    case StTargetType.Lint:
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadInt64(Endianness.Network, virtualSourceValue));
                                        break;
                                    case StTargetType.Usint:
                                    case StTargetType.Byte:
                                        columnValue = XmlConvert.ToString(virtualSourceValue[0]);
                                        break;
                                    case StTargetType.Uint:
                                    case StTargetType.Word:
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadUInt16(Endianness.Network, virtualSourceValue));
                                        break;
                                    case StTargetType.Udint:
                                    case StTargetType.Dword:
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadUInt32(Endianness.Network, virtualSourceValue));
                                        break;
                                    case StTargetType.Ulint:
                                    case StTargetType.Lword:
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadUInt64(Endianness.Network, virtualSourceValue));
                                        break;
                                    case StTargetType.Real:
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadFloat32(Endianness.Network, virtualSourceValue));
                                        break;
                                    case StTargetType.Lreal:
                                        columnValue = XmlConvert.ToString(GenericBitConverter.ReadFloat64(Endianness.Network, virtualSourceValue));
                                        break;
                                    case StTargetType.String:
                                        columnValue = GenericBitConverter.ReadZeroTerminatedString(Endianness.Network, virtualSourceValue, true);
                                        break;
                                    case StTargetType.StringAscii:
                                        columnValue = GenericBitConverter.ReadZeroTerminatedString(Endianness.Network, virtualSourceValue, false);
                                        break;
                                    
                                    case StTargetType.DT:
                                        // The stored Int64 is taken as DateTime ticks and
                                        // formatted as an XML UTC timestamp.
                                        columnValue = XmlConvert.ToString(new DateTime(GenericBitConverter.ReadInt64(Endianness.Network, virtualSourceValue)), XmlDateTimeSerializationMode.Utc);
                                        break;
                                    case StTargetType.Time:
                                        columnValue = TimeFormatHelpers.TimeToStString(GenericBitConverter.ReadInt64(Endianness.Network, virtualSourceValue));
                                        break;
                                    default:
                                        // Types without a decoder still get a cell, filled with a
                                        // fixed marker instead of being dropped.
                                        columnValue = "???";
                                        break;
                                }
                                // The column name is rebuilt the same way it was registered, so
                                // the value lands in the matching column.
                                sContent.Add(timeStamp, GetColumnName(kvp.Key.Element, rtId, variableModel), columnValue);
                            }

                        }
                    }

                }
                // Writes every row at once; until this point nothing has been written to the file.
                sContent.Export(param);

                TaskInstance.Current.OperationResult = TaskOperationResult.Success;
                TaskInstance.Current.CompletionStatus = 100;
            }
            catch (Exception exc)
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
                TaskInstance.Current.CompletionStatus = 100;

                // Any failure while decoding or writing is reported once against the history log
                // item, with the exception message.
                DeployTask.EmitError(param.HistoryLog, new Item[0], exc.Message);
            }
        }

        [Task(DownloadHistoryBundleKey, 100)]
        private static void DownloadHistoryImpl(DownloadHistoryResult param)
        {
            // Set by the login call; it selects the longer timeouts below.
            bool useTcp = false;
            TaskInstance.Current.OperationStatus = GT._("Downloading");
            TaskInstance.Current.CompletionStatus = 0;
            bool errorOccurred = false;

            // for each selected controller perform data transfer
            foreach (var controllerItem in param.Controllers) 
            {
                if (!controllerItem.Enabled)
                    continue;

                // create client
                var controller = controllerItem.Controller;
                // An entry that already exists for this controller is reused rather than added
                // again.
                if (!param.Result.ContainsKey(controller.GetRef()))
                    param.Result.Add(controller.GetRef(), new DownloadHistoryForController());

                var connectionParamsGroup = ControllerProperties.ConnectionParamsGroup.Get(controllerItem.Controller);

                byte session = 0;
                try
                {
                    // Returns the client and fills in the session byte, which is needed for the
                    // ReadHistory and Logout calls.
                    var parms = ConnectionParametersGroup.CreateClientAndLogin(controller, out session, out useTcp);

                    var globalHistoryIds = HistoryCompilationProperties.PersistentHistoryIdMapProperty.Get(controller);
                    var outParam = param.Result[controller.GetRef()];
                    // ReadHistory accumulates samples through the ref argument, so clearing it
                    // gives each controller a fresh collection shared by all of its variables.
                    outParam.DownloadedHistory = null;
                    outParam.Variables =
                        HistoryLogProperties.Probes.Get(param.HistoryLog)
                        .Where(x => x.TargetPlc.Equals(controller))
                        .Select(x =>
                        {
                            // This is the same key form that GetColumnName builds, escaped name
                            // followed by field path, and it is used to look up the persistent
                            // history id.
                            var fullName = x.VariableFullNameEscaped + x.FieldPath;

                            // find out variable history id
                            globalHistoryIds.GetHistoryId(fullName, out uint historyId);

                            var variable = x.Variable;
                            // Falls back to looking the variable up by reference when the probe
                            // has no variable or the variable has no parent or self.
                            if (variable == null || variable.VariableParentOrSelf == null)
                                variable = VariableManager.Current.Get(x.VariableRef);

                            return new HistoryDownloadMapping(variable, fullName, historyId);
                        })
                        .ToArray();

                    // TCP connections get 30 s and 15 s; other connections get 15 s and 5 s.
                    parms.ChangeTimeouts(useTcp ? TimeSpan.FromSeconds(30) : TimeSpan.FromSeconds(15), useTcp ? TimeSpan.FromSeconds(15) : TimeSpan.FromSeconds(5));

                    // iterate the variables
                    int varCnt = outParam.Variables.Length;
                    for (int varId = 0; varId < varCnt; varId++)
                    {
                        // Progress counts finished variables; for example, variable index 2 of 8
                        // reports 25.
                        TaskInstance.Current.CompletionStatus = 100.0 * varId / varCnt;

                        // download variable history for a given variable
                        var hvd = outParam.Variables[varId];
                        DateTime fromTime = param.FromTime;
                        while (!param.CancellationToken.IsCancellationRequested)
                        {
                            // Pages through one variable's history: the loop stops on a failed
                            // read, when the next offset for this Uid is zero or less, or when
                            // cancellation is requested.
                            if (!parms.ReadHistory(session, fromTime, param.ToTime, new HistoryVariableDefinition[] { hvd.VarDefintion }, ref outParam.DownloadedHistory) || outParam.DownloadedHistory.NextOffsetMap[hvd.VarDefintion.Uid] <= 0)
                                break;

                            // The next page starts one tick after the newest sample received, so
                            // that sample is not requested again.
                            fromTime = outParam.DownloadedHistory.MaximalTimeStamp[hvd.VarDefintion.Uid] + TimeSpan.FromTicks(1);
                        }

                    }

                    parms.Logout(session);
                    parms.Disconnect();
                }
                catch (SscpErrorException ex)
                {
                    // A protocol error is recorded for this controller only, and the loop goes on
                    // to the next controller.
                    param.Result[controller.GetRef()].ErrorCode = ex.ErrorCode;
                    errorOccurred = true;
                    TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
                    TaskInstance.Current.CompletionStatus = 100;
                }
                catch (Exception)
                {
                    // Any other exception is recorded as an internal error for this controller.
                    param.Result[controller.GetRef()].ErrorCode = ErrorCodes.InternalError;
                    errorOccurred = true;
                    TaskInstance.Current.OperationResult = TaskOperationResult.Failure;
                    TaskInstance.Current.CompletionStatus = 100;
                }
            }
            // Success is reported only if no controller failed; otherwise the Failure set in a
            // catch block stays.
            if (!errorOccurred)
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Success;
                TaskInstance.Current.CompletionStatus = 100;
            }
        }

        /// <summary>
        /// Builds the column header; for example, plc "P1", rtId "2" and variable "Main.x" give
        /// "[P1] 2:Main.x", formatted with the invariant culture.
        /// </summary>
        private static string GetColumnName(Item plc, string rtId, VariableModel varModel)
        {
            string fullName = varModel.VariableFullNameEscaped;
            if(varModel.FieldPath != string.Empty) {
                fullName += varModel.FieldPath;
            }
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0}] {1}:{2}", plc.GetName(), rtId, fullName);
        }

        #endregion
    }

    /// <summary>
    /// Collects values into a timestamp-by-column grid and writes it as delimited text with a
    /// header row.
    /// </summary>
    class ExportTable
    {
        Dictionary<string, int> m_ColNameMapping;
        List<string> m_ColNameMappingOrdered;
        /// <summary>
        /// The SortedList keeps rows in ascending time order, which is the order in which they are
        /// exported.
        /// </summary>
        SortedList<DateTime, string[]> m_Values;

        public ExportTable()
        {
            m_ColNameMapping = new Dictionary<string, int>(20);
            m_ColNameMappingOrdered = new List<string>(20);
            m_Values = new SortedList<DateTime, string[]>(100);
        }

        internal void RegisterColumn(string colName)
        {
            // Rows are sized to the column count when they are created, so adding columns after
            // the first row exists would leave rows too short.
            if (m_Values.Count > 0)
                throw new InvalidOperationException("Cannot register more variables");

            m_ColNameMappingOrdered.Add(colName);
            // A name registered twice appears twice in the header, and its values go to the later
            // index.
            m_ColNameMapping[colName] = m_ColNameMappingOrdered.Count - 1;
        }
        
        internal void Add(DateTime timestamp, string colName, string value)
        {
            // round time resolution to seconds:
            timestamp = timestamp.AddTicks(-(timestamp.Ticks % TimeSpan.TicksPerSecond));

            if (!m_Values.TryGetValue(timestamp, out var row))
            {
                // Cells that never get a value stay null, and null is written as an empty field.
                row = new string[m_ColNameMapping.Count];
                m_Values[timestamp] = row;
            }

            // A row is created even when the column name is unknown, so that timestamp still
            // appears in the output with empty cells.
            if (!m_ColNameMapping.TryGetValue(colName, out var coltId)) 
                return;
            
            row[coltId] = value;
        }

        internal void Export(DownloadHistoryResult param)
        {
            // Overwrites any existing file and uses the chosen encoding.
            using (StreamWriter wr = new StreamWriter(param.FileName, false, param.FileEncoding))
            {
                // first header: Timestamp
                // then variables:
                wr.Write("Timestamp");
                foreach (var colName in m_ColNameMappingOrdered)
                {
                    wr.Write(param.Separator);
                    wr.Write(colName);
                }
                wr.WriteLine();

                // output the lines to file
                foreach (var r in m_Values)
                {
                    // Timestamps are converted to local time unless UseUtcTime is set.
                    var timeStamp = param.UseUtcTime ? r.Key : r.Key.ToLocalTime();
                    // The timestamp uses a fixed time-first pattern that contains spaces, dots and
                    // colons but not the separator.
                    wr.Write(timeStamp.ToString("HH:mm:ss dd.MM.yyyy"));
                    foreach (var value in r.Value)
                    {
                        wr.Write(param.Separator);
                        wr.Write(value);
                    }
                    wr.WriteLine();
                }
            }
        }
    }
}
