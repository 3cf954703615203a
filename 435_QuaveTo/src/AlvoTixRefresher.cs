/*
 * Polls one device over a socket connection on a background thread, keeps the last value image of
 * each of its variables, and queues the item ids of changed values for a caller to collect.
 * InitializeVariables loads variable descriptions from a definition file or from the device,
 * registers them as server items with consecutive ids, fills the passed mappings and then starts
 * the polling thread. Execute loops while the running flag is set: CheckConnection reconnects and
 * logs in, RetrieveValuesFromDevice reads a window of variables, and a failed connection marks
 * every image with a comm-error quality. GetChangedValuesIds drains the queued ids under the same
 * lock the poller uses, and Close stops the loop, waits for the thread and closes the socket.
 */
using System;

using System.Xml;
using System.IO;
using System.Resources;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace QuaveTo
{
    internal class AlvoTixRefresher: IDisposable
    {
        #region Definitions
        /// <summary>
        /// Read on every pass of the Execute loop; StartUpdating sets it, while SetStopFlag and
        /// Dispose clear it.
        /// </summary>
        volatile bool m_running = false;
        /// <summary>
        /// Set only once Execute is running, so Dispose waits on the stopped event only when a
        /// thread exists to signal it.
        /// </summary>
        volatile bool m_sucessfully_started = false;

        IPlatform m_platform_limitation;
        ConnectionConfig m_connection_config;
        /// <summary>
        /// Signalled by Execute as it exits; Dispose waits on it for up to 30 seconds.
        /// </summary>
        AutoResetEvent m_updater_stopped = new AutoResetEvent(false);
        /// <summary>
        /// Guards m_ChangedValues and m_LastValues between the polling thread and the callers of
        /// GetChangedValuesIds and AddVariablesToRefreshList.
        /// </summary>
        object m_ChangedValuesLock = new object();
        int m_runtime_index;
        Guid[] m_current_guids;
        /// <summary>
        /// Start index in m_current_guids of the next partial read; it wraps back to 0 after the
        /// last window.
        /// </summary>
        int m_current_offset_to_retrieve_data;
        /// <summary>
        /// Window size for partial reads; 0 makes every poll read all variables.
        /// </summary>
        int m_performance_retrieve_count;
        /// <summary>
        /// Table passed in by InitializeVariables and keyed by ExtendedGUID; writes to it go
        /// through the static lock.
        /// </summary>
        Hashtable m_ext_guid_var_image_mapping;

        /// <summary>
        /// Baseline image per variable that RetrieveValuesFromDevice compares against to detect
        /// changes.
        /// </summary>
        Dictionary<ExtendedGUID, VariableImage> m_LastValues;
        /// <summary>
        /// Holds boxed int item ids waiting to be collected by GetChangedValuesIds.
        /// </summary>
        ArrayList m_ChangedValues;
        Dictionary<ExtendedGUID, int> m_ExtendedGuidToItemIdMapping;
        /// <summary>
        /// Holds the id of the extra "_short" item, present only for TPG message variables when
        /// short export is on.
        /// </summary>
        Dictionary<ExtendedGUID, int> m_ExtendedGuidToShortTpgItemIdMapping;

        SocketClient m_socket_client;
        DeviceAccess m_device_access;

        DeviceDescription m_device_description;

        #endregion // Definitions

        #region Public members

        public int RuntimeIndex
        {
            get
            {
                return m_runtime_index;
            }
        }

        public DeviceDescription DeviceDesc
        {
            get
            {
                return m_device_description;
            }
        }
        #endregion // Public members


        #region Initialization

        /// <summary>
        /// With a null config there is no platform limitation and the window size is 0, so each
        /// poll reads every variable.
        /// </summary>
        public AlvoTixRefresher(DeviceDescription device_description, int runtime_index, ConnectionConfig connection_config)
        {
            m_sucessfully_started = false;
            m_current_offset_to_retrieve_data = 0;
            m_connection_config = connection_config;
            m_LastValues = new Dictionary<ExtendedGUID, VariableImage>();
            m_ChangedValues = new ArrayList();
            m_ExtendedGuidToItemIdMapping = new Dictionary<ExtendedGUID, int>();
            m_ExtendedGuidToShortTpgItemIdMapping = new Dictionary<ExtendedGUID, int>();

            if(connection_config != null)
            {
                m_platform_limitation = new GeneralLimitationPlatform(connection_config);
                m_performance_retrieve_count = connection_config.Performance.MaxItemsInOneTelegram;
            }
            else
            {
                m_platform_limitation = null;
                m_performance_retrieve_count = 0;
            }

            m_runtime_index = runtime_index;
            m_device_description = device_description;

            // Only builds the client objects; CheckConnection calls Connect whenever the client
            // reports it is not connected.
            InitializeConnection();
        }

        /// <summary>
        /// The finalizer goes through the same Dispose as Close.
        /// </summary>
        ~AlvoTixRefresher()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Drops the client and device access after logging, then pauses one second so a failing
        /// caller doesn't retry in a tight loop.
        /// </summary>
        public void HandleCommonRefresherException(Exception exc)
        {
            if(m_socket_client != null)
            {
                m_socket_client.Close();
                m_socket_client = null;
            }

            m_device_access = null;
            AppPlugin.MyTraceWriteLine(true, string.Format("[{0}]: {1} [{2}:{3}]", m_connection_config.CID, exc.Message, m_connection_config.Host, m_connection_config.Port));
            Thread.Sleep(1000);
        }

        /// <summary>
        /// If construction fails, HandleCommonRefresherException leaves both fields null.
        /// </summary>
        void InitializeConnection()
        {
            try
            {
                m_socket_client = new SocketClient(m_device_description.Host, m_device_description.Port);
                m_socket_client.ConnectedPlatform = m_platform_limitation;
                m_device_access = new DeviceAccess(m_socket_client);
            }
            catch(Exception exc)
            {
                HandleCommonRefresherException(exc);
            }
        }

        /// <summary>
        /// Chechs connection. If connection is closed - than tryies to reconnect.
        /// </summary>
        /// <returns>true if connected</returns>
        bool CheckConnection()
        {
            try
            {
                // A connect attempt is made only when the client reports not connected; connect
                // errors are swallowed and judged by Connected afterwards.
                if (!m_socket_client.Connected)
                {
                    String address = m_device_description.Host + ":" + XmlConvert.ToString(m_device_description.Port);

                    AppPlugin.MyTraceWriteLine(true, String.Format("Trying connect to {0} [{1}]", address, m_connection_config.CID));

                    try
                    {
                        m_socket_client.Connect(true);
                    }
                    catch (Exception) { }
                    

                    if (m_socket_client.Connected)
                    {
                        // workaround, bx600 cams starts soon as you connected to ethernet, so
                        // you can't use standard login. We know that we connected to bx600cam when device limitation mix does not allow to disconnect
                        var login_algo = m_platform_limitation != null && m_platform_limitation.Capabilities.OnlySimplifiedLoginAvailable ? LoginAlgorithm.Simplified : LoginAlgorithm.Strong;
                        // Login runs after every fresh connect, so a reconnect re-authenticates;
                        // if it throws, the outer catch returns false.
                        m_device_access.AlvoTixDeviceConfiguration.Login(login_algo, m_device_description.UserName, m_device_description.Password);
                        AppPlugin.MyTraceWriteLine(true, String.Format("Connected to {0} [{1}]", address, m_connection_config.CID));
                    }
                    else
                        AppPlugin.MyTraceWriteLine(true, String.Format("NOT connected to {0} [{1}]", address, m_connection_config.CID));
                }

                // Any exception in this method, including one from a null client, yields false,
                // which Execute treats as disconnected.
                return m_socket_client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion // Initialization

        #region VarImages routine

        /// <summary>
        /// With all_variables false and a window size set, each call reads one window and advances
        /// the offset. Example: 250 GUIDs with a window of 100 start at 0, 100 and 200, then 300
        /// &gt;= 250 resets the offset to 0.
        /// </summary>
        void RetrieveValuesFromDevice(bool all_variables)
        {
            VariableImageList result;

            if (all_variables || m_performance_retrieve_count == 0)
            {
                result = m_device_access.AlvoTixDataStorage.GetVariablesByGUIDs(m_current_guids);
            }
            else
            {
                result = m_device_access.AlvoTixDataStorage.GetVariablesByGUIDs(m_current_guids, m_current_offset_to_retrieve_data, m_performance_retrieve_count);
                m_current_offset_to_retrieve_data += m_performance_retrieve_count;

                if (m_current_offset_to_retrieve_data >= m_current_guids.Length)
                    m_current_offset_to_retrieve_data = 0;
            }

            if(result != null)
            {
                lock(m_ChangedValuesLock)
                {
                    for(int i = 0; i < result.Count; ++i)
                    {
                        VariableImage var_image = result[i];

                        // The lock is static, so writes from every refresher instance into the
                        // shared image table are serialized.
                        lock (m_ExtGuidVarImageMappingLock)
                            m_ext_guid_var_image_mapping[new ExtendedGUID(m_runtime_index, var_image.GUID)] = var_image;

                        try
                        {
                            // A GUID with no baseline yet makes this indexer throw; the catch
                            // below skips change detection, and the image is stored at the end as
                            // the first baseline.
                            VariableImage old_var_image = m_LastValues[new ExtendedGUID(m_runtime_index, var_image.GUID)];
                            

                            // Compares object references, not contents, so equal values held in
                            // different objects still count as a change.
                            if ((object)var_image.Value != (object)old_var_image.Value)
                            {
                                int item_id = m_ExtendedGuidToItemIdMapping[new ExtendedGUID(m_runtime_index, var_image.GUID)];

                                // A changed TPG message with short export on also queues its short
                                // item id; a missing short id is swallowed.
                                if(old_var_image.VariableType == VariableType.TPGMessage && m_device_description.ExportShortTpg)
                                {
                                    try
                                    {
                                        int tpg_short_id = m_ExtendedGuidToShortTpgItemIdMapping[new ExtendedGUID(m_runtime_index, var_image.GUID)];

                                        if (tpg_short_id != item_id && !m_ChangedValues.Contains(tpg_short_id))
                                            m_ChangedValues.Add(tpg_short_id);
                                    }
                                    catch { }
                                }

                                // Ids are queued at most once, so repeated changes before
                                // collection report the item once.
                                if (!m_ChangedValues.Contains(item_id))
                                    m_ChangedValues.Add(item_id);
                            }
                        }
                        catch
                        {
                        }

                        // Runs even after a failed lookup above, so the next poll always has a
                        // baseline to compare with.
                        m_LastValues[new ExtendedGUID(m_runtime_index, var_image.GUID)] = var_image;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the attributes of each current image with CommError quality while keeping the
        /// old timestamp; Hashtable returns null for a missing key, so unknown GUIDs are skipped.
        /// </summary>
        void SetCommErrorQualities()
        {
            if(m_current_guids != null)
            {
                for(int i = 0; i < m_current_guids.Length; ++i)
                {
                    VariableImage var_image = m_ext_guid_var_image_mapping[new ExtendedGUID(m_runtime_index, m_current_guids[i])] as VariableImage;

                    if(var_image != null)
                    {
                        var_image.ValueAttrs =
                            new RALROVO.EvaluationEngine.FBD.Variables.ValueAttributes(
                                new RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.RuntimeValueAttributes(var_image.ValueAttrs.RuntimeAttributes.Time, ValueQuality.CommError)
                            );
                    }
                }
            }
        }

        private static object m_ExtGuidVarImageMappingLock = new object();
        #endregion // VarImages routine

        #region Run
        
        /// <summary>
        /// Only clears the flag; the loop sees it on its next pass, or within half a second while
        /// waiting to reconnect.
        /// </summary>
        internal void SetStopFlag()
        {
            m_running = false;
        }
 
        void Execute()
        {
            m_sucessfully_started = true;
            // MinValue makes the first forced refresh happen on the first connected pass.
            DateTime last_forceRefresh = DateTime.MinValue;
            TimeSpan diff_ForceRefresh = TimeSpan.FromMinutes(1);

            while(m_running)
            {
                try
                {
                    if(CheckConnection())
                    {
                        try
                        {
                            // Read errors are swallowed so the forced refresh and the sleep still
                            // run this pass.
                            RetrieveValuesFromDevice(false);
                        }

                        catch(Exception) { }

                        if(m_device_description.ForceRefresh)
                        {
                            // Forced refreshes happen at most once a minute, and only while
                            // connected.
                            if(DateTime.UtcNow - last_forceRefresh > diff_ForceRefresh)
                            {
                                AddVariablesToRefreshList(true);
                                last_forceRefresh = DateTime.UtcNow;
                            }
                        }

                        if (m_connection_config != null)
                        {
                            Thread.Sleep(m_connection_config.Performance.RefreshRate);
                        }
                        else
                            Thread.Sleep(1000);
                    }
                    else
                    {
                        SetCommErrorQualities();
                        // 120 sleeps of 500 ms give about 60 seconds between reconnect attempts
                        // while checking the stop flag every half second.
                        for (int i = 0; i < 120; i++)
                        {
                            Thread.Sleep(500);
                            if (!m_running)
                                break;
                        }
                    }
                }
                catch (SocketClientException)
                {
                    // A socket error marks comm-error quality and loops again without any pause.
                    SetCommErrorQualities();
                }
                catch (Exception e)
                {
                    AppPlugin.MyTraceWriteLine(true, String.Format("Execute exception: {0} {1} [{2}:{3}] [{4}]", e.Message, e.ToString(), m_connection_config.Host, m_connection_config.Port, m_connection_config.CID));
                    // Other errors are logged and followed by a five-second pause.
                    Thread.Sleep(5000);
                }
            }

            // Releases Dispose, which may be waiting on this event.
            m_updater_stopped.Set();
        }

        /// <summary>
        /// Queues every registered main item id, even ones already queued, so the next collection
        /// reports all variables; short TPG ids are not added here.
        /// </summary>
        void AddVariablesToRefreshList(bool goodQualityOnly)
        {
            lock(m_ChangedValuesLock)
            {
                foreach(KeyValuePair<ExtendedGUID, int> item in m_ExtendedGuidToItemIdMapping)
                {
                    try
                    {
                        m_ChangedValues.Add(item.Value);
                    }
                    catch { }
                }
            }
        }

        public void StartUpdating(string name)
        {
            Thread new_thread = new Thread(new ThreadStart(Execute));
            // Reset before the thread starts so a stale signal can't release Dispose early, and
            // m_running is set before Start so the loop doesn't exit at once.
            m_updater_stopped.Reset();
            m_running = true;
            new_thread.IsBackground = true;
            new_thread.Name = "AlvoTix refresher: " + name;
            new_thread.Start();
        }
        #endregion // Run

        #region Variable properties

        /// <summary>
        /// Loads the device variables, registers them as items and fills the passed mappings.
        /// </summary>
        public void InitializeVariables(
            ref int id,
            Hashtable opc_id_extended_description_mapping, 
            Hashtable opc_id_special_tags_mapping, 
            Hashtable ext_guid_var_image_mapping,
            Hashtable ext_guid_var_image_owner_refresher_mapping)
        {
            // id advances by one per variable plus one per short TPG item, so on return it holds
            // the next free id for the caller.
            bool loaded_from_file = false;
            VariableDescriptionList device_variables = null;

            m_ext_guid_var_image_mapping = ext_guid_var_image_mapping;

            ArrayList guids = new ArrayList();

            // The file is used only when the path is set and exists; otherwise the device is
            // queried, which needs a connection, and a failed connection registers nothing and
            // starts no thread.
            if (m_device_description.UseDefinitionFile == null || !File.Exists(m_device_description.UseDefinitionFile))
            {
                if (!File.Exists(m_device_description.UseDefinitionFile))
                    AppPlugin.MyTraceWriteLine(true, String.Format("Cannot find opcdef file {0} [{1}:{2}] [{3}]", m_device_description.UseDefinitionFile, m_connection_config.Host, m_connection_config.Port, m_connection_config.CID));


                if (CheckConnection())
                {
                    device_variables = m_device_access.AlvoTixDataStorage.ListAvailableVariables(m_device_description.VarSelect);
                }
            }
            else
            {
                try
                {
                    using (BinaryReader reader = new BinaryReader(new FileStream(m_device_description.UseDefinitionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        // After the skipped header come four Int32 version numbers, then the
                        // description list body.
                        reader.ReadBytes(6); // skip CID and \0

                        int aMajor = reader.ReadInt32(),
                            aMinor = reader.ReadInt32(),
                            bMajor = reader.ReadInt32(),
                            bMinor = reader.ReadInt32();

                        device_variables = new VariableDescriptionList(new RemoteVersion(aMajor, aMinor, bMajor, bMinor));

                        device_variables.Read(reader);
                        loaded_from_file = true;
                    }
                }
                catch
                {
                    // Any read error leaves no variables; there is no fallback to the device.
                    device_variables = null;
                }
            }

            if (device_variables != null)
            {
                //
                // Branch separator handling
                //
                string replace_seperator = null;
                // A custom separator replaces every dot in the full item name, including those
                // inside the prefixes.
                if (m_device_description.BranchSeparator != null && m_device_description.BranchSeparator.Length > 0
                    && m_device_description.BranchSeparator != ".")
                {
                    replace_seperator = m_device_description.BranchSeparator;
                }

                //
                // Sorting devices
                //
                List<ExtendedDescription> ExtDesciptions = new List<ExtendedDescription>();
                foreach (VariableDescription description in device_variables)
                {
                    // Example: device prefix "Dev", description prefix "Grp" and name "X" give
                    // "Dev.Grp.X"; an empty description prefix gives "Dev.X", and separator "/"
                    // turns "Dev.Grp.X" into "Dev/Grp/X".
                    var name_prefix = string.IsNullOrEmpty(description.NamePrefix) ? "" : ".";

                    var itemName = m_device_description.NamePrefix + name_prefix + description.NamePrefix + "." + description.Name;

                    if (replace_seperator != null)
                        itemName = itemName.Replace(".", replace_seperator);

                    ExtDesciptions.Add(new ExtendedDescription(itemName, description));

                }
                // Sorting before ids are assigned makes item ids follow the comparer's order.
                ExtDesciptions.Sort(new ExtendedDescriptionComparer());

                foreach (var extDescription in ExtDesciptions)
                {

                    // Items start with BAD quality and an old timestamp until the first value
                    // arrives.
                    GenericServer.AddItem(id, extDescription.ItemName, (int)OPCAccess.READWRITEABLE, null, (short)OPCQuality.BAD, DateTime.Parse("1.1.1970"), 500);


                    ExtendedVariableDescription ext_desciption = new ExtendedVariableDescription(this, extDescription.Description);
                    opc_id_extended_description_mapping.Add(id, ext_desciption);
                    m_ExtendedGuidToItemIdMapping.Add(ext_desciption.ExtGUID, id);

                    guids.Add(extDescription.Description.GUID);


                    ext_guid_var_image_owner_refresher_mapping.Add(new ExtendedGUID(m_runtime_index, extDescription.Description.GUID), this);
                    id++;


                    if (extDescription.Description.VariableType == VariableType.TPGMessage && m_device_description.ExportShortTpg)
                    {
                        // The short item gets a 112-element UInt16 array with GOOD quality and
                        // shares the main item's extended description, tagged as a TPGShort
                        // special tag.
                        GenericServer.AddItem(id, extDescription.ItemName + "_short", (int)OPCAccess.READWRITEABLE, new UInt16[112], (short)OPCQuality.GOOD, DateTime.Now, 1000);

                        opc_id_extended_description_mapping.Add(id, ext_desciption);
                        opc_id_special_tags_mapping.Add(id, SpecialTags.TPGShort);

                        m_ExtendedGuidToShortTpgItemIdMapping.Add(ext_desciption.ExtGUID, id);

                        id++;
                    }
                }

                // GUID order matches the sorted item order, and it sets the windows used by
                // partial reads.
                m_current_guids = new Guid[guids.Count];
                guids.CopyTo(m_current_guids);

                // Variables loaded from file get no initial read; their values arrive from the
                // polling thread.
                if (!loaded_from_file)
                    RetrieveValuesFromDevice(true);

                // Counts cover the whole passed tables, including any entries already in them
                // before this call.
                MyTraceWriteLine(true, String.Format("Added {0} items and {1} special tags", opc_id_extended_description_mapping.Count, opc_id_special_tags_mapping.Count));

                StartUpdating(m_device_description.Host);
            }
        }

        #endregion // Variable properties

        
        #region Helpers

        /// <summary>
        /// Each line carries a local timestamp and a tab, and is flushed at once.
        /// </summary>
        public static void MyTraceWriteLine(bool date, string message)
        {
            Trace.WriteLine($"{DateTime.Now:G}\t{message}");
            Trace.Flush();
        }
        #endregion // Helpers

        #region Block setVariables

        /// <summary>
        /// When no connection can be made, the images go to StoreUnsettableVariables instead;
        /// socket errors are swallowed, other exceptions reach the caller.
        /// </summary>
        public void SetVariables(VariableImageList var_images)
        {
            try
            {
                if(CheckConnection())
                    m_device_access.AlvoTixDataStorage.SetVariables(var_images, m_socket_client.ConnectedVersion);
                else
                    m_device_access.StoreUnsettableVariables(var_images);
            }
            catch(SocketClientException)
            {
                // do nothing
            }
        }

        #endregion // Block setVariables

        #region Implement IDisposable.
        public void Close()
        {
            ((IDisposable)this).Dispose ();
            // Suppressed because Dispose has already run for this instance.
            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose()
        {
            m_running = false;

            if (m_sucessfully_started)
            {
                // Waits up to 30 seconds for Execute to finish; the socket is closed only if a
                // thread was started.
                m_updater_stopped.WaitOne(30000, true);
                m_socket_client.Close();
            }
            m_sucessfully_started = false;
        }
        #endregion // Implement IDisposable

        #region other

        /// <summary>
        /// Returns a copy taken under the lock; with resetList, copy and clear happen under the
        /// same lock, so no id queued in between is lost.
        /// </summary>
        internal ICollection GetChangedValuesIds(bool resetList)
        {
            int[] result = null;

            lock(m_ChangedValuesLock)
            {
                result = new int[m_ChangedValues.Count];
                m_ChangedValues.CopyTo(result);

                if(resetList)
                    m_ChangedValues.Clear();
            }

            return result;
        }

        #endregion // other
    }
}
