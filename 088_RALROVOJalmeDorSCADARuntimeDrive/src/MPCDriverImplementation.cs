/*
 * Drives an external solver as a SCADA driver. A write whose desired Boolean the item's
 * MPCHwAddress accepts through ShallStart fills the configured output files from the variables of
 * the item's parent structure, then runs the configured processes one after another, then reads
 * the configured input files back into those same variables. Reads report the last start condition
 * held by the item's address. Driver-wide settings (prediction horizon, period, export format,
 * weather and database parameters) live in one MPCDriverParameters object, which is persisted
 * through the XML load and save callbacks. RegisterData must run before the methods that walk the
 * registered item list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.TorsaRix;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.RcWeather;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

using System.Diagnostics;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    /// <summary>
    /// Serves as both a data-updating driver and a client-updates driver, with all work done
    /// synchronously, so the async members below only wrap the synchronous calls.
    /// </summary>
    public class MPCDriverImplementation : IClientUpdatesDriver, IDataUpdatingDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs UpdateItem on the caller's thread and returns a task that is already complete, so
        /// awaiting it never yields. An exception from UpdateItem is thrown from this call directly
        /// instead of being stored in the task.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// The task completes with WriteItem's result, which is true whenever WriteItem returns
        /// normally.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new MPCDriverParameters();
        public string DefaultName => "mPCDriverImplementation";
        /// <summary>
        /// Passes LoadFromXML to the legacy XML helper as the callback that reads the settings.
        /// WriteTo pairs with SaveToXML in the same way.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Fixed identity of this driver type, returned by both TypeId and DriverGuid.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("EFAA39B8-5A66-11DE-A181-64BC56D89593");
        #region Attributes

        /// <summary>
        /// Channel assigned by the host through AssociatedChannel; this class only stores it and
        /// returns it.
        /// </summary>
        private IDataUpdateChannel m_ClientChannel;

        /// <summary>
        /// Holds the items handed over by RegisterData and stays null until then; SetCommErrors and
        /// GetRelatedItems dereference it without a check.
        /// </summary>
        private UpdaterItemsList m_RegisteredItems;
        /// <summary>
        /// Never null after construction. The setter ignores other types, LoadFromXML replaces it
        /// with a fresh instance, and CheckDriverParams recreates it when needed.
        /// </summary>
        private MPCDriverParameters m_DriverParameters;
        #endregion

        #region Constructors
        public MPCDriverImplementation()
        {
            m_DriverParameters = new MPCDriverParameters();
        }
        #endregion

        #region Supporting methods
        /// <summary>
        /// Marks the actual value of every registered item as a communication failure and raises
        /// OnCommunicationError once for each item. RegisterData must have run first.
        /// </summary>
        private void SetCommErrors()
        {
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                UpdaterItem item = m_RegisteredItems[i];

                // Set all items to bad quality
                RuntimeValueAttributes value_att = item.CommVariable.GetValueData(ValueSelection.Actual);
                // The attributes are read, changed and written back, so only the quality changes
                // and the other attribute fields keep their current values.
                value_att.Quality = ValueQuality.CommunicationFailure;
                item.CommVariable.SetValueData(ValueSelection.Actual, value_att);

                OnCommunicationError(this, item);
            }
        }

        /// <summary>
        /// Runs the configured processes one at a time in ascending Order; for example, Orders 3,
        /// 1, 2 run as 1, 2, 3. The sort reorders the Processes list itself. Each process gets
        /// WaitBeforeKill milliseconds to exit and is then killed, so the next process starts only
        /// after the previous one has finished or been killed. Exceptions go on up to WriteItem.
        /// </summary>
        private void StartSolver(MPCHwAddrParametersMain hwAddressDef)
        {
            try
            {
                hwAddressDef.Processes.Sort((p1, p2) => p1.Order.CompareTo(p2.Order));
                Process solver = null;
                foreach (MPCDriverProcess process in hwAddressDef.Processes)
                {
                    solver = new Process();
                    InitProcess(solver);
                    solver.StartInfo.WorkingDirectory = process.WorkingDirectory;
                    solver.StartInfo.FileName = process.ExecutablePath;
                    solver.StartInfo.Arguments = process.ExecutableArguments;
                    solver.StartInfo.CreateNoWindow = true;
                    // With UseShellExecute false, ExecutablePath is started directly, and
                    // WorkingDirectory sets the child's current directory.
                    solver.StartInfo.UseShellExecute = false;
                    solver.Start();
                    bool exited = solver.WaitForExit(process.WaitBeforeKill);
                    if (!exited)
                        solver.Kill();
                }
            }
            catch (Exception) { throw; }
        }

        private void InitProcess(Process solver)
        {

        }
        #endregion

        #region Overriden methods

        /// <summary>
        /// Reports the stored start condition of the item's MPCHwAddress as a good, current
        /// Boolean. Items whose communication parameters are of another type are left untouched.
        /// </summary>
        public void UpdateItem(UpdaterItem item_to_update)
        {
            MPCHwAddress hwAddress = item_to_update.CommVariable.CommunicationParameters as MPCHwAddress;
            if (hwAddress != null)
            {
                bool value = hwAddress.GetLastStartCondition();
                item_to_update.CommVariable.SetBoolValue(ValueSelection.Actual, value, RuntimeValueAttributes.NowAndGood,
                    ValueTransformation.Inherited);
            }
        }

        /// <summary>
        /// Handles a start command, but the exchange runs only when ShallStart returns true for the
        /// desired Boolean. The steps must stay in this order: the output files give the solver its
        /// input, the solver runs to completion or kill inside StartSolver, and only then are its
        /// result files read back. Any exception inside the exchange goes to the trace and is
        /// swallowed, and the method returns true either way.
        /// </summary>
        public bool WriteItem(UpdaterItem item_to_write)
        {
            RuntimeValueAttributes att;
            Boolean start_cond = item_to_write.CommVariable.GetBool(ValueSelection.Desired, out att, ValueTransformation.ClientDirect);

            MPCHwAddress hwAddress = item_to_write.CommVariable.CommunicationParameters as MPCHwAddress;
            if ((hwAddress != null) && hwAddress.ShallStart(start_cond))
            {
                try
                {
                    // Files are written from, and read into, the variables of the structure that
                    // owns the command variable. If that parent is not a CommDataList, nothing
                    // happens.
                    CommDataList vars = item_to_write.CommVariable.ParentStructure as CommDataList;
                    if (vars != null)
                    {
                        MPCHwAddrParametersMain hwAddressDef = (hwAddress.Parameters as MPCHwAddrParametersMain);
                        if (hwAddressDef != null)
                        {
                            // write to all output files
                            if ((hwAddressDef.OutputFiles != null) && (hwAddressDef.OutputFiles.Count > 0))
                            {
                                foreach (MPCDriverOutputFile outFile in hwAddressDef.OutputFiles)
                                {
                                    outFile.Write(vars.Variables, hwAddressDef);
                                }
                            }

                            // start solver
                            StartSolver(hwAddressDef);

                            // read from all input files
                            if ((hwAddressDef.InputFiles != null) && (hwAddressDef.InputFiles.Count > 0))
                            {
                                foreach (MPCDriverInputFile inFile in hwAddressDef.InputFiles)
                                {
                                    inFile.Read(vars.Variables);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    string info = String.Format("9MPC Driver error: {0}", ex.ToString());
                    // This trace entry under the "MPC Driver" category is the only report of a
                    // failed run; no item quality is changed.
                    System.Diagnostics.Trace.WriteLine(info, "MPC Driver");
                }
            }

            return true;
        }
        #endregion

        #region Event declarations

        public event CommunicationErrorDelegate OnCommunicationError;
        #endregion

        #region IDataUpdatingDriver Members




        /// <summary>
        /// inits driver with parameters given.
        /// </summary>
        /// <param name="init_data">Configuration of the driver.</param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            // Only makes sure a parameters object exists; init_data is not used.
            CheckDriverParams();
        }

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// Returns all registered items.
        /// </summary>
        /// <param name="item">Updater item to search related items for.</param>
        /// <param name="relation">Relation specifying the relation type to search.</param>
        /// <returns>Array of related items, each item is of type UpdaterItem.</returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // Copies every registered item into a new array in list order. The item and relation
            // arguments do not narrow the result, so three registered items always give a
            // three-element array.
            UpdaterItem[] Results = new UpdaterItem[m_RegisteredItems.Count];
            int i = 0;
            for (int j = 0; j < m_RegisteredItems.Count; j++)
            {
                UpdaterItem itemr = m_RegisteredItems[j];
                Results[i] = itemr;
                i++;
            }
            return Results;
        }




        /// <summary>
        /// Registers all data which shall be supplied by driver.
        /// </summary>
        /// <param name="items_list">List of items to be served by given driver.</param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            // Replaces any earlier registration. GetAllSchemaVariables takes the driver's variable
            // set from the first item of this list.
            m_RegisteredItems = items_list;
        }



        /// <summary>
        /// Driver special function to call.
        /// </summary>
        /// <param name="in_params">Function input parameters, depends on from used driver, cast to desired object.</param>
        /// <param name="out_params">Function output parameters, depends on from used driver.</param>
        /// <remarks>Could be used to communicate device specific functions.</remarks>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // No special functions are offered; out_params is always null.
            out_params = null;
        }

        #endregion


        #region IDataUpdatingDriver Members

        /// <summary>
        /// Stops driver.
        /// </summary>
        public void StopDriver()
        {

        }

        #endregion

        #region IDataUpdatingDriver Members

        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // Every communication variable of this driver gets an application-start address bound
            // to this driver instance.
            variable.CommunicationParameters = new MPCHwAddress(MPCHwAddress.MPCHwAddressType.ApplicatonStart, this);
        }

        #endregion

        #region IClientUpdatesDriver Members

        /// <summary>
        /// Channel associated with particular driver, could be null.
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                m_ClientChannel = value;
            }
        }

        #endregion

        #region IMultipleParametersDriver Members

        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // Values of any other type, including null, are ignored, which keeps
                // m_DriverParameters non-null.
                if (value is MPCDriverParameters)
                {
                    m_DriverParameters = (MPCDriverParameters)value;
                }
            }
        }

        #endregion

        #region IPluginable Members

        public string DriverDescription
        {
            get { return "JalmeDor MPC"; }
        }

        #endregion

        #region IPluginableServices Members

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Exactly one channel type is accepted; every other GUID returns false.
            if (channel_type_guid == new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1"))
                return true;
            return false;
        }

        #endregion

        #region IXMLConfigurableService Members

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
        {
        }

        /// <summary>
        /// Starts from a fresh MPCDriverParameters, so any element that is missing, empty or fails
        /// to parse keeps that object's default rather than an earlier value. Each child is
        /// recognised by name, so element order does not matter. Reading stops at the closing
        /// DriverParams element.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader)
        {
            m_DriverParameters = new MPCDriverParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                // Empty elements are skipped; a self-closing PredictionHorizon, for example,
                // leaves the default in place.
                if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    switch (reader.LocalName)
                    {
                        case "PredictionHorizon":
                            try
                            {
                                // XmlConvert parses independently of culture, so "0.5" reads as
                                // 0.5 whatever the machine locale. Malformed text is dropped by
                                // the empty catch.
                                m_DriverParameters.PredictionHorizon = XmlConvert.ToDouble(reader.ReadString());
                            }
                            catch
                            { }
                            break;
                        case "TimeSeriesExportType":
                            try
                            {
                                // The text must match a TimeSeriesExportType member name exactly,
                                // CSV or YAML with the same case; anything else keeps the default.
                                m_DriverParameters.TSeriesExportType = (MPCDriverOutputFile.TimeSeriesExportType)Enum.Parse(typeof(MPCDriverOutputFile.TimeSeriesExportType), reader.ReadString());
                            }
                            catch
                            { }
                            break;
                        case "Period":
                            try
                            {
                                m_DriverParameters.Period = XmlConvert.ToDouble(reader.ReadString());
                            }
                            catch
                            { }
                            break;
                        case "WeatherParameters":
                            // The nested weather and database sections are handed the reader at
                            // this element and parsed by their own loaders.
                            m_DriverParameters.WeatherParameters = RcWeatherParameters.LoadFromXML(reader);
                            break;
                        case "TorsaRixParameters":
                            m_DriverParameters.DbParameters = TorsaRixParameters.LoadFromXML(reader);
                            break;
                    }
                }

                // Ends the loop on the closing DriverParams tag, leaving any content that follows
                // for the caller.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        public void SaveToXML(System.Xml.XmlWriter writer)
        {
            // Makes sure a parameters object exists before its fields are read.
            CheckDriverParams();
            writer.WriteElementString("PredictionHorizon", XmlConvert.ToString(m_DriverParameters.PredictionHorizon));
            writer.WriteElementString("Period", XmlConvert.ToString(m_DriverParameters.Period));
            // LoadFromXML parses this enum name back with Enum.Parse.
            writer.WriteElementString("TimeSeriesExportType", m_DriverParameters.TSeriesExportType.ToString());
            m_DriverParameters.WeatherParameters.SaveToXML(writer);
            m_DriverParameters.DbParameters.SaveToXML(writer);
        }

        private void CheckDriverParams()
        {
            if (m_DriverParameters == null)
                m_DriverParameters = new MPCDriverParameters();
        }

        #endregion

        /// <summary>
        /// Finds a variable by its full dotted name: it scans every storage entry and compares
        /// "VariableNamePrefix.Name" with var. For example, prefix "Tank1" and name "Level" match
        /// "Tank1.Level". The comparison is exact and case-sensitive; the first match is returned,
        /// or null when none matches.
        /// </summary>
        public static VariableItem FindVariable(VariablesStorage vStorage, string var)
        {
            foreach (DictionaryEntry de in vStorage)
            {
                VariableItem vi = de.Value as VariableItem;
                string fullVarName = String.Format("{0}.{1}", vi.VariableNamePrefix, vi.EngineVariable.Name);
                if (var == fullVarName)
                    return vi;
            }

            return null;
        }

        /// <summary>
        /// Uses the parent structure of the first registered item as the driver's variable set.
        /// Returns null when nothing is registered or when that parent is not a CommDataList.
        /// </summary>
        public CommDataList GetAllSchemaVariables()
        {
            if ((m_RegisteredItems != null) && (m_RegisteredItems.Count > 0))
                return (m_RegisteredItems[0].CommVariable.ParentStructure as CommDataList);

            return null;
        }
    }
}
