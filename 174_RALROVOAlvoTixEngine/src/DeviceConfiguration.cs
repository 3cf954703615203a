/*
 * Configures and runs the AlvoTix device engine: it reads alvotix.config (writing a default one if
 * absent), checks remote logins and runs the project cycle on a background thread. Run loads and
 * checks the program, starts communication updaters when RunRT is set, and launches Execute.
 * Execute may start proxy, TorsaRix and alarm server services, then loops: read channel values
 * into engine variables, set clock variables, evaluate, and write changed values back. Stop raises
 * the stop-handshake variables, clears RunRequired, and either waits on m_device_stopped or lets
 * the engine thread call a callback. RunMode and RunRequired share one lock with the engine
 * thread, and save requests are deadlines that each cycle polls.
 */
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.IO;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Drivers;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Configuration;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.AlvoTix.Engine.Shared.Configuration;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.JalmeDor.SCADA.Runtime.ClientUpdater;
using VariableAccess = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess;

namespace RALROVO.AlvoTix.Engine
{
  /// <summary>
  /// Derives from MarshalByRefObject, so callers in another application domain reach this one
  /// instance through a proxy rather than a copy.
  /// </summary>
  public class DeviceConfiguration : MarshalByRefObject,IAlvoTixDeviceConfiguration
  {
    /// <summary>
    /// The four version parts form the RemoteVersion returned by every login except the by-name
    /// call with LoginAlgorithm.None, which reports DontCareRemoteVersion.
    /// </summary>
    internal const int RUNTIME_VERSION_MAIN = 0;
    internal const int RUNTIME_VERSION_MAJOR = 7;
    internal const int RUNTIME_VERSION_MINOR = 0;
    internal const int RUNTIME_VERSION_SUBMINOR = 0;

    /// <summary>
    /// Pending-save state, guarded by m_save_request_lock. The flag says a save is owed, and
    /// m_next_time_for_save is the earliest UTC moment it may run. The engine loop polls it once
    /// per cycle.
    /// </summary>
    private bool m_save_request = false;
    /// <summary>
    /// Used by the parameterless SetSaveRequest. The file-based constructor overrides it from
    /// SAVE_REQUEST_DELAY, given in seconds; for example, 1800 gives 30 minutes.
    /// </summary>
    private TimeSpan m_default_save_request_delay = TimeSpan.FromMinutes(30);
    private object m_save_request_lock = new object();
    private DateTime m_next_time_for_save = DateTime.UtcNow;

    /// <summary>
    /// Drops any pending save without saving. The engine loop calls it just before its first cycle,
    /// so requests raised during startup do not fire at once.
    /// </summary>
    private void ResetSaveRequest()
    {
      lock(m_save_request_lock)
      {
        m_save_request = false;
      }
    }

    /// <summary>
    /// Schedules a save no later than now plus save_delay, and a new request can only bring the
    /// deadline forward. With a save pending at now+30 min, a call with 5 min moves it to now+5
    /// min; a later call with 60 min leaves now+5 min in place. The evaluation setting
    /// NoSaveRequest turns every request into a no-op.
    /// </summary>
    internal void SetSaveRequest(TimeSpan save_delay)
    {
      if(m_alvotix_settings.Evaluation.NoSaveRequest)
      {
        return;
      }

      lock(m_save_request_lock)
      {
        DateTime save_time = DateTime.UtcNow + save_delay;
        
        // Either nothing is pending yet, or the new deadline is sooner than the pending one.
        if(!m_save_request || m_next_time_for_save > save_time)
        {
          m_next_time_for_save = save_time;
          m_save_request = true;
          Trace.WriteLine("4Set save request, changing wanted_time = " + m_next_time_for_save.ToLongTimeString(), "Runtime");
        }
        else
        {
          Trace.WriteLine("4Set save request, wanted_time = " + m_next_time_for_save.ToLongTimeString(), "Runtime");
        }
      }
    }

    /// <summary>
    /// Handed to the evaluation engine as its SetSaveRequestDelegate at runtime startup, so program
    /// code can request a save with the configured default delay.
    /// </summary>
    internal void SetSaveRequest()
    {
      SetSaveRequest(m_default_save_request_delay);
    }

