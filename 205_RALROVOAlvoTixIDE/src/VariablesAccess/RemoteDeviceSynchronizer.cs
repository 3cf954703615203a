/*
 * Keeps an IDE project's variables and a runtime status snapshot in step with a remote device over
 * one socket connection. The constructor starts a background thread that, once the socket reports
 * a connection, polls the run mode and statistics about once a second. StartSynchronization starts
 * a second thread that reads priority variables and rotating chunks of other variables into the
 * project's evaluation variables. Foreground calls such as run, stop, writes and file manager
 * commands raise a shared request counter, and both background loops wait while it is above zero.
 * All device traffic is serialized through one communication lock.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Collections;

using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD.Platforms;
using RALROVO.EvaluationEngine.FBD.Variables;

using RALROVO.AlvoTix.IDE.Projects;

using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
    // Class that encapsulate the connection we have with the device
    // It manages the variable synchronization and allows us to manage it
    internal class RemoteDeviceSynchronizer : IDisposable
    {
        /// <summary>
        /// Serializes every call made through m_device_access, so background polling and foreground
        /// requests never use the connection at the same time.
        /// </summary>
        private object m_communication_lock = new object();
        /// <summary>
        /// Guards m_runtime_info. It is taken inside the communication lock only for the short
        /// copy, so RunMode and BasicStatistics do not wait for a network round trip.
        /// </summary>
        private object m_runtime_info_access_lock = new object();
        private object m_write_request_count_lock = new object();

        /// <summary>
        /// Supplies the GUIDs read on every update cycle. It is cleared when the update thread
        /// starts.
        /// </summary>
        private PriorityRefresh m_priority_refresh = null;

        /// <summary>
        /// While false, the update loop only sleeps in 1 s steps and sends no reads.
        /// </summary>
        private volatile bool m_do_data_retrieval = false;
        private SocketClient m_socket_client = null;
        private DeviceAccess m_device_access = null;
        private PLCProject m_project = null;
        private Thread m_update_thread = null;
        /// <summary>
        /// Signalled by the update thread when its loop ends. StopSynchronization waits on it.
        /// </summary>
        private AutoResetEvent m_synchronizer_stopped = null;
        private AutoResetEvent m_info_retrieval_stopped = null;

        /// <summary>
        /// Latest run mode and statistics copied by the info thread. It is read under
        /// m_runtime_info_access_lock.
        /// </summary>
        private RuntimeInfo m_runtime_info;
        private Thread m_info_retrieval_thread = null;

        private int m_write_request_count = 0;		// Indicates if somebody is writing data to device - thus we can't read - error in communication

        /// <summary>
        /// Keeps the update loop running. The loop's finally block also clears it, so
        /// StopSynchronization does not wait on a thread that has already ended.
        /// </summary>
        private volatile bool m_update_running = false;
        private volatile bool m_info_running = false;
        private LoginAlgorithm m_login_algorithm = LoginAlgorithm.PlatformLogin;
        private volatile bool m_connection_lost = false;
        /// <summary>
        /// When true, the update loop reads only the priority variables and skips the chunk of
        /// ordinary variables.
        /// </summary>
        private volatile bool m_ForcePriorityMode = false;

        /// <summary>
        /// The update loop compares this with its last value on each cycle and rebuilds its chunk
        /// organization when the selection changes.
        /// </summary>
        private VariableSelection m_VariablesToCommunicate;
        public VariableSelection VariablesToCommunicate
        {
            get { return m_VariablesToCommunicate; }
            set { m_VariablesToCommunicate = value; }
        }

        public RemoteVersion ConnectedVersion
        {
            get
            {
                if (m_socket_client != null)
                    return m_socket_client.ConnectedVersion;

                return RemoteVersion.DontCareRemoteVersion;
            }
        }

        internal bool ConnectionLost
        {
            get { return m_connection_lost; }
        }

        public bool DoDataRetrieval
        {
            get { return m_do_data_retrieval; }
            set { m_do_data_retrieval = value; }
        }

        /// <summary>
        /// Creates the socket client but does not connect. The info thread starts here and idles
        /// until ConnectDevice succeeds.
        /// </summary>
        public RemoteDeviceSynchronizer(PLCProject project, IPlatform platform, 
										LoginAlgorithm login_algorithm, string host, int port)
        {
            m_priority_refresh = new PriorityRefresh(project);

            m_do_data_retrieval = false;
            m_connection_lost = false;
            m_update_running = false;
            m_project = project;
            m_ForcePriorityMode = false;
            m_write_request_count = 0;
            m_VariablesToCommunicate = VariableSelection.None;

            m_login_algorithm = login_algorithm;

            m_synchronizer_stopped = new AutoResetEvent(false);
            m_info_retrieval_stopped = new AutoResetEvent(false);

            m_socket_client = new SocketClient(host, port);

            m_socket_client.ConnectedPlatform = platform;
            
            // Background thread, so it does not keep the process alive. DisconnectDevice ends it
            // through StopInfoRetrieval.
            m_info_retrieval_thread = new Thread(new ThreadStart(ExecuteInfoRetrieval));
            m_info_retrieval_thread.Name = "IDE runtime connection - info retrieval.";
            m_info_retrieval_thread.IsBackground = true;
            m_info_retrieval_thread.Start();
        }

        ~RemoteDeviceSynchronizer()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Copies device values into the project's variables by GUID. A null list is ignored, and
        /// images whose GUID has no matching variable are skipped.
        /// </summary>
        private void RefreshVariables(VariablesStorage variables, VariableImageList values)
        {
            if (values == null)
                return;

            VariableItem variable;
            AlarmStateVariable alarm_state_variable;

			foreach (VariableImage image in values)
			{
				variable = variables[image.GUID];
				if (variable != null)
				{
					// Alarm state variables take their value through ForceValueImage as a 64-bit
					// integer instead of SetValue.
					alarm_state_variable = variable.EngineVariable as AlarmStateVariable;
					if (alarm_state_variable == null)
						variable.EngineVariable.SetValue(image.Value, image.ValueAttrs);
					else
					{
						try
						{
							// A value that cannot be converted to Int64 is dropped without error.
							// CommitValue below still runs for the variable.
							alarm_state_variable.ForceValueImage(Convert.ToInt64(image.Value), image.ValueAttrs);
						}
						catch{}
					};

					// Every matched variable is committed, whichever branch set its value.
					variable.EngineVariable.CommitValue(false, true);
				}
			}
        }

        /// <summary>
        /// Body of the update thread. Each cycle reads the priority items, pauses 10 ms, then,
        /// unless ForcePriorityMode is set, reads the next chunk and pauses
        /// PauseBetweenAcquisition. For example, with a pause of 100 ms, each cycle takes at least
        /// 110 ms plus two round trips.
        /// </summary>
        private void ExecuteUpdate()
        {
            VariablesStorage	variables = m_project.Evaluation.Variables;
            RemoteCommunicationOraganization organization = new RemoteCommunicationOraganization(m_project, m_VariablesToCommunicate);
            VariableSelection last_var_to_communicate = m_VariablesToCommunicate;
            // Clearing at start means priority items registered before a restart are not carried
            // over.
            m_priority_refresh.Clear();

			try
			{
                // The loop also ends when the info thread marks the connection lost, because both
                // threads share m_connection_lost.
                while (m_update_running && (!m_connection_lost))
                {
                    if (m_VariablesToCommunicate != last_var_to_communicate)	// Variable communication selection was changed -> reinitialize protocol organization
                        organization = new RemoteCommunicationOraganization(m_project, m_VariablesToCommunicate);

                    last_var_to_communicate = m_VariablesToCommunicate;

                    if (!m_do_data_retrieval)	// No need to acquire data
                        System.Threading.Thread.Sleep(1000);
                    else
                    {
                        // Get priority variables - we always have these variables initialized because we are going to want to see
                        // changes of the editor variables and also changes of the plugged remote IO 
						GetAndRefreshValues(variables, m_priority_refresh.GetPriorityItems(true));
                        System.Threading.Thread.Sleep(10);
                        if (!m_ForcePriorityMode)
                        {
							GetAndRefreshValues(variables, organization.GetNextChunk());
                            System.Threading.Thread.Sleep(m_project.PauseBetweenAcquisition);
                        }
                    }
                }
			}
			catch
			{
                m_connection_lost = true;
			}
			finally
			{
                // Cleared before the event is set, so a StopSynchronization call made after this
                // point returns at once.
                m_update_running = false;
				m_synchronizer_stopped.Set();
			}
        }

        /// <summary>
        /// Reads the listed GUIDs and applies them. Null or empty arrays cause no device traffic.
        /// </summary>
        private void GetAndRefreshValues(VariablesStorage variables, Guid[] priority_variables_to_read)
        {
            if ((priority_variables_to_read == null) || (priority_variables_to_read.Length <= 0))
                return;

            VariableImageList priority_variable_list = null;

            // Polls every 500 ms while any foreground request is in progress, so background reads
            // never queue ahead of user operations.
            while (WriteRequestCount > 0)
                Thread.Sleep(500);

            lock (m_communication_lock)
                priority_variable_list = m_device_access.AlvoTixDataStorage.GetVariablesByGUIDs(priority_variables_to_read);

            RefreshVariables(variables, priority_variable_list);
        }

        /// <summary>
        /// Body of the info thread, started by the constructor. Until the socket reports a
        /// connection it only sleeps, which is why m_device_access is not needed before
        /// ConnectDevice.
        /// </summary>
        private void ExecuteInfoRetrieval()
        {
            m_info_running = true;

			try
			{
                while (m_info_running && (!m_connection_lost))
                {
                    if (m_socket_client.Connected)
                    {
                        while (WriteRequestCount > 0)
                            Thread.Sleep(500);

                        DeviceRunMode current_run_mode;
                        BasicDeviceStatistics device_stats;

                        // Both values are read under one communication lock and stored together,
                        // so RunMode and BasicStatistics come from the same poll.
                        lock (m_communication_lock)
                        {
                            current_run_mode = m_device_access.AlvoTixDeviceConfiguration.RunMode;
                            device_stats = m_device_access.AlvoTixStatistics.BasicStatistics;

                            lock (m_runtime_info_access_lock)
                            {
                                m_runtime_info.DeviceMode = current_run_mode;
                                m_runtime_info.DeviceStats = device_stats;
                            }
                        }
                    }

                    System.Threading.Thread.Sleep(1000);		// Get info every seconds

                }
			}
			catch
			{
                // Clearing m_info_running here means StopInfoRetrieval later does not wait on the
                // event for a thread that has already exited.
                m_connection_lost = true;
                m_info_running = false;
			}
			finally
			{
				m_info_retrieval_stopped.Set();
			}
        }

        public PriorityRefresh PriorityRefresher
        {
            get { return m_priority_refresh; }
        }

        public void ConnectDevice()
        {
            // DeviceAccess is created before Connect because the info thread uses it as soon as
            // the socket reports a connection.
            m_device_access = new DeviceAccess(m_socket_client);
            m_socket_client.Connect(true);
        }

        /// <summary>
        /// Starts a new update thread each call. Call StopSynchronization first when restarting,
        /// otherwise two loops would share the same state.
        /// </summary>
        public void StartSynchronization()
        {
            // Retrieval starts disabled, so the new thread idles until DoDataRetrieval is set to
            // true.
            m_do_data_retrieval = false;
            m_update_running = true;

            m_update_thread = new System.Threading.Thread(new System.Threading.ThreadStart(ExecuteUpdate));
            m_update_thread.Name = "Variables synchronizer thread.";
            m_update_thread.IsBackground = true;
            m_update_thread.Start();
        }

        /// <summary>
        /// Both loops are stopped and awaited before Dispose closes the events they signal in their
        /// finally blocks.
        /// </summary>
        public void DisconnectDevice()
        {
            StopInfoRetrieval();
            StopSynchronization();
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Blocks the caller until the update thread has left its loop, which can take up to one
        /// sleep period, such as the 1 s idle wait.
        /// </summary>
        public void StopSynchronization()
        {
            if (m_update_running)
            {
                m_update_running = false;
                m_synchronizer_stopped.WaitOne();
            }
        }

        private void StopInfoRetrieval()
        {
            if (m_info_running)
            {
                m_info_running = false;
                m_info_retrieval_stopped.WaitOne();
            }
        }

        /// <summary>
        /// Takes only the communication lock without raising the request counter, so background
        /// polls may still run between calls.
        /// </summary>
        public LoginResult Login(string name, string password) 
        {
            LoginResult	result;

            lock (m_communication_lock)
                result = m_device_access.AlvoTixDeviceConfiguration.Login(m_login_algorithm, name, password);

            return result;
        }

        /// <summary>
        /// Raises the request counter for the duration of the call, and the finally block lowers it
        /// even if the device call throws.
        /// </summary>
        public void RunRemoteProgram(DeviceRunMode run_mode) 
        {
			try
			{
                AddWriteRequest();
                RunStartError[] errs;

                lock (m_communication_lock)
                {
                    errs = m_device_access.AlvoTixDeviceConfiguration.Run(true, run_mode);
                    // Errors are shown while the communication lock is still held, so the display
                    // completes before another device call can start.
                    MainForm.ShowRunStartErrors(errs, "Following errors occurred on the remote device on program start:\r\n\r\n");
                }
			}
			finally
			{
                DeleteWriteRequest();
			}
        }

        public void StopRemoteProgram() 
        {
			try
			{
                AddWriteRequest();

                lock (m_communication_lock)
                    m_device_access.AlvoTixDeviceConfiguration.Stop(null, true);
			}
			finally
			{
                DeleteWriteRequest();
			}
        }

        public void SetVariables(VariableImageList variables) 
        {
			try
			{
                AddWriteRequest();

                lock (m_communication_lock)
                    m_device_access.AlvoTixDataStorage.SetVariables(variables, ConnectedVersion);
			}
			finally
			{
                DeleteWriteRequest();
			}
        }

        /// <summary>
        /// Sends all local values to the device, or reads them all from the device, for variables
        /// whose origin is one of the listed device-side kinds and whose system type is Regular.
        /// Returns the number of variables selected, even if that is zero, and -1 is never returned
        /// because both branches overwrite it.
        /// </summary>
        public int SendOrReceiveValues(bool send) 
        {
            int number_of_transferred_variables = -1;

            VariablesStorage variables = m_project.Evaluation.Variables;
            ArrayList variables_to_read = new ArrayList();

            VariableImageList	variables_to_send = new VariableImageList();

            VariableItem vi;

            foreach (DictionaryEntry de in variables)
			{
				vi = de.Value as VariableItem;
                
                // Only nonsystem variables
                
                if (vi == null)
                    continue;
				if (vi.EngineVariable == null)
					continue;
            
                // Only the listed origins are kept. Any other origin skips the variable.
                switch (vi.VariableOrigin)
                {
                    case VariableOrigin.AlvoTixVariable:
                    case VariableOrigin.InputOutputModuleVariable:
                    case VariableOrigin.AlvoTixRemoteVariable:
                    case VariableOrigin.RemoteInputOutputModuleVariable:
                    case VariableOrigin.RemoteAlvoTixRemoteVariable:        // All non - global remote variables
                        break;
                    default:
                        continue;
                }
   
                // System variables are excluded whether sending or reading.
                switch (vi.EngineVariable.SystemType) 
                {
                    case SystemVariableType.Regular:        // Nonsystem variables only

                        if (send)
                            variables_to_send.AddVariable(new VariableImage(vi.EngineVariable));
                        else
                            variables_to_read.Add(vi.AccessGUID);
                        break;
                    default:
                        break;
                }
			}

            // With no qualifying variables, no device call is made and 0 is returned.
            if (send)
            {
                if (variables_to_send.Count > 0)
                {
                    try
                    {
                        AddWriteRequest();

                        lock (m_communication_lock)
                            m_device_access.AlvoTixDataStorage.SetVariables(variables_to_send, ConnectedVersion);
                    }
                    finally
                    {
                        DeleteWriteRequest();
                    }
                }

                number_of_transferred_variables = variables_to_send.Count;
            }
            else
            {
                VariableImageList variables_to_assign_to_IDE = null;

                if (variables_to_read.Count > 0)
                {
                    try
                    {
                        // Bulk reads also raise the request counter, so the background loops pause
                        // during the transfer.
                        AddWriteRequest();

                        lock (m_communication_lock)
                            variables_to_assign_to_IDE = m_device_access.AlvoTixDataStorage.GetVariablesByGUIDs(variables_to_read.ToArray(typeof(Guid)) as Guid[]);
                    }
                    finally
                    {
                        DeleteWriteRequest();
                    }

                    // Values read from the device are applied through the same path as background
                    // polling, so alarm state variables get the same handling.
                    RefreshVariables(m_project.Evaluation.Variables, variables_to_assign_to_IDE);
                }

                number_of_transferred_variables = variables_to_read.Count;
            }


            return number_of_transferred_variables;
        }

        public DeviceRunMode RunMode
        {
            get
            {
                DeviceRunMode m_current_mode;

                lock (m_runtime_info_access_lock)
                    m_current_mode = m_runtime_info.DeviceMode;

                return m_current_mode;
            }
        }

        public BasicDeviceStatistics BasicStatistics
        {
            get
            {
            	BasicDeviceStatistics info;
				lock (m_runtime_info_access_lock)
					info = m_runtime_info.DeviceStats;

				return info;
            }
        }

        /// <summary>
        /// Returns the default DeviceEnvironment when the file manager command yields null. The
        /// counter is raised here and again inside ExecuteFileManagerCommand, for example 0 to 1 to
        /// 2 and then back to 0.
        /// </summary>
        public DeviceEnvironment DeviceEnvironment
        {
            get
            {
				try
				{
                    AddWriteRequest();

                    FileManagerCommand fman_command = new FileManagerCommand(FileManagerCommandType.GetDeviceEnvironment);
                    FileManagerCommandResult command_result = ExecuteFileManagerCommand(null, fman_command);
                    if (command_result != null)
                        return command_result.DeviceEnvironment;
				}
				finally
				{
                    DeleteWriteRequest();
				}

                return default(DeviceEnvironment);
            }
        }

        /// <summary>
        /// The return value is read inside the lock, and the finally block still lowers the counter
        /// once the getter returns.
        /// </summary>
        public ProjectProperties Properties
        {
            get
            {
				try
				{
                    AddWriteRequest();

                    lock (m_communication_lock)
                        return m_device_access.AlvoTixDeviceConfiguration.Properties;
				}
				finally
				{
                    DeleteWriteRequest();
				}
            }
        }

        public void SetEverythingToAutomat()
        {
			try
			{
                AddWriteRequest();

                lock (m_communication_lock)
                    m_device_access.AlvoTixDataStorage.SetEverythingToAutomat();
			}
			finally
			{
                DeleteWriteRequest();
			}
        }

        public bool ForcePriorityMode
        {
            get { return m_ForcePriorityMode; }
            set { m_ForcePriorityMode = value; }
        }

        public RALROVO.AlvoTix.DataAccess.LicenseInfo LicensingInfo
        {
            get 
            {
                RALROVO.AlvoTix.DataAccess.LicenseInfo	license_info;

				try
				{
                    AddWriteRequest();

                    lock (m_communication_lock)
                        license_info = m_device_access.AlvoTixDeviceConfiguration.LicensingInfo;
				}
				finally
				{
                    DeleteWriteRequest();
				}

                return license_info;
            }
        }

        /// <summary>
        /// Both reading and setting the device clock raise the request counter and hold the
        /// communication lock.
        /// </summary>
        public DateTime RTC
        {
            get
            {
                DateTime rtc_value;

				try
				{
                    AddWriteRequest();

                    lock (m_communication_lock)
                        rtc_value = m_device_access.AlvoTixDeviceConfiguration.RTC;
				}
				finally
				{
                    DeleteWriteRequest();
				}

                return rtc_value;
            }
            set
            {
                try
                {
                    AddWriteRequest();

                    lock (m_communication_lock)
                        m_device_access.AlvoTixDeviceConfiguration.RTC = value;
                }
                finally
                {
                    DeleteWriteRequest();
                }
            }
        }

        /// <summary>
        /// The cancel delegate is passed to the device call together with the command. The
        /// communication lock is held for the whole command, so background polling is blocked until
        /// the command finishes.
        /// </summary>
        public FileManagerCommandResult ExecuteFileManagerCommand(CancelFileTransferDelegate cancel_file_transfer, FileManagerCommand command)
        {
            FileManagerCommandResult command_result;

            try
            {
                AddWriteRequest();

                lock (m_communication_lock)
                    command_result = m_device_access.AlvoTixDeviceConfiguration.ExecuteFileManagerCommand(
                                                    command,
                                                    cancel_file_transfer
                                                );

            }
            finally
            {
                DeleteWriteRequest();
            }

            return command_result;
        }

        #region IDisposable Members

        /// <summary>
        /// Closes both stop events and the socket client. DisconnectDevice stops both threads
        /// before calling it, so neither thread signals a closed event.
        /// </summary>
        void IDisposable.Dispose()
        {
            m_info_retrieval_stopped.Close();
            m_synchronizer_stopped.Close();


            m_socket_client.Close();
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Each call must be paired with DeleteWriteRequest in a finally block. Otherwise the
        /// counter stays raised and both background loops wait forever.
        /// </summary>
        private void AddWriteRequest()
        {
            lock (m_write_request_count_lock)
                m_write_request_count++;
        }

        private void DeleteWriteRequest()
        {
            lock (m_write_request_count_lock)
            {
                // Never lets the counter drop below zero, so an extra Delete cannot leave a
                // negative count.
                if (m_write_request_count > 0)
                    m_write_request_count--;
            }
        }

        /// <summary>
        /// Read under the counter lock by both background loops before each device call.
        /// </summary>
        private int WriteRequestCount
        {
            get
            {
                int current_count;

                lock (m_write_request_count_lock)
                    current_count = m_write_request_count;

                return current_count;
            }
        }
    }
}
