/*
 * Keeps one software PLC instance: it owns the device configuration, the variable store, the
 * runtime statistics and an optional TCP listener that lets clients reach the device. Both
 * constructors build the statistics and configuration first and then run CommonInitialization,
 * which creates the DataStore from the configuration's evaluation settings and wires the
 * logger-control variables to the event logger. The event logger is a single static field shared
 * by every instance, so the static EventLog property and the instance EventLogger property read
 * and write the same logger. Close stops the configuration, then the listener, and writes the
 * final log line last.
 */
using System;

using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.Engine.Shared;
using static RALROVO.AlvoTix.Engine.Shared.Auxiliary;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.AlvoTix.Engine
{
    /// <summary>
    /// This class implements the software PLC functionality.
    /// </summary>
    public class AlvoTixDevice : System.MarshalByRefObject, RALROVO.AlvoTix.DataAccess.IAlvoTixDevice
    {
        #region Event logger

        /// <summary>
        /// Static and volatile, so one logger serves all devices and all threads; a null value
        /// silently turns off every logging path in this class.
        /// </summary>
        private static volatile RALROVO.AlvoTix.Engine.Shared.IEventLogger m_event_logger = null;
        public static RALROVO.AlvoTix.Engine.Shared.IEventLogger EventLog
        {
            get
            {
                return m_event_logger;
            }
            set
            {
                m_event_logger = value;
            }
        }
        /// <summary>
        /// Does nothing while no logger is set; when flush_to_disk is true, the buffered line is
        /// written to disk right away instead of waiting for a later flush.
        /// </summary>
        public static void WriteLogLine(string message, bool flush_to_disk)
        {
            if (m_event_logger != null)
            {
                m_event_logger.WriteLineToBuffer(message);

                if (flush_to_disk == true)
                {
                    m_event_logger.FlushToDisk();
                }
            }
        }
        #endregion

        #region Private variables

        /// <summary>
        /// Stays null when the device is built with server sockets disabled; CloseSocketListener
        /// relies on that null check.
        /// </summary>
        private RALROVO.AlvoTix.DataAccess.Server.Listener m_socket_listener;

        /// <summary>
        /// Variable storage: create an instance of the DataStore class and copy the
        /// device configuration calculations list to it.
        /// </summary>
        private DataStore m_data_store;

        private DeviceConfiguration m_device_configuration;

        private DeviceStatistics m_device_statistics;
        #endregion

        #region Implementation of IAlvoTixDevice

        /// <summary>
        /// Event logger property. If the setter sets this property to null, the event logging stops.
        /// </summary>
        public RALROVO.AlvoTix.Engine.Shared.IEventLogger EventLogger
        {
            // Writes the same static field as EventLog, so assigning it on one device changes
            // logging for every device.
            get { return m_event_logger; }
            set { m_event_logger = value; }
        }
        /// <summary>
        /// Needs m_device_configuration to be set already, because the DataStore is built from its
        /// PLCSettings.Evaluation and the host type is written into it.
        /// </summary>
        private void CommonInitialization(bool enable_server_sockets, int port, HostType host_type)
        {
            m_data_store = new DataStore(m_device_configuration.PLCSettings.Evaluation, this);

            #region Register device type with platform layer

            m_device_configuration.Host = host_type;

            #endregion

            // Allow clients to connect to the device
            if (enable_server_sockets == true)
            {
                // The listener gets this device through its IAlvoTixDevice interface, so connected
                // clients only see the interface members.
                m_socket_listener = new Listener(port, (IAlvoTixDevice)this);
            }

            // Allow configuration of the event logger
            // It is possible to configure the logging by adding new variables to LocalIO
            try
            {
                (m_data_store.VariablesStore[VariablesStorage.LOGGER_ENABLE].EngineVariable as IVariable).OnVariableValueChanged += 
                    new VariableValueChangedDelegate (LoggerVariable_OnVariableValueChanged);
                (m_data_store.VariablesStore[VariablesStorage.LOGGER_LOGFACILITIES].EngineVariable as IVariable).OnVariableValueChanged +=
                    new VariableValueChangedDelegate(LoggerVariable_OnVariableValueChanged);
                (m_data_store.VariablesStore[VariablesStorage.LOGGER_LOGLEVEL].EngineVariable as IVariable).OnVariableValueChanged +=
                    new VariableValueChangedDelegate(LoggerVariable_OnVariableValueChanged);

                // Applies the current logger variable values once at startup, because the
                // subscriptions above only react to later changes. If any variable is missing or
                // of another type, the exception is swallowed, and the subscriptions made before
                // the failing line stay in place.
                LoggerVariable_OnVariableValueChanged(null);
            }
            catch { }
        }
        /// <summary>
        /// Reads all three logger variables and applies them together, so the same handler can
        /// serve any one of them changing; nothing happens until all three cast to the expected
        /// types.
        /// </summary>
        void LoggerVariable_OnVariableValueChanged(IVariable variable)
        {
            try
            {
                if (m_event_logger != null)
                {
                    BoolVariable logger_enable = m_data_store.VariablesStore[VariablesStorage.LOGGER_ENABLE].EngineVariable as BoolVariable;
                    Int64Variable logger_loglevel = m_data_store.VariablesStore[VariablesStorage.LOGGER_LOGLEVEL].EngineVariable as Int64Variable;
                    Int64Variable logger_logfacilities = m_data_store.VariablesStore[VariablesStorage.LOGGER_LOGFACILITIES].EngineVariable as Int64Variable;

                    // Check null
                    if (logger_enable != null && logger_loglevel != null && logger_logfacilities != null)
                    {
                        // Log level 9 (LogLevel9) is the max log level -> ignore other logic values
                        int new_log_level = (int)((IVariable)logger_loglevel).GetInt64Value();
                        // A configured level above LogLevel9 is written back into the variable as
                        // LogLevel9, so a value such as 12 is reset to the maximum in the store.
                        if (new_log_level > (int)LogLevel.LogLevel9)
                        {
                            ((IVariable)logger_loglevel).SetInt64Value((long)LogLevel.LogLevel9, ValueAttributes.NowAndGood);
                        }

                        // Log facilities
                        long new_log_facilities = ((IVariable)logger_logfacilities).GetInt64Value();
                        // Facilities are applied even when logging is disabled, so they are
                        // already in place when the enable variable turns true again.
                        m_event_logger.LogFacilities = new_log_facilities;

                        // Disable the logger, if the corresponding variable is false (i.e. value == 0)
                        m_event_logger.LogLevel = ((IVariable)logger_enable).GetBoolValue() == true ? new_log_level : (int)LogLevel.NoLogging;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Used for normal operation: the TCP port comes from the configuration reader, and
        /// settings_loaded reports whether LoadSettings succeeded.
        /// </summary>
        public AlvoTixDevice(LicenseInfo license_info, bool enable_server_sockets,
            bool load_settings, HostType host_type, out bool settings_loaded)
        {
            settings_loaded = false;

            m_device_statistics = new DeviceStatistics();
            m_device_configuration = new DeviceConfiguration(license_info, this, m_device_statistics, System.Guid.Empty, System.Guid.Empty);

            // XmlConvert.ToInt32 throws if DATA_ACCESS_TCP_PORT is missing or not an integer, and
            // this call is outside any try, so construction fails in that case.
            CommonInitialization(enable_server_sockets, System.Xml.XmlConvert.ToInt32(m_device_configuration.AlvoTixConfigurationReader["DATA_ACCESS_TCP_PORT"]), host_type);

            // configuration must be loaded as last here
            try
            {
                // Any exception from LoadSettings is swallowed, and settings_loaded then keeps its
                // initial false.
                if (load_settings == true) settings_loaded = m_device_configuration.LoadSettings(); // for normal operations
            }
            catch { }
        }
        /// <summary>
        /// Builds the device from an AlvoTixSettings object that the caller supplies, so no
        /// settings are loaded from disk, and anonymous login is set before initialization.
        /// </summary>
        public AlvoTixDevice(LicenseInfo license_info, AlvoTixSettings settings,
            bool enable_server_sockets, bool anonymous_login, HostType host_type)
        {
            m_device_statistics = new DeviceStatistics();
            m_device_configuration = new DeviceConfiguration(license_info, this, settings, m_device_statistics);
            m_device_configuration.AnonymousLogin = anonymous_login;

            // The listener port is fixed to 12345 here instead of being read from the
            // configuration.
            CommonInitialization(enable_server_sockets, 12345, host_type);
        }
        /// <summary>
        /// Query the device configuration whether or not the device was configured for automatic starting after start.
        /// </summary>
        public bool RunAfterStartup
        {
            get
            {
                if (m_device_configuration != null)
                {
                    try
                    {
                        // XmlConvert accepts only "true", "false", "1" or "0"; a missing key, any
                        // other text or a null configuration all give false.
                        return System.Xml.XmlConvert.ToBoolean(m_device_configuration.AlvoTixConfigurationReader["RUN_AFTER_STARTUP"]);
                    }
                    catch { }
                }

                return false;
            }
        }
        public void Close()
        {
            this.Close(true);
        }
        /// <summary>
        /// Order matters: the engine is stopped first, so nothing is evaluated while clients are
        /// being dropped, and the logger is flushed last so the closing line reaches disk.
        /// </summary>
        public void Close(bool save_data)
        {
            m_device_configuration.Stop(null, save_data);
            this.CloseSocketListener();

            // At last stop the logger and write the last log lines
            if (m_event_logger != null)
            {
                m_event_logger.WriteLineToBuffer("Device stopped/closed");
                m_event_logger.FlushToDisk();
            }
        }
        /// <summary>
        /// Only stops the configuration and reports through the callback; the socket listener stays
        /// open and nothing is flushed.
        /// </summary>
        public void Close(RALROVO.AlvoTix.DataAccess.AlvoTixEngineStoppedDelegate engine_stopped)
        {
            m_device_configuration.Stop(engine_stopped);
        }
        public void CloseSocketListener()
        {
            if (m_socket_listener != null)
            {
                this.m_socket_listener.Close();
                // Blocks until the listener signals that it has stopped; clearing the field
                // afterwards makes repeated calls do nothing.
                this.m_socket_listener.ListenerStoppedEvent.WaitOne();
                this.m_socket_listener = null;
            }
        }

        internal DataStore InternalDataStore
        {
            get
            {
                return this.m_data_store;
            }
        }

        #endregion

        #region IAlvoTixDevice Members

        public RALROVO.AlvoTix.DataAccess.IAlvoTixDeviceConfiguration AlvoTixDeviceConfiguration
        {
            get { return this.m_device_configuration as RALROVO.AlvoTix.DataAccess.IAlvoTixDeviceConfiguration; }
        }

        public RALROVO.AlvoTix.DataAccess.IAlvoTixDataStorage AlvoTixDataStorage
        {
            get { return this.m_data_store as RALROVO.AlvoTix.DataAccess.IAlvoTixDataStorage; }
        }

        public RALROVO.AlvoTix.DataAccess.IAlvoTixStatistics AlvoTixStatistics
        {
            get { return this.m_device_statistics as RALROVO.AlvoTix.DataAccess.IAlvoTixStatistics; }
        }

        #endregion
    }
}