    /// <summary>
    /// Returns true at most once per request: only when a save is pending and its deadline has
    /// passed. The flag is cleared in the same locked step, so two cycles cannot both act on it.
    /// Before the deadline it returns false and keeps the request.
    /// </summary>
    private bool GetSaveRequestAndIfNeedBeResetRequest()
    {
      lock(m_save_request_lock)
      {
        if(m_save_request)
        {
          if(m_next_time_for_save <= DateTime.UtcNow)
          {
            m_save_request = false;

            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Sleep in ms after each evaluating cycle, set from PERF_EXECUTION_SLEEP.
    /// </summary>
    private int m_execution_sleep = 10;
    /// <summary>
    /// Seconds to wait for fresh device data before the first cycle. Execute replaces any value
    /// outside 1..30 with 5.
    /// </summary>
    private int m_evaluation_startup_timeout = 5;
    /// <summary>
    /// A value of 0 or less turns off the periodic forced write in WriteChangedValues.
    /// </summary>
    private int m_force_writeonly_period = 60; // in seconds
    /// <summary>
    /// Passed unchanged to each ClientUpdater built by UpdaterCreator.
    /// </summary>
    private int m_max_write_variables = -1; // disabled

    /// <summary>
    /// Run sets this true just before the engine thread starts, and Stop sets it false. The loop in
    /// Execute continues while it is true.
    /// </summary>
    private bool m_run_required = false;

    /// <summary>
    /// Shares m_running_lock with RunMode, so the engine thread and callers of Run or Stop see
    /// consistent values.
    /// </summary>
    private bool RunRequired
    {
      get
      {
        lock(m_running_lock)
        {
          return m_run_required;
        }
      }
      set
      {
        lock(m_running_lock)
        {
          m_run_required = value;
        }
      }
    }

    private object m_running_lock = new object();
    /// <summary>
    /// Guards the stop callback both when Stop stores it and when the finally block of Execute
    /// invokes it.
    /// </summary>
    private object m_engine_stop_lock = new object();

    /// <summary>
    /// Called once with this configuration when the engine thread ends. It stays null when Stop
    /// waits synchronously instead.
    /// </summary>
    private AlvoTixEngineStoppedDelegate m_alvotix_engine_stopped = null;
    private AlvoTixEngineStoppedDelegate EngineStopped
    {
      set
      {
        lock(m_engine_stop_lock)
        {
          m_alvotix_engine_stopped = value;
        }
      }
    }

    private AlvoTixDevice m_alvotix_device;
    /// <summary>
    /// Execute's finally block signals this when the engine thread has fully ended. Stop with a
    /// null callback blocks on it, and Run resets it before starting a new thread.
    /// </summary>
    private AutoResetEvent m_device_stopped;

    /// <summary>
    /// Puts both constructors into the same stopped state: no run mode, no host type, named logins
    /// required, and empty updater and variable collections. The RunMode setter runs here before
    /// m_alvotix_settings is assigned, which is why SetRunModeVariable checks the settings for
    /// null.
    /// </summary>
    private void CommonInitialization(LicenseInfo license_info,AlvoTixDevice device, DeviceStatistics device_statistics)
    {
      RunRequired = false;
      RunMode = DeviceRunMode.None;
      m_license_info = license_info;
      m_host_type = HostType.None;
      m_anonymous_login = false;
      m_device_statistics = device_statistics;

      m_data_updaters = new ArrayList();
      m_all_communication_variables = new ArrayList();
      m_comm_var_to_item = new Hashtable();

      m_alvotix_device = device;
			m_device_stopped=new AutoResetEvent(false);
    }

		/// <summary>
		/// Builds the engine from the alvotix.config file beside the executing assembly, creating a
		/// default file first if none exists. The plugin folders Drivers, Channels and FBoxLibrary
		/// are resolved under the calling assembly's directory and handed to their managers. Each
		/// tuning key keeps its field default when missing or empty, and takes the value in its
		/// catch block when it is not a valid integer.
		/// </summary>
		public DeviceConfiguration(LicenseInfo license_info,AlvoTixDevice device,DeviceStatistics statistics,Guid project_guid,Guid platform_guid)
		{
      CommonInitialization(license_info,device,statistics);

      // The directory of the executing assembly's first module decides where alvotix.config is
      // looked for and, if absent, written.
      string config_path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
      config_path=config_path+System.IO.Path.DirectorySeparatorChar+"alvotix.config";
      CheckConfig(config_path);
  		m_alvotix_configuration_reader = new ConfigurationReader(config_path);

      // AlvoTix paths extraction
      string execution_dir_path = System.IO.Path.GetDirectoryName(Assembly.GetCallingAssembly().GetName().CodeBase);
      // CodeBase is a file URI, so the directory still carries the file scheme prefix, and
      // removing the length of "file:/" strips it. On Unix the leading separator goes with it and
      // is added back below to keep the path absolute.
      execution_dir_path = execution_dir_path.Substring("file:/".Length);

      if(System.Environment.OSVersion.Platform == PlatformID.Unix)
      {
       execution_dir_path = System.IO.Path.DirectorySeparatorChar +execution_dir_path;
      }

      string driver_library = execution_dir_path+System.IO.Path.DirectorySeparatorChar+"Drivers"+System.IO.Path.DirectorySeparatorChar;
      string channel_library = execution_dir_path+System.IO.Path.DirectorySeparatorChar+"Channels"+System.IO.Path.DirectorySeparatorChar;
      string function_units_library = execution_dir_path+System.IO.Path.DirectorySeparatorChar+"FBoxLibrary"+System.IO.Path.DirectorySeparatorChar;

      // Various Engine System Variables initialization
      string new_save_request_delay = m_alvotix_configuration_reader["SAVE_REQUEST_DELAY"];
      string new_max_com_penalty = m_alvotix_configuration_reader["MAX_COM_PENALTY"];
      string new_min_com_penalty = m_alvotix_configuration_reader["MIN_COM_PENALTY"];
      string new_performance_base_sleep = m_alvotix_configuration_reader["PERF_EXECUTION_SLEEP"];
      string new_performance_eval_startup_timeout = m_alvotix_configuration_reader["PERF_EVAL_STARTUP_TIMEOUT"];
      string new_writeonly_period = m_alvotix_configuration_reader["WRITEONLY_PERIOD"];
      string new_max_write_variables = m_alvotix_configuration_reader["MAX_WRITE_VARIABLES"];

      // Each manager receives its plugin folder path ending in a separator, for example the
      // execution directory plus Drivers and a trailing separator.
      DriversManager drivers_manager = new DriversManager(driver_library);
      ChannelsManager channels_manager = new ChannelsManager(channel_library);
      RALROVO.EvaluationEngine.FBD.BoxPluginsManipulation funit_manager = new RALROVO.EvaluationEngine.FBD.BoxPluginsManipulation(function_units_library);

      // Setting of the updater's true connection paremeters (based on engine variables values)
      // Time default: 1800s
      try
      {
        // XmlConvert.ToInt32 reads the value as seconds. Text such as "30m" throws, and the catch
        // restores 30 minutes.
        if(new_save_request_delay != null && new_save_request_delay != "")
        {
          m_default_save_request_delay = TimeSpan.FromSeconds(XmlConvert.ToInt32(new_save_request_delay));
        }
      }
      catch
      {
        m_default_save_request_delay = TimeSpan.FromMinutes(30);
      }

      // Time default: 60s
      try
      {
        if(new_max_com_penalty != null && new_max_com_penalty != "")
        {
          // MAX_PENALTY and MIN_PENALTY are static on UpdaterItem, so these values apply to every
          // updater item in the process, not only to this configuration.
          UpdaterItem.MAX_PENALTY = TimeSpan.FromSeconds(XmlConvert.ToInt32(new_max_com_penalty));
        }
      }
      catch
      {
        UpdaterItem.MAX_PENALTY = TimeSpan.FromSeconds(60);
      }

      // Time default: 1s
      try
      {
        if(new_min_com_penalty != null && new_min_com_penalty != "")
        {
          UpdaterItem.MIN_PENALTY = TimeSpan.FromSeconds(XmlConvert.ToInt32(new_min_com_penalty));
        }
      }
      catch
      {
        UpdaterItem.MIN_PENALTY = TimeSpan.FromSeconds(1);
      }

      // Time in [ms] default: 10ms
      try
      {
        if(new_performance_base_sleep != null && new_performance_base_sleep != "")
        {
          m_execution_sleep = XmlConvert.ToInt32(new_performance_base_sleep);
        }
      }
      catch
      {
        // A malformed PERF_EXECUTION_SLEEP leaves the loop sleeping 0 ms after each evaluating
        // cycle.
        m_execution_sleep = 0;
      }

      // Time in [s] default: 5s, Range: 1s-30s
      try
      {
        if(new_performance_eval_startup_timeout != null && new_performance_eval_startup_timeout != "")
        {
          m_evaluation_startup_timeout = XmlConvert.ToInt32(new_performance_eval_startup_timeout);
        }
      }
      catch
      {
        // A malformed value becomes 1 s. A parsed value out of range, such as 45, is later
        // replaced by 5 in Execute.
        m_evaluation_startup_timeout = 1;
      }

      // Time in [s] default: 60s
      try
      {
        if(new_writeonly_period != null && new_writeonly_period != "")
        {
          m_force_writeonly_period = XmlConvert.ToInt32(new_writeonly_period);
        }
      }
      catch
      {
        m_force_writeonly_period = 60;
      }

      // Maximum number of variables to write (-1 for disable)
      try
      {
        if(new_max_write_variables != null && new_max_write_variables != "")
        {
          // Any integer is kept as is; -1 is the value the default config writes for no limit.
          m_max_write_variables = XmlConvert.ToInt32(new_max_write_variables);
        }
      }
      catch
      {
        m_max_write_variables = -1;
      }

      // Bundles the three plugin managers and both GUIDs into the settings object. Every later
      // step reads variables, channels and the project file from that object.
      m_alvotix_settings = new AlvoTixSettings(drivers_manager,channels_manager,funit_manager,project_guid,platform_guid);
		}

    /// <summary>
    /// Writes a default alvotix.config only when no file exists at config_path; an existing file is
    /// never touched. Any failure, such as a directory without write access, is swallowed, and the
    /// caller continues with whatever is at that path. The defaults include the keys this class
    /// reads later, such as SAVE_REQUEST_DELAY, MAX_COM_PENALTY and the proxy, TorsaRix and alarm
    /// server groups.
    /// </summary>
    public static void CheckConfig(string config_path)
    {
      try
      {
        if(!File.Exists(config_path))
        {
          // FileMode.Create with UTF-8 encoding matches the encoding declared in the XML header
          // written next.
          using(StreamWriter sw = new StreamWriter(new FileStream(config_path,FileMode.Create),System.Text.Encoding.UTF8))
          {
            sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sw.WriteLine("<configuration>");

            sw.WriteLine();
            sw.WriteLine("\t<appSettings>");
            sw.WriteLine();
           
            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tNative API access port");
            sw.WriteLine("\t\tAllows other modules to connect to running instance of the AlvoTix");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"DATA_ACCESS_TCP_PORT\" value=\"12345\"/>");
            sw.WriteLine();
            
            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tCOM port that contains HW key.");
            sw.WriteLine("\t\tValue \"0\" will disable the functionality.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"COM_NUM_HW_KEY\" value=\"0\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tIf \"true\", the AlvoTix will run the project immediately after start-up.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"RUN_AFTER_STARTUP\" value=\"true\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAccess user name for connecting to the device.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"USER_NAME\" value=\"admin\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAccess password for connecting to the device.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"PASSWORD\" value=\"CHANGE_ME\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tDefines the delay for writing project file. In seconds.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"SAVE_REQUEST_DELAY\" value=\"1800\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tMaximal time of \"no communication\" with a device that does not respond. In seconds.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"MAX_COM_PENALTY\" value=\"60\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tMinimal time of \"no communication\" with a device that does not respond (set after first error). In seconds.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"MIN_COM_PENALTY\" value=\"1\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tComplete path to the project.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROJECT\" value=\"C:\\unknown\\unknown_project.splcproj\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tSleep time in [ms] between each computational cycle.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"PERF_EXECUTION_SLEEP\" value=\"100\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tTimeout in [s] between the communication startup and the start of the evaluation.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"PERF_EVAL_STARTUP_TIMEOUT\" value=\"5\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tTimeout in [s] between forced write of HW variables with readblock.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"WRITEONLY_PERIOD\" value=\"60\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tMaximum number of variables in one write cycle (-1 for disable).");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"MAX_WRITE_VARIABLES\" value=\"-1\"/>");
            sw.WriteLine();

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tWhether or not to connect to the AlvoTix Proxy service.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"CONNECT_TO_ALVOTIX_PROXY\" value=\"false\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlvoTix Proxy configuration mode (manual/automatic)");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_AUTOMATIC_CONFIGURATION_MODE\" value=\"true\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tHost of the AlvoTix Proxy service.");
            sw.WriteLine("\t\tObsolete! Use \"ALVOTIX_PROXY_URL\"");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_HOST\" value=\"localhost\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tPort of the AlvoTix Proxy service.");
            sw.WriteLine("\t\tObsolete! Use \"ALVOTIX_PROXY_URL\"");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_PORT\" value=\"8530\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tProtocol of the AlvoTix Proxy service.");
            sw.WriteLine("\t\tObsolete! Use \"ALVOTIX_PROXY_URL\"");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_PROTOCOL\" value=\"http\"/>");
            
            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tIn case of automatic configuration host list is used");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_URL_LIST\" value=\"https://alvotixproxy.example:7777/AlvoTixProxy;http://alvotixproxy.example:6666/AlvoTixProxy\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tRefresh rate in seconds.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_REFRESH_RATE\" value=\"10\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tMaximal number of variables that will be registered in one HTTP request. (from 1 to 200).");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_DESCRIPTION_CHUNK_SIZE\" value=\"5\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tMaximal number of values that will be sent in one HTTP request. (from 1 to 100).");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_IMAGE_CHUNK_SIZE\" value=\"5\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tVariables that will be sent to the proxy. Available choice: All, OPC, Used");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_VARIABLES_TO_SEND\" value=\"OPC\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tMaximal timeout of a HTTP request. In seconds.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_COMM_TIMEOUT\" value=\"30\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAccess user name for connecting to the AlvoTix Proxy service.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_USER_NAME\" value=\"admin\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAccess password for connecting to the AlvoTix Proxy service.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_PASSWORD\" value=\"CHANGE_ME\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tWhether the AlvoTix Proxy can set traffic parameters.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_CAN_SET_TRAFFIC_PARAMETERS\" value=\"true\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tShould be the Runtime window minimized to tray?  ");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"MINIMIZE_TO_TRAY\" value=\"false\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tShould be the Runtime window started minimized?  ");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"START_MINIMIZED\" value=\"false\"/>");
            
            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tShould be the Runtime window started minimized?  ");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"PROTECT_WITH_RESTORE_AND_CLOSE_PASSWORD\" value=\"false\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tShould be the Runtime window password protected?  ");
            sw.WriteLine("\t\tIf so, just enter non-empty password here");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"RESTORE_AND_CLOSE_PASSWORD\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tWhether or not to save data to TorsaRix.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"SAVE_DATA_TO_JALMEDOR_DB\" value=\"false\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tTorsaRix configuration mode (manual/automatic)");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_AUTOMATIC_CONFIGURATION_MODE\" value=\"false\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tHost of the TorsaRix.");
            sw.WriteLine("\t\tObsolete! Use \"JALMEDOR_DB_URL\"");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_HOST\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tPort of the TorsaRix.");
            sw.WriteLine("\t\tObsolete! Use \"JALMEDOR_DB_URL\"");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_PORT\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tProtocol of the TorsaRix.");
            sw.WriteLine("\t\tObsolete! Use \"JALMEDOR_DB_URL\"");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_PROTOCOL\" value=\"9877\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tIn case of automatic TorsaRix configuration host list is used");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_URL_LIST\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tSave interval in seconds.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_SAVE_INTERVAL\" value=\"60\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tSize of file buffer (in kB's) used when there is no connection to TorsaRix.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_FILE_BUFFER_SIZE\" value=\"1000\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlvoTix Rt Id for TorsaRix data identification.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_ALVOTIX_RT_ID\" value=\"unknown\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tVariables that will be saved to TorsaRix. Available choice: All, OPC, Used");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_VARIABLES_TO_SAVE\" value=\"OPC\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAccess user name for connecting to TorsaRix.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_USER_NAME\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAccess password for connecting to TorsaRix.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_PASSWORD\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tValues count in one request.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_REQUEST_VARIABLES_COUNT\" value=\"500\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tBuffer files path.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_BUFFER_FILES_PATH\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tTorsaRix request timeout in ms.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_REQUEST_TIMEOUT\" value=\"180000\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tTorsaRix use RTC time of RT instead of value timestamp.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_USE_RTC_FOR_VALUE_TIMESTAMP\" value=\"false\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tConnect to AlarmServer");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"CONNECT_TO_ALARM_SERVER\" value=\"false\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer configuration mode (manual/automatic)");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_AUTOMATIC_CONFIGURATION_MODE\" value=\"false\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tHost of the AlarmServer.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_HOST\" value=\"localhost\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tPort of the AlarmServer.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_PORT\" value=\"8511\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tProtocol of the AlarmServer.");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_PROTOCOL\" value=\"http\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer URL list");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_URL_LIST\" value=\"http://localhost:8511/JalmeDorAlarmServer\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer user name");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_USER_NAME\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer password");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_PASSWORD\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer Runtime Id");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_RT_ID\" value=\"RuntimeId\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer submitter instance Id");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_SUBMITTER_INSTANCE_ID\" value=\"Submitter instance Id\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer submitter instance name");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_SUBMITTER_INSTANCE_NAME\" value=\"Submitter instance name\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer forced user");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_FORCED_USER\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlarmServer definition file path");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALARM_SERVER_DEFINITION_FILE_PATH\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tMaximal size of file to be sent to AlvoTix Proxy (in kB's)");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_MAX_FILE_SIZE\" value=\"1000\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tNumber of decimals for double values saved to TorsaRix (-1 means unlimited)");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_DOUBLE_DECIMALS\" value=\"2\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tTorsaRix URL");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"JALMEDOR_DB_URL\" value=\"\"/>");

            sw.WriteLine("\t\t<!--");
            sw.WriteLine("\t\tAlvoTix Proxy URL");
            sw.WriteLine("\t\t-->");
            sw.WriteLine("\t\t<add key=\"ALVOTIX_PROXY_URL\" value=\"\"/>");

            sw.WriteLine("\t</appSettings>");
            sw.WriteLine();
            
            sw.WriteLine("</configuration>");
          }
        }
      }
      catch{}
    }

    /// <summary>
    /// Used when settings already exist. No config file is read, so m_alvotix_configuration_reader
    /// stays null and the tuning fields keep their initial values: 10 ms sleep, 5 s startup
    /// timeout, 60 s write-only period, no write limit and a 30-minute save delay. Execute's
    /// USE_HTTP_PROXY fallback checks for this null reader.
    /// </summary>
    public DeviceConfiguration(LicenseInfo license_info,AlvoTixDevice device, AlvoTixSettings settings, DeviceStatistics statistics)
    {
      CommonInitialization(license_info,device,statistics);
      m_alvotix_settings = settings;
    }

    /// <summary>
    /// Null until the file-based constructor runs. It supplies Login, LoadSettings and Execute with
    /// their keys.
    /// </summary>
    private ConfigurationReader m_alvotix_configuration_reader = null;

    public ConfigurationReader AlvoTixConfigurationReader
    {
      get
      {
        return m_alvotix_configuration_reader;
      }
    }

    /// <summary>
    /// Run copies this onto every channel's Host before the updaters start, so it must be set
    /// before Run to take effect.
    /// </summary>
    private HostType m_host_type = HostType.None;

    public HostType Host
    {
      get
      {
        return m_host_type;
      }
      set
      {
        m_host_type = value;
      }
    }

    /// <summary>
    /// When true, both Login overloads accept any caller without checking credentials.
    /// </summary>
    private bool m_anonymous_login = false;

    public bool AnonymousLogin
    {
      get
      {
        return m_anonymous_login;
      }
      set
      {
        m_anonymous_login = value;
      }
    }

    /// <summary>
    /// Plain name-and-password login. LoginAlgorithm.None is always refused with
    /// DontCareRemoteVersion, and anonymous login accepts any pair. Otherwise both values must
    /// equal USER_NAME and PASSWORD from the configuration exactly, using case-sensitive string
    /// equality, with the keys looked up on every call.
    /// </summary>
    public LoginResult Login(LoginAlgorithm login_algorithm,string name,string password)
    {
      if(login_algorithm == LoginAlgorithm.None)
      {
        return new LoginResult(false,RemoteVersion.DontCareRemoteVersion);
      }

      bool login_ok = true;

      if(!m_anonymous_login)
      {
        string alvotix_user_name = m_alvotix_configuration_reader["USER_NAME"];
        string alvotix_password = m_alvotix_configuration_reader["PASSWORD"];

        login_ok = name == alvotix_user_name && password == alvotix_password;
      }

      return new LoginResult(login_ok,new RemoteVersion(RUNTIME_VERSION_MAIN,RUNTIME_VERSION_MAJOR,RUNTIME_VERSION_MINOR,RUNTIME_VERSION_SUBMINOR));
    }

    #region Implementation of IAlvoTixDeviceConfiguration

    /// <summary>
    /// Challenge-response login, reachable only through the interface. The expected response is
    /// generated from the configured USER_NAME, PASSWORD and the given challenge with
    /// AuthenticationType.NoSuffix, then CheckChallenge compares it with the client's response.
    /// Unlike the by-name overload, login_algorithm is not inspected, and the same runtime version
    /// is returned on success and failure.
    /// </summary>
    LoginResult IAlvoTixDeviceConfiguration.Login(LoginAlgorithm login_algorithm,byte[] response,byte[] challenge)
    {
      if(m_anonymous_login)
      {
        return new LoginResult(true,new RemoteVersion(RUNTIME_VERSION_MAIN,RUNTIME_VERSION_MAJOR,RUNTIME_VERSION_MINOR,RUNTIME_VERSION_SUBMINOR));
      }

      string alvotix_user_name = m_alvotix_configuration_reader["USER_NAME"];
      string alvotix_password = m_alvotix_configuration_reader["PASSWORD"];

      return new LoginResult(Authentication.CheckChallenge(response,Authentication.GenerateResponse(alvotix_user_name,alvotix_password,challenge,AuthenticationType.NoSuffix)),new RemoteVersion(RUNTIME_VERSION_MAIN,RUNTIME_VERSION_MAJOR,RUNTIME_VERSION_MINOR,RUNTIME_VERSION_SUBMINOR));
    }
    #endregion

    private LicenseInfo m_license_info;

    public LicenseInfo LicensingInfo
    {
      get
      {
        return m_license_info;
      }
    }

    /// <summary>
    /// Reads as the current UTC time. Assigning converts the value to a SYSTEMTIME structure and
    /// sets the machine clock through DataStore.
    /// </summary>
    public DateTime RTC
    {
      get
      {
        return DateTime.UtcNow;
      }
      set
      {
        DataStore.SYSTEMTIME win_systime = DataStore.FillSystemTimeStruct(value);
        DataStore.SetSystemTime(ref win_systime);
      }
    }

    /// <summary>
    /// Assembles project metadata on every read. Name packs three fields separated by the U+0001
    /// control character: the project file name without extension, EditedBy, and EditedTime ticks
    /// as an XML string. Location is the project path from ALVOTIX_PROJECT, which is null before
    /// the first LoadSettings.
    /// </summary>
    public ProjectProperties Properties
    {
      get
      {
        ProjectProperties prop;
        
        prop.GUID = m_alvotix_settings.ProjectGUID;
        prop.SaveTime = m_alvotix_settings.ProjectSaveTime;
        prop.DirectorySeparator = System.IO.Path.DirectorySeparatorChar;
        prop.Name = Path.GetFileNameWithoutExtension(m_project_file)+"\u0001"+m_alvotix_settings.EditedBy+"\u0001"+XmlConvert.ToString(m_alvotix_settings.EditedTime.Ticks);
        prop.Location = m_project_file;
        prop.LoadSaveLockFillJustOnRuntime = m_alvotix_settings.LoadSaveLock;

        return prop;
      }
    }

    private DeviceStatistics m_device_statistics = null;
    private string m_project_file;

    /// <summary>
    /// Rereads alvotix.config before taking ALVOTIX_PROJECT, so a changed project path is picked up
    /// on every settings load.
    /// </summary>
    private void InitializePaths()
    {
      m_alvotix_configuration_reader.RereadConfigFile();
      m_project_file = m_alvotix_configuration_reader["ALVOTIX_PROJECT"];
    }

    /// <summary>
    /// Factory passed to CreateUpdatersList. Only drivers implementing IClientUpdatesDriver get a
    /// ClientUpdater, bound to the evaluation variables and the MAX_WRITE_VARIABLES limit; every
    /// other driver yields null.
    /// </summary>
    private IDataUpdater UpdaterCreator(IDataUpdatingDriver driver)
    {
      if(driver is IClientUpdatesDriver)
      {
        return new RALROVO.JalmeDor.SCADA.Runtime.ClientUpdater.ClientUpdater(driver as IClientUpdatesDriver,m_alvotix_settings.Evaluation.Variables,m_max_write_variables);
      }

      return null;
    }

    /// <summary>
    /// Updaters that are live while the engine runs in RT mode. StopUpdaters empties it, and
    /// SetHwPriorityUpdate walks it.
    /// </summary>
    private ArrayList m_data_updaters;
    /// <summary>
    /// Every variable item that has a communication variable, rebuilt by StartUpdaters. The read,
    /// write and wait routines iterate it each cycle.
    /// </summary>
    private ArrayList m_all_communication_variables;
    /// <summary>
    /// Maps a communication variable back to its item for the channel write and read events.
    /// </summary>
    private Hashtable m_comm_var_to_item;

    /// <summary>
    /// Collects the communication variables, resets their write bookkeeping and hooks the channel
    /// events before any updater exists. Updaters then start in three passes: BeforeStartUpdating,
    /// StartUpdating, then AllUpdatersStarted, each pass finishing for all updaters before the next
    /// begins. Hashtable.Add throws if a communication variable is already mapped, which aborts the
    /// start; Run handles that exception.
    /// </summary>
    private void StartUpdaters(DataStore data_store)
    {
      m_all_communication_variables.Clear();
      m_comm_var_to_item.Clear();

      foreach(DictionaryEntry entry in m_alvotix_device.InternalDataStore.VariablesStore)
      {
        VariableItem item = entry.Value as VariableItem;

        if(item != null)
        {
          if(item.CommunicationVariable != null)
          {
            m_all_communication_variables.Add(item);
            m_comm_var_to_item.Add(item.CommunicationVariable,item);

            item.ResetWriteState();
            item.CommunicationVariable.ResetLastWriteHistory();
            item.CommunicationVariable.OnValueWrittenToChannel += new ValueWrittenToChannelDelegate(CommunicationVariable_OnValueWrittenToChannel);
            item.CommunicationVariable.OnValueReadFromChannel += new ValueReadFromChannelDelegate(CommunicationVariable_OnValueReadFromChannel);
          }
        }
      }

      m_data_updaters = m_alvotix_settings.CreateUpdatersList(true,new UpdaterCreatorDelegate(UpdaterCreator));

      foreach(IDataUpdater updater in m_data_updaters)
      {
        updater.BeforeStartUpdating();
      }

      foreach(IDataUpdater updater in m_data_updaters)
      {
        updater.StartUpdating();
      }

      foreach(IDataUpdater updater in m_data_updaters)
      {
        updater.AllUpdatersStarted();
      }
    }

    /// <summary>
    /// Unhooks the channel events first, so later channel callbacks no longer reach item state. It
    /// then stops every updater and notifies all of them before clearing the list.
    /// m_all_communication_variables is kept until the next StartUpdaters.
    /// </summary>
    private void StopUpdaters()
    {
      foreach(VariableItem item in m_all_communication_variables)
      {
        // Removal with a new delegate works because delegates for the same method on the same
        // instance compare equal.
        item.CommunicationVariable.OnValueWrittenToChannel -= new ValueWrittenToChannelDelegate(CommunicationVariable_OnValueWrittenToChannel);
        item.CommunicationVariable.OnValueReadFromChannel -= new ValueReadFromChannelDelegate(CommunicationVariable_OnValueReadFromChannel);
      }

      foreach(IDataUpdater updater in m_data_updaters)
      {
        updater.StopUpdating();
      }

      foreach(IDataUpdater updater in m_data_updaters)
      {
        updater.AllUpdatersStopped();
      }

      m_data_updaters.Clear();
    }
    
    /// <summary>
    /// Copies each communication variable's device value into its engine variable and commits it.
    /// Only items with no write in progress and no read block are copied. Skipping items in a write
    /// cycle keeps a value the engine just wrote from being overwritten by an older reading before
    /// the channel has confirmed it.
    /// </summary>
    private void ReadAllValues()
    {
      for(int i=0;i<m_all_communication_variables.Count;i++)
      {
        VariableItem var_item = m_all_communication_variables[i] as VariableItem;

        if(var_item != null && var_item.CurrentWritingState == WritingState.None)
        {
          CommunicationVariable comm_var = var_item.CommunicationVariable;

          if(comm_var != null)
          {
            if((comm_var.CommunicationBlock & CommunicationBlockStatus.Read) != CommunicationBlockStatus.Read)
            {
              var_item.EngineVariable.CopyFrom(comm_var);
              var_item.EngineVariable.CommitValue(false,true);
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs one evaluation pass over all expressions of the loaded program.
    /// </summary>
    private void ExecuteProgram()
    {
      m_alvotix_device.InternalDataStore.EvalEngine.EvaluateAllExpressions();
    }

    /// <summary>
    /// Pushes engine values to communication variables that allow writing, were set by the program
    /// and have no write in progress. ValueSet is cleared before the change test, so a set value is
    /// consumed whether or not it ends in a write. A write happens when the value changed during
    /// evaluation or a forced write is due, and only if CanWrite accepts the value as a double; the
    /// item then enters the write wait.
    /// </summary>
    private void WriteChangedValues()
    {
      for(int i=0;i<m_all_communication_variables.Count;i++)
      {
        VariableItem var_item = m_all_communication_variables[i] as VariableItem;

        if(var_item != null)
        {
          CommunicationVariable comm_var = var_item.CommunicationVariable;
          IVariable eval_var = var_item.EngineVariable;

          if((comm_var.Access & VariableAccess.Write) == VariableAccess.Write && eval_var.ValueSet && var_item.CurrentWritingState == WritingState.None)
          {
            eval_var.ValueSet = false;

            // The remote communication block comes from the COMM_BLOCK_GUID system variable as an
            // Int64, narrowed to int and read as CommunicationBlockStatus flags.
            CommunicationBlockStatus remote_block = (CommunicationBlockStatus)(int)((IVariable)(m_alvotix_settings.Evaluation.Variables[VariablesStorage.COMM_BLOCK_GUID].EngineVariable as Int64Variable)).GetInt64Value();

            bool last_write_time = (comm_var.LastAppendWriteQueue + TimeSpan.FromSeconds(m_force_writeonly_period) < DateTime.Now);
            bool comm_blocks_is_write = (comm_var.CommunicationBlock & CommunicationBlockStatus.Read) == CommunicationBlockStatus.Read || (remote_block & CommunicationBlockStatus.Read) == CommunicationBlockStatus.Read;
            // Forced write example: with a 60 s period, a variable last queued 70 s ago is written
            // again even if unchanged, provided its read is blocked locally or remotely. At 50 s,
            // or with the period set to 0, it is not.
            bool force_write = last_write_time && comm_blocks_is_write != false && m_force_writeonly_period > 0;

            //Either value has changed during the evaluation or the time is up for forced write
            if(eval_var.XChangedDuringEvaluationAndNewValue() || force_write)
            {
              if(var_item.CommunicationVariable.CanWrite(eval_var.GetDoubleValue()))
              {
                // Stamped before the copy, so the forced-write timer restarts from this queueing.
                // It uses local time, like the check above.
                comm_var.LastAppendWriteQueue = DateTime.Now;
               
                eval_var.CopyTo(comm_var,ValueSelection.EngineValue);
                // Until the channel events return the item to no writing state, both ReadAllValues
                // and this method skip it.
                var_item.WaitForWrite();
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Polls until every communication variable's device value is newer than now minus
    /// oldest_possible_time_delta, or until max_timeout passes; both limits are fixed at entry.
    /// Each failed pass refreshes engine values through ReadAllValues and sleeps 100 ms. Example:
    /// with 2 minutes and 5 s it returns once all device timestamps are under two minutes old, or
    /// after about 5 s, raising nothing. With no communication variables it returns at once.
    /// </summary>
    private void WaitForCommunicatedData(TimeSpan oldest_possible_time_delta,TimeSpan max_timeout)
    {
      DateTime Oldest_Possible_Time = DateTime.UtcNow-oldest_possible_time_delta;
      DateTime Max_Timeout = DateTime.UtcNow+max_timeout;
      
      while(DateTime.UtcNow < Max_Timeout)
      {
        bool is_good = true;

        foreach(VariableItem item in m_all_communication_variables)
        {
          CommunicationVariable cv = item.CommunicationVariable as CommunicationVariable;

          if(cv != null)
          {
            if(cv.GetValueData(ValueSelection.DeviceValue).Time < Oldest_Possible_Time)
            {
              is_good = false;
              break;
            }
          }
        }

        if(is_good)
        {
          return;
        }

        ReadAllValues();
        Thread.Sleep(100);
      }
    }

    /// <summary>
    /// Writes the RTC system variables each cycle from one UTC reading, so local time, UTC and the
    /// daylight flag describe the same instant. Local time and the daylight flag come from the
    /// evaluation's TimeTransformations. A variable that is missing or of another type is skipped.
    /// </summary>
    private void SetSystemVariables()
    {
      DateTime cur_time = DateTime.UtcNow;

      VariableItem var_item = m_alvotix_settings.Evaluation.Variables[VariablesStorage.RTC_GUID];

      if(var_item != null)
      {
        DateTimeVariable rtc_variable = var_item.EngineVariable as DateTimeVariable;

        if(rtc_variable != null)
        {
          bool is_daylight_time;

          ((IVariable)rtc_variable).SetValue(m_alvotix_settings.Evaluation.TimeTransformations.GetLocalTime(cur_time,out is_daylight_time),ValueAttributes.NowAndGood);
          ((IVariable)rtc_variable).CommitValue(false,true);
        }
      }

      var_item = m_alvotix_settings.Evaluation.Variables[VariablesStorage.RTC_UTC_GUID];

      if(var_item != null)
      {
        DateTimeVariable utc_variable = var_item.EngineVariable as DateTimeVariable;

        if(utc_variable != null)
        {
          ((IVariable)utc_variable).SetValue(cur_time,ValueAttributes.NowAndGood);
          ((IVariable)utc_variable).CommitValue(false,true);
        }
      }

      var_item = m_alvotix_settings.Evaluation.Variables[VariablesStorage.RTC_DAYLIGHT_GUID];
      
      if(var_item != null)
      {
        BoolVariable daylight_var = var_item.EngineVariable as BoolVariable;

        if(daylight_var != null)
        {
          bool is_daylight_time;

          ((IVariable)daylight_var).SetValue(m_alvotix_settings.Evaluation.TimeTransformations.IsDaylightTime(cur_time,out is_daylight_time),ValueAttributes.NowAndGood);
          ((IVariable)daylight_var).CommitValue(false,true);
        }
      }
    }

    /// <summary>
    /// Sets and commits the proxy status system variable. Execute writes -2 here when no proxy
    /// updater was created.
    /// </summary>
    private void SetProxyStatusVariable(Int64 how)
    {
      VariableItem var_item = m_alvotix_settings.Evaluation.Variables[VariablesStorage.ALVOTIX_PROXY_STATUS_GUID];

      if(var_item != null)
      {
        Int64Variable alvotix_proxy_variable = var_item.EngineVariable as Int64Variable;

        if(alvotix_proxy_variable != null)
        {
          ((IVariable)alvotix_proxy_variable).SetValue(how,ValueAttributes.NowAndGood);
          ((IVariable)alvotix_proxy_variable).CommitValue(false,true);
        }
      }
    }

    /// <summary>
    /// Same as the proxy status setter, for the TorsaRix status variable.
    /// </summary>
    private void SetTorsaRixStatusVariable(Int64 how)
    {
      VariableItem var_item = m_alvotix_settings.Evaluation.Variables[VariablesStorage.JALMEDOR_DB_STATUS_GUID];

      if(var_item != null)
      {
        Int64Variable torsarix_variable = var_item.EngineVariable as Int64Variable;

        if(torsarix_variable!= null)
        {
          ((IVariable)torsarix_variable).SetValue(how,ValueAttributes.NowAndGood);
          ((IVariable)torsarix_variable).CommitValue(false,true);
        }
      }
    }

    /// <summary>
    /// Same as the proxy status setter, for the alarm server status variable.
    /// </summary>
    private void SetAlarmServerStatusVariable(Int64 how)
    {
      VariableItem var_item = m_alvotix_settings.Evaluation.Variables[VariablesStorage.ALARM_SERVER_STATUS_GUID];

      if(var_item != null)
      {
        Int64Variable alarm_server_variable = var_item.EngineVariable as Int64Variable;

        if(alarm_server_variable!= null)
        {
          ((IVariable)alarm_server_variable).SetValue(how,ValueAttributes.NowAndGood);
          ((IVariable)alarm_server_variable).CommitValue(false,true);
        }
      }
    }

    /// <summary>
    /// Checks for null settings because the RunMode setter calls this from CommonInitialization,
    /// before any settings exist. The run mode flags are stored as their integer value.
    /// </summary>
    private void SetRunModeVariable(Int64 how)
    {
      if(m_alvotix_settings != null)
      {
        VariableItem var_item = m_alvotix_settings.Evaluation.Variables[VariablesStorage.RUN_MODE_GUID];

        if(var_item != null)
        {
          Int64Variable runmode_variable = var_item.EngineVariable as Int64Variable;

          if(runmode_variable != null)
          {
            ((IVariable)runmode_variable).SetValue(how,ValueAttributes.NowAndGood);
            ((IVariable)runmode_variable).CommitValue(false,true);
          }
        }
      }
    }

    /// <summary>
    /// Sets and commits a boolean system variable; a GUID with no variable is ignored.
    /// </summary>
    private void SetVariable(Guid var_guid,bool val)
    {
      VariableItem var_item = m_alvotix_settings.Evaluation.Variables[var_guid];

      if(var_item != null)
      {
        var_item.EngineVariable.SetBoolValue(val,ValueAttributes.NowAndGood);
        var_item.EngineVariable.CommitValue(false,true);
      }
    }

    /// <summary>
    /// Clears the three stop-handshake flags at engine start, so a stop handshake from an earlier
    /// run does not carry into this one.
    /// </summary>
    private void SetStopFlowVariables()
    {
      SetVariable(VariablesStorage.WAIT_FOR_APPLICATION_STOP_GUID,false);
      SetVariable(VariablesStorage.STOP_REQUEST_GUID,false);
      SetVariable(VariablesStorage.STOP_ALLOWED_GUID,false);
    }

    /// <summary>
    /// Removes only the LastKnownValue bit from every evaluation variable's quality, keeping the
    /// other bits. The attributes are written back through the property so the change takes effect.
    /// </summary>
    private void ClearLastKnownsFlags()
    {
      foreach(DictionaryEntry entry in m_alvotix_settings.Evaluation.Variables)
      {
        VariableItem item = entry.Value as VariableItem;

        if(item != null)
        {
          ValueAttributes val_attrs = item.EngineVariable.ValueAttrs;

          val_attrs.RuntimeAttributes.Quality &= ~ValueQuality.LastKnownValue;

          item.EngineVariable.ValueAttrs = val_attrs;
        }
      }
    }

    /// <summary>
    /// Engine thread body. It builds the optional proxy updater, TorsaRix store and alarm server
    /// client from configuration, each inside its own try, so a broken section leaves only that
    /// service null. It then starts them, prepares system variables, waits for fresh device data in
    /// RT mode and runs the cycle loop until stopped. Services and updaters are stopped on normal
    /// exit and after an exception, and the finally block always resets the run mode and signals
    /// the stop callback and event.
    /// </summary>
    private void Execute()
    {
      ProxyUpdater proxy_updater = null;

      bool use_http_proxy = false;
      try
      {
        // XmlConvert.ToBoolean accepts only true, false, 1 or 0, so a missing key or any other
        // text lands in the catch.
        use_http_proxy = XmlConvert.ToBoolean(m_alvotix_configuration_reader["USE_HTTP_PROXY"]);
      }
      catch
      {
        // The USE_HTTP_PROXY key need not be present in the configuration at all
        if(m_alvotix_configuration_reader != null)
        {
          // Without a usable USE_HTTP_PROXY flag, a non-empty HTTP_PROXY turns the HTTP proxy on.
          use_http_proxy = m_alvotix_configuration_reader.Contains("HTTP_PROXY") && m_alvotix_configuration_reader["HTTP_PROXY"].Length > 0;
        }
        else
        {
          use_http_proxy = false;
        }
      }

      string http_proxy = "";
      try
      {
        http_proxy = m_alvotix_configuration_reader["HTTP_PROXY"];
      }
      catch
      {
        http_proxy = "";
      }

      string http_proxy_user_name = "";
      try
      {
        http_proxy_user_name = m_alvotix_configuration_reader["HTTP_PROXY_USER_NAME"];
      }
      catch
      {
        http_proxy_user_name = "";
      }

      string http_proxy_password = "";
      try
      {
        http_proxy_password = m_alvotix_configuration_reader["HTTP_PROXY_PASSWORD"];
      }
      catch
      {
        http_proxy_password = "";
      }

      string http_proxy_domain = "";
      try
      {
        http_proxy_domain = m_alvotix_configuration_reader["HTTP_PROXY_USER_DOMAIN"];
      }
      catch
      {
        http_proxy_domain = "";
      }

      try
      {
        // Either CONNECT_TO_ALVOTIX_PROXY or CONECT_TO_ALVOTIX_PROXY set to true, in any letter
        // case, enables the proxy updater.
        if((m_alvotix_configuration_reader["CONNECT_TO_ALVOTIX_PROXY"] != null && m_alvotix_configuration_reader["CONNECT_TO_ALVOTIX_PROXY"].ToLower() == "true") ||
           (m_alvotix_configuration_reader["CONECT_TO_ALVOTIX_PROXY"] != null && m_alvotix_configuration_reader["CONECT_TO_ALVOTIX_PROXY"].ToLower() == "true"))
        {
          int alvotix_proxy_refresh_rate;
          int alvotix_proxy_timeout;
          int alvotix_proxy_description_chunk_size;
          int alvotix_proxy_image_chunk_size;
          // Starts at 1000 because the parse below may leave it untouched.
          int alvotix_proxy_max_file_size = 1000;
          bool alvotix_proxy_can_set_traffic_parameters;
          bool alvotix_proxy_simple_mode;
          int alvotix_proxy_simple_mode_sleep;
          int alvotix_proxy_simple_mode_chunk_size;
          int alvotix_proxy_simple_mode_ttl;

          string alvotix_proxy_url;

          try
          {
            alvotix_proxy_image_chunk_size = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALVOTIX_PROXY_IMAGE_CHUNK_SIZE"]);
          }
          catch
          {
            alvotix_proxy_image_chunk_size = 5;
          }

          try
          {
            alvotix_proxy_refresh_rate = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALVOTIX_PROXY_REFRESH_RATE"]);
          }
          catch
          {
            alvotix_proxy_refresh_rate = 5;
          }


          try
          {
            alvotix_proxy_description_chunk_size = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALVOTIX_PROXY_DESCRIPTION_CHUNK_SIZE"]);
          }
          catch
          {
            alvotix_proxy_description_chunk_size = 5;
          }

          try
          {
            alvotix_proxy_timeout = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALVOTIX_PROXY_COMM_TIMEOUT"]);
          }
          catch
          {
            alvotix_proxy_timeout = 30;
          }

          try
          {
            alvotix_proxy_can_set_traffic_parameters = XmlConvert.ToBoolean(m_alvotix_configuration_reader["ALVOTIX_PROXY_CAN_SET_TRAFFIC_PARAMETERS"]);
          }
          catch
          {
            alvotix_proxy_can_set_traffic_parameters = true;
          }

          try
          {
            alvotix_proxy_simple_mode = XmlConvert.ToBoolean(m_alvotix_configuration_reader["ALVOTIX_PROXY_SIMPLE_MODE"]);
          }
          catch
          {
            alvotix_proxy_simple_mode = false;
          }

          try
          {
            alvotix_proxy_simple_mode_sleep = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALVOTIX_PROXY_SIMPLE_MODE_SLEEP"]);
          }
          catch
          {
            alvotix_proxy_simple_mode_sleep = 150; //in ms
          }

          try
          {
            alvotix_proxy_simple_mode_chunk_size = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALVOTIX_PROXY_SIMPLE_MODE_CHUNK_SIZE"]);
          }
          catch
          {
            alvotix_proxy_simple_mode_chunk_size = 1;
          }

          try
          {
            alvotix_proxy_simple_mode_ttl = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALVOTIX_PROXY_SIMPLE_MODE_TIME_TO_LIVE"]);
          }
          catch
          {
            alvotix_proxy_simple_mode_ttl = 86400; //in sec (one day)
          }

          try
          {
            alvotix_proxy_url = m_alvotix_configuration_reader["ALVOTIX_PROXY_URL"];
          }
          catch
          {
            alvotix_proxy_url = "";
          }

          VariableSelection proxy_variables;
          try
          {
            proxy_variables = (VariableSelection)Enum.Parse(typeof(VariableSelection),m_alvotix_configuration_reader["ALVOTIX_PROXY_VARIABLES_TO_SEND"],true);
          }
          catch
          {
            proxy_variables = VariableSelection.OPC;
          }

          string alvotix_proxy_host = "";
          int alvotix_proxy_port = 0;

          string[] alvotix_proxy_url_list = new string[]{""};

          string alvotix_proxy_protocol = "http";

          try
          {
            alvotix_proxy_host = m_alvotix_configuration_reader["ALVOTIX_PROXY_HOST"];
            alvotix_proxy_port = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALVOTIX_PROXY_PORT"]);
          }
          catch
          {
            alvotix_proxy_host = "";
            alvotix_proxy_port = 0;
          }

          // With no ALVOTIX_PROXY_HOST, host and port come from the first entry of
          // ALVOTIX_PROXY_URL_LIST through ParseAlvoTixProxyURL.
          if(alvotix_proxy_host.Length == 0)
          {
            try
            {
              string tmp_alvotix_proxy_host;
              string tmp_alvotix_proxy_scheme;
              int tmp_alvotix_proxy_port;

              ParseAlvoTixProxyURL(m_alvotix_configuration_reader["ALVOTIX_PROXY_URL_LIST"],out tmp_alvotix_proxy_host,out tmp_alvotix_proxy_port,out tmp_alvotix_proxy_scheme);

              alvotix_proxy_host = tmp_alvotix_proxy_host;
              alvotix_proxy_port = tmp_alvotix_proxy_port;
            }
            catch
            {}
          }

          try
          {
            // A present but empty protocol falls back to http, and so does a missing key.
            if(m_alvotix_configuration_reader["ALVOTIX_PROXY_PROTOCOL"] != null)
            {
              alvotix_proxy_protocol = m_alvotix_configuration_reader["ALVOTIX_PROXY_PROTOCOL"];

              if(alvotix_proxy_protocol.Length == 0)
              {
                alvotix_proxy_protocol = "http";
              }
            }
          }
          catch{}
          
          try
          {
            if(m_alvotix_configuration_reader["ALVOTIX_PROXY_MAX_FILE_SIZE"] != null)
            {
              // Uses int.Parse here rather than XmlConvert; a bad value keeps 1000.
              alvotix_proxy_max_file_size = int.Parse(m_alvotix_configuration_reader["ALVOTIX_PROXY_MAX_FILE_SIZE"]);
            }
          }
          catch{}

          try
          {
            Uri alvotix_proxy_uri;

            if(m_alvotix_configuration_reader.Contains("ALVOTIX_PROXY_URL"))
            {
              alvotix_proxy_uri = new Uri(alvotix_proxy_url);
            }
            else
            {
              alvotix_proxy_uri = new Uri(string.Format("{0}://{1}:{2}/AlvoTixProxy",alvotix_proxy_protocol,alvotix_proxy_host,alvotix_proxy_port));
            }

            alvotix_proxy_url_list = new string[]{alvotix_proxy_uri.AbsoluteUri};
          }
          catch
          {}

          // In automatic mode the whole semicolon-separated URL list replaces the single URL.
          // ToBoolean on an invalid value throws to the outer catch, leaving no proxy updater and
          // a -2 status.
          if(m_alvotix_configuration_reader["ALVOTIX_PROXY_AUTOMATIC_CONFIGURATION_MODE"] != null && XmlConvert.ToBoolean(m_alvotix_configuration_reader["ALVOTIX_PROXY_AUTOMATIC_CONFIGURATION_MODE"]))
          {
            alvotix_proxy_url_list = m_alvotix_configuration_reader["ALVOTIX_PROXY_URL_LIST"].Split(new char[]{';'});
          }

          // The HTTP proxy address is passed only when use_http_proxy is set, while its user name,
          // password and domain are passed either way.
          proxy_updater = new ProxyUpdater(m_alvotix_device,
            m_alvotix_configuration_reader["ALVOTIX_PROXY_USER_NAME"],
            m_alvotix_configuration_reader["ALVOTIX_PROXY_PASSWORD"],
            alvotix_proxy_url_list,
            alvotix_proxy_timeout,
            alvotix_proxy_refresh_rate,
            proxy_variables,
            alvotix_proxy_description_chunk_size,
            alvotix_proxy_image_chunk_size,
            alvotix_proxy_can_set_traffic_parameters,
            alvotix_proxy_simple_mode,
            alvotix_proxy_simple_mode_sleep,
            alvotix_proxy_simple_mode_chunk_size,
            alvotix_proxy_simple_mode_ttl,
            alvotix_proxy_max_file_size,
            use_http_proxy ? (http_proxy) : "",
            http_proxy_user_name,
            http_proxy_password,
            http_proxy_domain);
        }
      }
      catch{}

      TorsaRixStore jalmedor_db_store = null;

      try
      {
        // Same pattern for TorsaRix: only the text true, in any letter case, enables it, and any
        // failure inside leaves the store null.
        if(m_alvotix_configuration_reader["SAVE_DATA_TO_JALMEDOR_DB"] != null && m_alvotix_configuration_reader["SAVE_DATA_TO_JALMEDOR_DB"].ToLower() == "true")
        {
          int jalmedor_db_save_interval;
          try
          {
            jalmedor_db_save_interval = XmlConvert.ToInt32(m_alvotix_configuration_reader["JALMEDOR_DB_SAVE_INTERVAL"]);
          }
          catch
          {
            jalmedor_db_save_interval = 60;
          }

          int jalmedor_db_requests_file_buffer_size;
          try
          {
            jalmedor_db_requests_file_buffer_size = XmlConvert.ToInt32(m_alvotix_configuration_reader["JALMEDOR_DB_FILE_BUFFER_SIZE"]);
          }
          catch
          {
            jalmedor_db_requests_file_buffer_size = 1000;
          }

          VariableSelection jalmedor_db_variables_to_save;
          try
          {
            jalmedor_db_variables_to_save = (VariableSelection)Enum.Parse(typeof(VariableSelection),m_alvotix_configuration_reader["JALMEDOR_DB_VARIABLES_TO_SAVE"],true);
          }
          catch
          {
            jalmedor_db_variables_to_save = VariableSelection.OPC;
          }

          string jalmedor_db_alvotix_rt_id;
          try
          {
            jalmedor_db_alvotix_rt_id = m_alvotix_configuration_reader["JALMEDOR_DB_ALVOTIX_RT_ID"];
          }
          catch
          {
            jalmedor_db_alvotix_rt_id = "";
          }

          string jalmedor_db_host = "";
          int jalmedor_db_port = 0;

          string[] jalmedor_db_url_list = new string[]{""};

          string jalmedor_db_protocol = "http";

          try
          {
            jalmedor_db_protocol = m_alvotix_configuration_reader["JALMEDOR_DB_PROTOCOL"];
            if(jalmedor_db_protocol.Length == 0){jalmedor_db_protocol = "http";}
          }
          catch{jalmedor_db_protocol = "http";}

          string jalmedor_db_buffer_files_path;
          try
          {
            jalmedor_db_buffer_files_path = m_alvotix_configuration_reader["JALMEDOR_DB_BUFFER_FILES_PATH"];
          }
          catch
          {
            jalmedor_db_buffer_files_path = "";
          }

          int torsarix_request_variables_count;
          try
          {
            torsarix_request_variables_count = XmlConvert.ToInt32(m_alvotix_configuration_reader["JALMEDOR_DB_REQUEST_VARIABLES_COUNT"]);
          }
          catch
          {
            torsarix_request_variables_count = 500;
          }

          int torsarix_request_timeout;
          try
          {
            torsarix_request_timeout = XmlConvert.ToInt32(m_alvotix_configuration_reader["JALMEDOR_DB_REQUEST_TIMEOUT"]);
          }
          catch
          {
            // A malformed timeout falls back to 60000 ms.
            torsarix_request_timeout = 60000;
          }

          bool torsarix_use_rtc_time_for_value_timestamp;
          try
          {
            torsarix_use_rtc_time_for_value_timestamp = XmlConvert.ToBoolean(m_alvotix_configuration_reader["JALMEDOR_DB_USE_RTC_FOR_VALUE_TIMESTAMP"]);
          }
          catch
          {
            torsarix_use_rtc_time_for_value_timestamp = false;
          }

          int torsarix_double_decimals;
          try
          {
            torsarix_double_decimals = XmlConvert.ToInt32(m_alvotix_configuration_reader["JALMEDOR_DB_DOUBLE_DECIMALS"]);
          }
          catch
          {
            torsarix_double_decimals = 2;
          }

          string jalmedor_db_url;
          try
          {
            jalmedor_db_url = m_alvotix_configuration_reader["JALMEDOR_DB_URL"];
          }
          catch
          {
            jalmedor_db_url = "";
          }

          try
          {
            jalmedor_db_host = m_alvotix_configuration_reader["JALMEDOR_DB_HOST"];
            jalmedor_db_port = XmlConvert.ToInt32(m_alvotix_configuration_reader["JALMEDOR_DB_PORT"]);
          }
          catch
          {
            jalmedor_db_host = "";
            jalmedor_db_port = 0;
          }

          try
          {
            Uri jalmedor_db_uri;

            // As with the proxy, an existing JALMEDOR_DB_URL key wins over host and port, and a
            // URL that Uri rejects leaves a single empty entry in the list.
            if(m_alvotix_configuration_reader.Contains("JALMEDOR_DB_URL"))
            {
              jalmedor_db_uri = new Uri(jalmedor_db_url);
            }
            else
            {
              jalmedor_db_uri = new Uri(string.Format("{0}://{1}:{2}/TorsaRixAccess",jalmedor_db_protocol,jalmedor_db_host,jalmedor_db_port));
            }

            jalmedor_db_url_list = new string[]{jalmedor_db_uri.AbsoluteUri};
          }
          catch
          {}

          if(m_alvotix_configuration_reader["JALMEDOR_DB_AUTOMATIC_CONFIGURATION_MODE"] != null && XmlConvert.ToBoolean(m_alvotix_configuration_reader["JALMEDOR_DB_AUTOMATIC_CONFIGURATION_MODE"]))
          {
            jalmedor_db_url_list = m_alvotix_configuration_reader["JALMEDOR_DB_URL_LIST"].Split(new char[]{';'});
          }

          jalmedor_db_store = new TorsaRixStore(m_alvotix_device,
            m_alvotix_configuration_reader["JALMEDOR_DB_USER_NAME"],
            m_alvotix_configuration_reader["JALMEDOR_DB_PASSWORD"],
            jalmedor_db_url_list,
            jalmedor_db_alvotix_rt_id,
            jalmedor_db_save_interval,
            jalmedor_db_variables_to_save,
            jalmedor_db_requests_file_buffer_size,
            jalmedor_db_buffer_files_path,
            torsarix_request_variables_count,
            torsarix_request_timeout,
            torsarix_use_rtc_time_for_value_timestamp,
            torsarix_double_decimals,
            use_http_proxy ? (http_proxy) : "",
            http_proxy_user_name,
            http_proxy_password,
            http_proxy_domain);
        }
      }
      catch{}

      AlarmServerClient alarm_server_client = null;

      try
      {
        // Unlike the other two services, the alarm server reads no single URL key; its address is
        // always composed from protocol, host and port unless automatic mode supplies a list.
        if(m_alvotix_configuration_reader["CONNECT_TO_ALARM_SERVER"] != null && m_alvotix_configuration_reader["CONNECT_TO_ALARM_SERVER"].ToLower() == "true")
        {
          string alarm_server_rt_id;
          try
          {
            alarm_server_rt_id = m_alvotix_configuration_reader["ALARM_SERVER_RT_ID"];
          }
          catch
          {
            alarm_server_rt_id = "";
          }

          string alarm_server_host = "";

          int alarm_server_port = 0;

          string alarm_server_protocol = "http";
          try
          {
            alarm_server_protocol = m_alvotix_configuration_reader["ALARM_SERVER_PROTOCOL"];
          }
          catch
          {
            alarm_server_protocol = "http";
          }

          string alarm_server_instance_id;
          try
          {
            alarm_server_instance_id = m_alvotix_configuration_reader["ALARM_SERVER_SUBMITTER_INSTANCE_ID"];
          }
          catch
          {
            alarm_server_instance_id = "";
          }

          string alarm_server_instance_name;
          try
          {
            alarm_server_instance_name = m_alvotix_configuration_reader["ALARM_SERVER_SUBMITTER_INSTANCE_NAME"];
          }
          catch
          {
            alarm_server_instance_name = "";
          }

          string alarm_server_forced_user;
          try
          {
            alarm_server_forced_user = m_alvotix_configuration_reader["ALARM_SERVER_FORCED_USER"];
          }
          catch
          {
            alarm_server_forced_user = "";
          }

          string alarm_server_definition_file_path;
          try
          {
            alarm_server_definition_file_path = m_alvotix_configuration_reader["ALARM_SERVER_DEFINITION_FILE_PATH"];
          }
          catch
          {
            alarm_server_definition_file_path = "";
          }


          string alarm_server_user_name;
          try
          {
            alarm_server_user_name = m_alvotix_configuration_reader["ALARM_SERVER_USER_NAME"];
          }
          catch
          {
            alarm_server_user_name = "";
          }

          string alarm_server_password;
          try
          {
            alarm_server_password = m_alvotix_configuration_reader["ALARM_SERVER_PASSWORD"];
          }
          catch
          {
            alarm_server_password = "";
          }

          try
          {
            alarm_server_host = m_alvotix_configuration_reader["ALARM_SERVER_HOST"];
            alarm_server_port = XmlConvert.ToInt32(m_alvotix_configuration_reader["ALARM_SERVER_PORT"]);
          }
          catch
          {
            alarm_server_host = "";
            alarm_server_port = 0;
          }

          // Built outside any inner try, so an invalid composed URL throws to the outer catch and
          // no client is created.
          Uri alarm_server_uri = new Uri(string.Format("{0}://{1}:{2}/JalmeDorAlarmServer",alarm_server_protocol,alarm_server_host,alarm_server_port));
          string[] url_list = new string[]{alarm_server_uri.AbsoluteUri};

          if(m_alvotix_configuration_reader["ALARM_SERVER_AUTOMATIC_CONFIGURATION_MODE"] != null && XmlConvert.ToBoolean(m_alvotix_configuration_reader["ALARM_SERVER_AUTOMATIC_CONFIGURATION_MODE"]))
          {
            url_list = m_alvotix_configuration_reader["ALARM_SERVER_URL_LIST"].Split(new char[]{';'});
          }

          alarm_server_client = new AlarmServerClient(m_alvotix_device,
            alarm_server_user_name,
            alarm_server_password,
            url_list,
            alarm_server_rt_id,
            alarm_server_instance_id,
            alarm_server_instance_name,
            alarm_server_forced_user,
            alarm_server_definition_file_path,
            use_http_proxy ? (http_proxy) : "",
            http_proxy_user_name,
            http_proxy_password,
            http_proxy_domain);
        }
      }
      catch{}

      // Nested try: the inner catch cleans up after a failure, and the outer finally publishes the
      // stop in every case.
      try
      {
        try
        {
          if(proxy_updater != null)
          {
            proxy_updater.Start();
          }
          else
          {
            // A status variable set to -2 marks a service that was not created.
            SetProxyStatusVariable(-2);
          }

          if(jalmedor_db_store != null)
          {
            jalmedor_db_store.Start();
          }
          else
          {
            SetTorsaRixStatusVariable(-2);
          }

          if(alarm_server_client != null)
          {
            alarm_server_client.Start();
          }
          else
          {
            SetAlarmServerStatusVariable(-2);
          }

          // Created once per run over the evaluation engine; the loop refreshes alarm counts every
          // cycle.
          AlarmIndicatorsManagement alarm_indicator_management = new AlarmIndicatorsManagement(m_alvotix_device.InternalDataStore.EvalEngine);

          ClearLastKnownsFlags();
          SetStopFlowVariables();

          Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

          // Clamps the startup wait: 0 or 45 becomes 5, while 1 to 30 is kept.
          if(m_evaluation_startup_timeout < 1 || m_evaluation_startup_timeout > 30)
          {
            m_evaluation_startup_timeout = 5;
          }

          //Wait until the evaluation starts...
          if((RunMode & DeviceRunMode.RunRT) != 0)
          {
            // Accepts device values up to two minutes old and waits at most the clamped timeout.
            WaitForCommunicatedData(TimeSpan.FromMinutes(2),TimeSpan.FromSeconds(m_evaluation_startup_timeout));
          }

          RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch.Stopwatch loop_stopwatch = new RALROVO.JalmeDor.SCADA.Runtime.Shared.Stopwatch.Stopwatch();
          // Discards save requests raised during startup before the first cycle.
          ResetSaveRequest();

          // These lookups read EngineVariable without a null check, so the two stop-handshake
          // variables must exist in the project; otherwise the inner catch ends the run. The
          // force-save and last-save-time variables are null-checked below.
          IVariable stop_allowed_variable = m_alvotix_settings.Evaluation.Variables[VariablesStorage.STOP_ALLOWED_GUID].EngineVariable;
          IVariable wait_for_application_stop_variable = m_alvotix_settings.Evaluation.Variables[VariablesStorage.WAIT_FOR_APPLICATION_STOP_GUID].EngineVariable;
          IVariable force_save_variable = m_alvotix_settings.Evaluation.Variables[VariablesStorage.FORCE_SAVE_VALUES].EngineVariable;
          IVariable values_last_save_time_variable = m_alvotix_settings.Evaluation.Variables[VariablesStorage.VALUES_LAST_SAVE_TIME].EngineVariable;

          // Seeding with the current value means a force-save flag already true at start triggers
          // no save; only a change from false to true does.
          bool last_force_save_variable_value = force_save_variable != null ? force_save_variable.GetBoolValue() : false;

          // The loop ends once RunRequired is false. If the application asked to be waited for and
          // has not yet set STOP_ALLOWED, cycles continue until it does.
          while(RunRequired || (wait_for_application_stop_variable.GetBoolValue() && !stop_allowed_variable.GetBoolValue()))
          {
            // Without an authorized license, once uptime passes 3600 the loop idles in 1 s steps
            // with no reads, evaluation or writes. It still rechecks the loop condition, so Stop
            // still ends it.
            if(!m_license_info.Authorized && m_device_statistics.BasicStatistics.UpTime > 3600)
            {
              Thread.Sleep(1000);
              continue;
            }

            // The run mode is read once, so a concurrent change such as Stop adding
            // StopRequestSent cannot split one cycle between modes.
            DeviceRunMode run_mode = RunMode;
            bool was_forcedvalywritten_set_from_cl = force_save_variable != null ? force_save_variable.GetBoolValue() : false;
            // Example: force-save false in the last cycle and true now gives a save; true in both
            // cycles gives none.
            bool save_variables = !last_force_save_variable_value && was_forcedvalywritten_set_from_cl;

            if(GetSaveRequestAndIfNeedBeResetRequest() || save_variables)
            {
              // Values are saved next to the project file with the extension .vars; for example,
              // Plant.splcproj yields Plant.vars. A null directory becomes empty so Path.Combine
              // still gets a string.
              string var_path = Path.Combine(Path.GetDirectoryName(m_alvotix_settings.ProjectFileName) ?? "",Path.GetFileNameWithoutExtension(m_alvotix_settings.ProjectFileName)+".vars");

              // 1. saves current values
              m_alvotix_settings.SaveToXML(var_path,false,true,true,SaveMode.CurrentValues);

              if(values_last_save_time_variable != null)
              {
                DateTimeVariable values_last_save_time_variable_dtv = values_last_save_time_variable as DateTimeVariable;

                if(values_last_save_time_variable_dtv != null)
                {
                  // 2. actualize time of saving
                  ((IVariable)values_last_save_time_variable_dtv).SetValue(DateTime.UtcNow,ValueAttributes.NowAndGood);
                  ((IVariable)values_last_save_time_variable_dtv).CommitValue(false,true);
                }
              }
            }

            last_force_save_variable_value = was_forcedvalywritten_set_from_cl;

            // Cycle timing starts after any save, so saving time is not counted in the cycle
            // duration.
            loop_stopwatch.Start();

            if((run_mode & DeviceRunMode.RunRT) != 0)
            {
              ReadAllValues();
            }
            SetSystemVariables();
            alarm_indicator_management.UpdateAlarmCounts();

            // Without evaluation the cycle sleeps 10 ms in place of the program, so the loop does
            // not spin.
            if((run_mode & DeviceRunMode.RunEvaluation) != 0)
            {
              ExecuteProgram();
            }
            else
            {
              Thread.Sleep(10);
            }

            if((run_mode & DeviceRunMode.RunRT) != 0)
            {
              WriteChangedValues();
            }

            if((run_mode & DeviceRunMode.RunEvaluation) != 0)
            {
              // PERF_EXECUTION_SLEEP applies only to cycles that evaluate.
              Thread.Sleep(m_execution_sleep);
            }

            // ElapsedSeconds is read after the sleep above, so the recorded duration includes it.
            m_device_statistics.SetLastCycleDuration(loop_stopwatch.ElapsedSeconds);

          }

          // Normal shutdown stops the services first, then the updaters, which were started only
          // in RT mode.
          if(proxy_updater != null)
          {
            proxy_updater.Stop();
          }
          
          if(jalmedor_db_store != null)
          {
            jalmedor_db_store.Stop();
          }

          if(alarm_server_client != null)
          {
            alarm_server_client.Stop();
          }

          if((RunMode & DeviceRunMode.RunRT) != 0)
          {
            StopUpdaters();
          }
        }
        catch(Exception ex)
        {
          // Any exception inside the loop ends the run. Each cleanup step below has its own try,
          // so one failing stop does not skip the rest.
          Trace.WriteLine("Engine loop terminated: " + ex.ToString(), "Runtime");

          if(proxy_updater != null)
          {
            try{proxy_updater.Stop();}catch{}
          }

          if(jalmedor_db_store != null)
          {
            try{jalmedor_db_store.Stop();}catch{}
          }

          if(alarm_server_client != null)
          {
            try{alarm_server_client.Stop();}catch{}
          }

          if((RunMode & DeviceRunMode.RunRT) != 0)
          {
            try{StopUpdaters();}catch{}
          }
        }
      }
      finally
      {
        // Runs on every exit. MaxValue marks no current startup, and the run mode returns to None
        // so Run may start again. The optional callback runs under the stop lock, and only then
        // does the event release a Stop waiting synchronously.
        m_device_statistics.SetStartupTime(DateTime.MaxValue);
        RunMode = DeviceRunMode.None;

        lock(m_engine_stop_lock)
        {
          if(m_alvotix_engine_stopped != null)
          {
            m_alvotix_engine_stopped(this);
          }
        }

        m_device_stopped.Set();
      }
    }

    /// <summary>
    /// Splits the first URL in the string into host, port and scheme with a URI-shaped regular
    /// expression, returning empty strings and 0 when it cannot. The host stops at the first colon,
    /// slash, question mark or hash, so later entries of a semicolon-separated list fall into the
    /// path group and only the first counts. Example: scheme https, host h, port 7777 yield exactly
    /// those. A URL without a port makes int.Parse throw after host is set, so scheme stays empty.
    /// </summary>
    public static void ParseAlvoTixProxyURL(string url,out string host,out int port,out string scheme)
    {
      host = "";
      port = 0;
      scheme = "";

      try
      {
        const string url_regexp = @"^((?<scheme>[A-Za-z0-9_+.]{1,8}):)?(//)?((?<userinfo>[!-~]+)@)?(?<host>[^/?#:]*)(:(?<port>[0-9]*))?(/(?<path>[^?#]*))?(\?(?<query>[^#]*))?(#(?<fragment>.*))?";

        System.Text.RegularExpressions.RegexOptions reg_opt = System.Text.RegularExpressions.RegexOptions.ExplicitCapture;

        System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(url,url_regexp,reg_opt);

        if(m.Success && m.Groups.Count > 1)
        {
          host = m.Groups["host"].Value;
          port = int.Parse(m.Groups["port"].Value);
          scheme = m.Groups["scheme"].Value;
        }
      }
      catch{}
    }

    /// <summary>
    /// Rereads the configuration, then loads the project named by ALVOTIX_PROJECT into the
    /// settings. It returns the LoadFromXML result, which Run turns into an IOException when false.
    /// </summary>
    internal bool LoadSettings()
    {
      InitializePaths();
      bool load_ok = m_alvotix_settings.LoadFromXML(m_project_file,true,true);

      return load_ok;
   }

    /// <summary>
    /// Stops at the first error message by setting ProgramCheckError and throwing, so warnings
    /// alone let the run continue.
    /// </summary>
    private void CheckResults(CompilerResults compiler_results)
    {
      foreach(CompilerMessage message in compiler_results)
      {
        if(message.MessageType == CompilerMessageType.Error)
        {        
          m_device_statistics.SetDeviceStatus(DeviceStatus.ProgramCheckError);
          throw new ApplicationException("The given program cannot be compiled. Run aborted.");
        }
      }
    }

    /// <summary>
    /// Initializes the block-controlling variables on the data list of every channel that has a
    /// channel object, whatever the run mode.
    /// </summary>
    private void SetBlockControllingVariables()
    {
      foreach(DictionaryEntry entry in m_alvotix_settings.Channels)
      {
        AlvoTixChannels.ChannelInfo channel_info = entry.Value as AlvoTixChannels.ChannelInfo;

        if(channel_info != null && channel_info.Channel != null)
        {
          channel_info.DataList.InitializeBlockControllingVariables();
        }
      }
    }
    
    /// <summary>
    /// Collects channel errors raised while the updaters start. It holds a list only during a Run
    /// call.
    /// </summary>
    private ArrayList m_start_errors = null;

    /// <summary>
    /// Starts the engine unless it is already running; then it returns an empty array and changes
    /// nothing else. Steps: optional project load, program check for evaluation, ProgramOK and run
    /// mode, block variables, updaters for RT, evaluation startup initialization, then the
    /// background engine thread. Channel errors reported while updaters start come back as
    /// RunStartError entries and the run still starts; exceptions before the thread starts reach
    /// the caller.
    /// </summary>
    public RunStartError[] Run(bool load_settings_from_disk,DeviceRunMode run_mode)
    {
      m_start_errors = new ArrayList();

			//Engine already running ?
      if(RunMode == DeviceRunMode.None)
			{
        if(load_settings_from_disk)
        {
          try
          {
            // A false load result becomes an IOException, so both cases share the ProgramIOError
            // status below.
            if(!LoadSettings())
            {
              throw new IOException("Invalid data format.");
            }
          }
          catch(Exception ex)
          {
            if(ex is IOException)
            {
              m_device_statistics.SetDeviceStatus(DeviceStatus.ProgramIOError);
            }
            throw ex;
          }
        }
        
        if((run_mode & DeviceRunMode.RunEvaluation) != 0)
        {
          ClearBadCommsOfNonHWVariables();
          // Initialization for the initial download fills CompilerResults, which is checked before
          // anything else starts.
          m_alvotix_device.InternalDataStore.EvalEngine.InitializeExpressions(InitializationReason.InitialProgramDownload,null);
          CheckResults(m_alvotix_device.InternalDataStore.EvalEngine.CompilerResults);
        }
        
        m_device_statistics.SetDeviceStatus(DeviceStatus.ProgramOK);
        // Setting RunMode also writes the run mode system variable.
        RunMode = run_mode;      

        //block controling variables are set regardless the versatile-setting
        SetBlockControllingVariables();

        if((RunMode & DeviceRunMode.RunRT) != 0)
        {
          try
          {
            foreach(DictionaryEntry entry in m_alvotix_settings.Channels)
            {
              AlvoTixChannels.ChannelInfo channel_info = entry.Value as AlvoTixChannels.ChannelInfo;

              if(channel_info != null && channel_info.Channel != null)
              {
                channel_info.Channel.Host = m_host_type;
                // Channel errors go into m_start_errors only while updaters start; the handler is
                // removed in finally whatever happens.
                channel_info.Channel.OnError += new ErrorDelegate(Channel_OnError);
              }
            }

            StartUpdaters(m_alvotix_device.InternalDataStore);
          }
          catch
          {
            // On a failed start, updaters already running are stopped and the run mode returns to
            // None before the exception is rethrown.
            try{StopUpdaters();}catch{}
            RunMode = DeviceRunMode.None;
            throw;
          }
          finally
          {
            foreach(DictionaryEntry entry in m_alvotix_settings.Channels)
            {
              AlvoTixChannels.ChannelInfo channel_info = entry.Value as AlvoTixChannels.ChannelInfo;

              if(channel_info != null && channel_info.Channel != null)
              {
                channel_info.Channel.OnError -= new ErrorDelegate(Channel_OnError);
              }
            }
          }
        }

        if((RunMode & DeviceRunMode.RunEvaluation) != 0)
        {
          // The second initialization, for runtime startup, hands the evaluation engine
          // SetSaveRequest so the program can schedule a save.
          m_alvotix_device.InternalDataStore.EvalEngine.InitializeExpressions(InitializationReason.RuntimeEvaluationStartup,new SetSaveRequestDelegate(SetSaveRequest));
        }
        

        // Infinity marks that no cycle has been measured yet; the loop records the first real
        // value.
        m_device_statistics.SetLastCycleDuration(double.PositiveInfinity);
        Thread thread = new Thread(new ThreadStart(Execute));
        // A background thread does not keep the process alive on exit.
        thread.IsBackground = true;
        thread.Name = "AlvoTixEngine thread.";
        // RunRequired and the event reset both happen before the thread starts, so the loop
        // condition holds on its first check and a Stop cannot see a stale signal.
        RunRequired = true;
        m_device_statistics.SetStartupTime(DateTime.UtcNow);
		    this.m_device_stopped.Reset();
        thread.Start();
			}

      // m_start_errors is set to null after copying, so it stays null between Run calls.
      RunStartError[] errors = new RunStartError[m_start_errors.Count];

      m_start_errors.CopyTo(errors);
      m_start_errors = null;

      return errors;
    }

    /// <summary>
    /// Sets quality to Bad on every variable not of hardware origin, replacing all other quality
    /// bits; hardware variables keep theirs. Run calls it before initializing the program for
    /// evaluation.
    /// </summary>
    private void ClearBadCommsOfNonHWVariables()
    {
      foreach(DictionaryEntry entry in m_alvotix_device.InternalDataStore.VariablesStore)
      {
        VariableItem item = entry.Value as VariableItem;

        if(item != null && item.VariableOrigin != VariableOrigin.Hw)
        {
          ValueAttributes val_attrs = item.EngineVariable.ValueAttrs;

          val_attrs.RuntimeAttributes.Quality = ValueQuality.Bad;

          item.EngineVariable.ValueAttrs = val_attrs;
        }
      }
    }

    /// <summary>
    /// Stops, then always saves current values.
    /// </summary>
    public void Stop(AlvoTixEngineStoppedDelegate engine_stopped)
    {
      Stop(engine_stopped,true);
    }

    /// <summary>
    /// Stop handshake. Unless the application asked to be waited for, STOP_ALLOWED is set at once,
    /// and STOP_REQUEST is always set so the program can see the request. If the engine is running
    /// and no stop was sent yet, StopRequestSent is added and RunRequired cleared. With a null
    /// callback this call blocks until the engine thread has ended; otherwise it returns and the
    /// callback runs on the engine thread. A second Stop while one is pending neither waits nor
    /// replaces the callback, and with save_data the values are written even if the engine was not
    /// running.
    /// </summary>
    public void Stop(AlvoTixEngineStoppedDelegate engine_stopped,bool save_data)
    {
      IVariable wait_for_application_stop_variable = m_alvotix_settings.Evaluation.Variables[VariablesStorage.WAIT_FOR_APPLICATION_STOP_GUID].EngineVariable;
      IVariable stop_allowed_variable = m_alvotix_settings.Evaluation.Variables[VariablesStorage.STOP_ALLOWED_GUID].EngineVariable;
      IVariable stop_request_variable = m_alvotix_settings.Evaluation.Variables[VariablesStorage.STOP_REQUEST_GUID].EngineVariable;

      if(!wait_for_application_stop_variable.GetBoolValue())
      {
        stop_allowed_variable.SetBoolValue(true,ValueAttributes.NowAndGood);
        stop_allowed_variable.CommitValue(false,true);
      }
      
      stop_request_variable.SetBoolValue(true,ValueAttributes.NowAndGood);
      stop_request_variable.CommitValue(false,true);

      if(RunRequired)
      {
        if((RunMode & DeviceRunMode.StopRequestSent) != DeviceRunMode.StopRequestSent)
        {
          RunMode |= DeviceRunMode.StopRequestSent;
			    if(engine_stopped==null) 
			    { 
			      RunRequired = false; 
				    this.m_device_stopped.WaitOne();
			    } 
			    else 
			    { 
			      // The callback is stored before RunRequired is cleared, so the engine thread
			      // cannot finish without seeing it.
			      EngineStopped = engine_stopped; 
			      RunRequired = false; 
			    }
        }
      }

      //if we have called the Stop method, for sure we want to save all current values to file

      if(save_data)
      {
        string var_path = Path.Combine(Path.GetDirectoryName(m_alvotix_settings.ProjectFileName) ?? "",Path.GetFileNameWithoutExtension(m_alvotix_settings.ProjectFileName)+".vars");
        m_alvotix_settings.SaveToXML(var_path,false,true,false,SaveMode.CurrentValues);
      }
    }

    private AlvoTixSettings m_alvotix_settings = null;

    public AlvoTixSettings PLCSettings
    {
      get
      {
        return m_alvotix_settings;
      }
    }

    /// <summary>
    /// Holds combined flags such as RunRT, RunEvaluation and StopRequestSent; None means stopped.
    /// </summary>
    private RALROVO.AlvoTix.DataAccess.DeviceRunMode m_device_run_mode = RALROVO.AlvoTix.DataAccess.DeviceRunMode.None;

    public RALROVO.AlvoTix.DataAccess.DeviceRunMode RunMode
    {
      get
      {
        lock(m_running_lock)
        {
          return m_device_run_mode;
        }
      }
      // The setter writes the new flags into the run mode system variable while still holding the
      // lock, so the variable follows every change in order.
      set
      {
        lock(m_running_lock)
        {
          m_device_run_mode = value;
          SetRunModeVariable((int)m_device_run_mode);
        }
      }
    }

    /// <summary>
    /// Serves remote file-manager requests: each command type fills its own part of the result.
    /// Most file errors come back inside FileOperationResult rather than being thrown. An unknown
    /// command type returns a result carrying only the command.
    /// </summary>
    public RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandResult ExecuteFileManagerCommand(RALROVO.AlvoTix.DataAccess.Client.FileManagerCommand command,CancelFileTransferDelegate cancel_file_transfer)
    {
      RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandResult command_result = new RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandResult(command.Command);
      
      switch(command.Command)
      {
        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.GetLogicalDrives:
        {
          command_result.LogicalDrives = System.Environment.GetLogicalDrives();
        }
        break;

        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.GetDeviceEnvironment:
        {
          RALROVO.AlvoTix.DataAccess.Client.DeviceEnvironment device_environment;

          device_environment.DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;

          try
          {
            // If the current directory cannot be read, a single backslash is reported instead.
            device_environment.DeviceDirectory = System.IO.Directory.GetCurrentDirectory()+System.IO.Path.DirectorySeparatorChar;
          }
          catch
          {
            device_environment.DeviceDirectory = @"\";
          }

          device_environment.ConfigurationFile = @"alvotix.config";

          command_result.DeviceEnvironment = device_environment;
        }
        break;

        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.GetLocalPathContents:
        {
          try
          {
            command_result.FileItems = RALROVO.AlvoTix.DataAccess.Client.FileManagerCommand.ScanFiles(command.CommandPath);
          }
          catch(Exception ex)
          {
            command_result.FileOperationResult = RALROVO.AlvoTix.DataAccess.Client.FileOperationResult.CreateFileOperationResult(ex);
          }
        }
        break;

        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.GetLastFileOperationResult:
        {
          command_result.FileOperationResult = RALROVO.AlvoTix.DataAccess.Client.FileOperationResult.CreateFileOperationResult(command.FileOperation.LastException);
        }
        break;

        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.DeleteFile:
        {
          System.Exception ex = RALROVO.AlvoTix.DataAccess.Client.FileManagerCommand.DeleteFile(command.FileOperation);
          command_result.FileOperationResult = RALROVO.AlvoTix.DataAccess.Client.FileOperationResult.CreateFileOperationResult(ex);
        }
        break;

        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.PrepareFileToSend:
        {
          // Unlike SendFileToClient below, this call has no try, so an exception from
          // PrepareFileToSend reaches the caller.
          command_result.FileOperation = RALROVO.AlvoTix.DataAccess.Client.FileManagerCommand.PrepareFileToSend(command.FileOperation.FileName,command.FileOperation.LocalDirectory,command.FileOperation.RemoteDirectory,true);
        }
        break;

        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.RecvFileFromClient:
        {
          // the request has saved the file that came with it
          command_result.FileOperationResult = RALROVO.AlvoTix.DataAccess.Client.FileOperationResult.CreateFileOperationResult(command.FileOperation.LastException);
        }
        break;

        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.SendFileToClient:
        {
          // the response carries the file after it
          try
          {
            command_result.FileOperation = RALROVO.AlvoTix.DataAccess.Client.FileManagerCommand.PrepareFileToSend(command.FileOperation.FileName,command.FileOperation.LocalDirectory,command.FileOperation.RemoteDirectory,true);
          }
          catch(Exception ex)
          {
            command_result.FileOperationResult = RALROVO.AlvoTix.DataAccess.Client.FileOperationResult.CreateFileOperationResult(ex);
          }
        }
        break;

        case RALROVO.AlvoTix.DataAccess.Client.FileManagerCommandType.DoDirectoryOperation:
        {
          System.Exception ex = RALROVO.AlvoTix.DataAccess.Client.FileManagerCommand.DoDirectoryOperation(command.DirectoryOperation);
          command_result.FileOperationResult = RALROVO.AlvoTix.DataAccess.Client.FileOperationResult.CreateFileOperationResult(ex);
        }
        break;

        default:
        break;
      }

      return command_result;
    }

    /// <summary>
    /// Channel callback after a value was written. An item still waiting for its write moves on to
    /// waiting for a read, under the item's SyncRoot so the change does not interleave with other
    /// changes made under that lock.
    /// </summary>
    private void CommunicationVariable_OnValueWrittenToChannel(CommunicationVariable comm_variable)
    {
      VariableItem variable_item = m_comm_var_to_item[comm_variable] as VariableItem;

      if(variable_item != null)
      {
        lock(variable_item.SyncRoot)
        {
          if(variable_item.CurrentWritingState == WritingState.Waiting)
          {
            variable_item.WaitForRead();
          }
        }
      }
    }

    /// <summary>
    /// Channel callback after a read. An item whose write is done returns to no writing state,
    /// which lets ReadAllValues and WriteChangedValues handle it again; items in any other state
    /// are left alone.
    /// </summary>
    private void CommunicationVariable_OnValueReadFromChannel(CommunicationVariable comm_variable)
    {
      VariableItem variable_item = m_comm_var_to_item[comm_variable] as VariableItem;

      if(variable_item != null)
      {
        lock(variable_item.SyncRoot)
        {
          if(variable_item.CurrentWritingState == WritingState.WriteDone)
          {
            variable_item.ResetWriteState();
          }
        }
      }
    }

    /// <summary>
    /// Records the channel's exception message as a start error. It is hooked only while Run starts
    /// the updaters.
    /// </summary>
    private void Channel_OnError(IDataUpdateChannel channel,Exception exception)
    {
      RunStartError error;
      error.Error = exception.Message;

      m_start_errors.Add(error);
    }

    /// <summary>
    /// Forwards the variable list and priority period to every running updater, casting each to
    /// IClientUpdater. With no updaters running, nothing happens.
    /// </summary>
    public void SetHwPriorityUpdate(System.Guid [] variableGuids, System.TimeSpan priorityUpdatePeriod)
    {
      foreach(IClientUpdater client_updater in m_data_updaters)
      {
        ((IDataUpdater)client_updater).SetHwPriorityUpdate(variableGuids,priorityUpdatePeriod);
      }
    }
  }
}
