/*
 * Polls devices over an asynchronous channel, logging in only when needed and reading each value
 * group with a telegram that the group built earlier. Init creates the parser on the channel and
 * picks the diagnostics group of the first device. Before each request, ReadFromDevice refreshes
 * that group from counters the read path keeps (login state, last attempt and success times,
 * values received); it does so when ten seconds have passed since the last refresh or when the
 * diagnostics group itself is being polled. A read or write failure clears the login flag, so the
 * next call logs in again, and a read failure also marks the group's values bad. Login settings
 * and the pause between requests are persisted as attributes before the base state.
 */
using System;
using RALROVO.Core.Logging;
using RALROVO.Core.Runtime;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SplcNative
{
    [SerializationGuid("B9A5038F-8803-4991-81E9-106A7838F51C")]
    public class SplcNativeDriver : AsyncDriverWithAsyncChannel<SplcDevice, SplcReadGroup, SplcReadElement, SplcWriteElement>
    {
        /// <summary>
        /// Local-time stamp of the latest read attempt, taken after the diagnostics step; it stays
        /// MinValue until the first request.
        /// </summary>
        DateTime m_LastRequestAttempt = DateTime.MinValue;
        /// <summary>
        /// Set only after ReadDataResponse completes for a value group.
        /// </summary>
        DateTime m_LastSuccessfulRequestAttempt = DateTime.MinValue;
        /// <summary>
        /// Element count of the last successful value group; any read error resets it to 0.
        /// </summary>
        int m_LastRequestReceivedValues = 0;
        /// <summary>
        /// Null when there are no devices or the first device has no diagnostics group, and in that
        /// case the diagnostics step is skipped.
        /// </summary>
        SplcDiagnosticsReadGroup m_DiagnosticGroup;
        /// <summary>
        /// UTC time of the last diagnostics refresh; starting at MinValue makes the first read
        /// refresh at once.
        /// </summary>
        DateTime m_LastDiagnosticsUpdate = DateTime.MinValue;
        /// <summary>
        /// Longest gap between diagnostics refreshes while other groups are being polled.
        /// </summary>
        TimeSpan DiagnosticsUpdatePeriod = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Whether the parser session is logged in. Read and write both log in when this is false,
        /// and any error in either sets it back to false.
        /// </summary>
        bool m_Logged = false;

        Splc.Parser m_Parser;
              
        /// <summary>
        /// Runs after base.Init. It re-creates the parser on m_Channel and clears the login flag,
        /// so the first read or write logs in.
        /// </summary>
        void InitRuntime()
        {            
            m_Logged = false;

            m_Parser = new Splc.Parser(m_Channel);

            // Only the first device is searched for a diagnostics group.
            if (m_Devices.Length > 0)
            {
                m_DiagnosticGroup = m_Devices[0].FindGroup(x => x is SplcDiagnosticsReadGroup) as SplcDiagnosticsReadGroup;
            }
        }
             
        /// <summary>
        /// Polls one group: it waits the configured pause, refreshes diagnostics when due, then
        /// logs in if needed and reads a value group. No exception escapes: errors are traced, and
        /// the login flag and received-value counter are reset.
        /// </summary>
        protected override async Task ReadFromDevice(SplcDevice device, SplcReadGroup readGroup)
        {
            try
            {
                // This pause runs before every group, the diagnostics group included.
                await AsyncSleepTimeBase50ms.Sleep(m_Sleeper, m_PauseBetweenRequests);
                
                // Example: with the 10 s period, polling a value group 12 s after the last refresh
                // refreshes diagnostics first and then goes on to the request. Polling the
                // diagnostics group itself always refreshes it and returns.
                if (m_DiagnosticGroup != null &&
                    (DateTime.UtcNow - m_LastDiagnosticsUpdate > DiagnosticsUpdatePeriod || readGroup == m_DiagnosticGroup))
                {
                    // The second argument is true when another group triggered the refresh, and
                    // that makes ProcessDiagnosticsGroup launch each element's update callback
                    // itself.
                    ProcessDiagnosticsGroup(m_DiagnosticGroup, readGroup != m_DiagnosticGroup);
                    m_LastDiagnosticsUpdate = DateTime.UtcNow;

                    //when reading diagnostic group no request to device should be sent
                    if (readGroup == m_DiagnosticGroup)
                        return;
                }

                // The stamp is taken before login, so it also records attempts that fail at login
                // or during the read.
                m_LastRequestAttempt = DateTime.Now;

                // A failed login throws, and the catch turns that into bad quality for this group.
                if (!m_Logged)
                {
                    m_Logged = await m_Parser.Login(m_LoginName, m_Password);

                    if (!m_Logged)
                        throw new System.UnauthorizedAccessException("Could not log in.");
                }

                // A group that is neither a value group nor the diagnostics group passes through
                // without a request once login succeeds.
                if (readGroup is SplcValueReadGroup)
                {
                    SplcValueReadGroup group = readGroup as SplcValueReadGroup;

                    //Parse the response and write values from it in corresponding elements
                    await m_Parser.ReadDataResponse(group.PrecalculatedTelegram, group, m_UsePlcValueAttributes);
                    // Counts the group's configured elements, not the values parsed from the
                    // reply.
                    m_LastRequestReceivedValues = group.ElementsCount;
                    m_LastSuccessfulRequestAttempt = DateTime.Now;
                }                
            }
            catch (Exception exc)
            {
                SocketException socketErr = exc as SocketException;
                InvalidOperationException invalidOperationErr = exc as InvalidOperationException;

                // Socket and invalid-operation errors are traced by their message only; any other
                // exception is traced whole.
                var errMsg = socketErr != null || invalidOperationErr != null ? (object)(socketErr?.Message ?? invalidOperationErr?.Message) : exc;

                // Diagnostic elements keep the values built from local counters. Every element of
                // any other group gets Bad|CommError quality, which GetValue reports as ComError.
                if (readGroup != m_DiagnosticGroup)
                {
                    int count = readGroup.ElementsCount;

                    for (int i = 0; i < count; i++)
                        readGroup.GetElement(i).m_ValueFromDriver.Quality = ValueQuality.Bad | ValueQuality.CommError;
                }

                Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Reading from device error: {0}", errMsg);

                // Forces a fresh login on the next read or write.
                m_Logged = false;
                //reset the last request received values property
                m_LastRequestReceivedValues = 0;
            }
        }

        /// <summary>
        /// Logs in if needed and passes the queued item to the parser. Errors are traced and clear
        /// the login flag but are not rethrown.
        /// </summary>
        protected override async Task WriteToDevice(WriteQueueItem<SplcReadGroup, SplcReadElement, SplcWriteElement> elementToWrite)
        {
            try
            {
                if (!m_Logged)
                {
                    m_Logged = await m_Parser.Login(m_LoginName, m_Password);

                    if (!m_Logged)
                        throw new System.UnauthorizedAccessException("Could not log in.");
                }

                await m_Parser.WriteSetValues(elementToWrite);
            }
            catch (Exception exc)
            {
                SocketException socketErr = exc as SocketException;
                InvalidOperationException invalidOperationErr = exc as InvalidOperationException;

                var errMsg = socketErr != null || invalidOperationErr != null ? (object)(socketErr?.Message ?? invalidOperationErr?.Message) : exc;

                Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Write to device error: {0}", errMsg);

                m_Logged = false;
            }
        }

        /// <summary>
        /// Builds a fresh value for each diagnostics element from the driver's counters,
        /// timestamped now in UTC. Quality is Good when logged in and Bad|Uncertain|CommError
        /// otherwise. Elements with an unrecognised ID are left untouched.
        /// </summary>
        void ProcessDiagnosticsGroup(SplcDiagnosticsReadGroup diagGroup, bool launchUpdateManually)
        {
            int count = diagGroup.ElementsCount;

            for (int i = 0; i < count; i++)
            {
                SplcReadElement element = diagGroup.GetElement(i);
                VariableValue temp = new VariableValue();
                temp.Timestamp = DateTime.UtcNow;
                temp.Quality = m_Logged ? ValueQuality.Good : ValueQuality.Bad | ValueQuality.Uncertain | ValueQuality.CommError;
                
                // All three IDs report the same login flag.
                if (element.Addr.Id == SplcElementAddr.DiagnosticLoggedInGUID ||
                        element.Addr.Id == SplcElementAddr.DiagnosticConnectedOnlyGUID ||
                        element.Addr.Id == SplcElementAddr.DiagnosticConnectedGUID)
                {
                    temp.Value = m_Logged;
                    temp.VarType = VariableType.VT_Bool;
                }
                else if (element.Addr.Id == SplcElementAddr.DiagnosticLastRequestAttemptTimeGUID)
                {
                    temp.Value = m_LastRequestAttempt;
                    temp.VarType = VariableType.VT_DateTime;
                }
                else if (element.Addr.Id == SplcElementAddr.DiagnosticLastRequestReceivedValuesGUID)
                {
                    // Boxed as Int64 so that ConvertToInt64 and the other converters can unbox it
                    // under VT_Int64.
                    temp.Value = (Int64)m_LastRequestReceivedValues;
                    temp.VarType = VariableType.VT_Int64;
                }
                else if (element.Addr.Id == SplcElementAddr.DiagnosticLastSuccessfullRequestTimeGUID)
                {
                    temp.Value = m_LastSuccessfulRequestAttempt;
                    temp.VarType = VariableType.VT_DateTime;
                }
                else if (element.Addr.Id == SplcElementAddr.DiagnosticTestGUID)
                {
                    // Pseudo-random value from a generator seeded with the current millisecond
                    // (0–999).
                    temp.Value = (double)new Random(DateTime.UtcNow.Millisecond).Next();
                    temp.VarType = VariableType.VT_Double;
                }
                else continue; //unknown diagnostic element - ignore it                

                // Replaces the whole stored value; the element's getter reads quality and
                // timestamp from it.
                element.m_ValueFromDriver = temp;

                if(launchUpdateManually)
                    element.LaunchUpdateCallback(false);
            }
        }

        string m_LoginName;
        /// <summary>
        /// Gets or sets the log\username for the listener server login.
        /// </summary>
        public string LoginName
        {
            get { return m_LoginName; }
            set { m_LoginName = value; }
        }

        string m_Password;
        /// <summary>
        /// Gets or sets the psw\pass-word for the listener server login.
        /// </summary>
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        bool m_UsePlcValueAttributes;
        /// <summary>
        /// Gets or sets value indicating wether SPLC values should be send with value type attributes.
        /// This option should be set true if the server cannot reliably determine what value 
        /// types to pass its variables to all BSone clients.
        /// </summary>
        public bool UsePlcValueAttributes
        {
            get { return m_UsePlcValueAttributes; }
            set { m_UsePlcValueAttributes = value; }
        }

        /// <summary>
        /// Awaited before every read, the diagnostics group included; ReadFrom defaults it to 100
        /// ms.
        /// </summary>
        TimeSpan m_PauseBetweenRequests;
        /// <summary>
        /// Gets or sets the interval to wait before each try to read from remote device.
        /// </summary>
        public TimeSpan PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        /// <summary>
        /// Runs the module license check once, before the type is first used.
        /// </summary>
        static SplcNativeDriver()
        {
            ProductLicense.CheckModuleLicense();
        }

        public SplcNativeDriver()
            :
            base(null)
        {
        }

        public SplcNativeDriver(IAsyncCommunicationChannel channel, string loginName, string password, bool usePlcValueAttributes, TimeSpan pauseBetweenRequests)
            : base(channel)
        {
            m_LoginName = loginName;
            m_Password = password;
            m_UsePlcValueAttributes = usePlcValueAttributes;
            m_PauseBetweenRequests = pauseBetweenRequests;
        }
       
        /// <summary>
        /// base.Init runs first, and InitRuntime then reads m_Channel and m_Devices.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            InitRuntime();            
        }

        protected override void Destroy()
        {
            // Disposes the parser created in InitRuntime.
            m_Parser.Dispose();
        }

        /// <summary>
        /// Driver attributes are read before the base state, the same order WriteTo writes them.
        /// The defaults are an empty login, value attributes on and a 100 ms pause.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            m_LoginName = reader.ReadValueAsAttribute<string>("http://schemas.example/rt2com", "logName", String.Empty);
            m_Password = reader.ReadValueAsAttribute<string>("http://schemas.example/rt2com", "psw", String.Empty);
            m_UsePlcValueAttributes = reader.ReadValueAsAttribute<bool>("http://schemas.example/rt2com", "usePlcValAttribs", true);
            m_PauseBetweenRequests = reader.ReadValueAsAttribute<TimeSpan>("http://schemas.example/rt2com", "pause", TimeSpan.FromMilliseconds(100.0));

            base.ReadFrom(reader);
        }
        
        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://schemas.example/rt2com", "logName", m_LoginName);
            writer.WriteValueAsAttribute<string>("http://schemas.example/rt2com", "psw", m_Password);
            writer.WriteValueAsAttribute<bool>("http://schemas.example/rt2com", "usePlcValAttribs", m_UsePlcValueAttributes);
            writer.WriteValueAsAttribute<TimeSpan>("http://schemas.example/rt2com", "pause", m_PauseBetweenRequests);
            base.WriteTo(writer);
        }
    }
}
