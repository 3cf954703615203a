/*
 * Runs the messaging engine as a Windows service. CreateAndStartEngine2 reads connection settings
 * from appSettings, builds an EngineOrchestrator, retries every two seconds until construction
 * succeeds, then starts it. Lauch stores the instance fields and hands the service to
 * ServiceBase.Run. OnStart builds the engine on a background thread and sets a ten-second watchdog
 * timer. OnStop disposes the timer and stops the engine if one was built. The console host in
 * Program reuses CreateAndStartEngine2.
 */
namespace RALROVO.AlarmServer.Messaging.Host
{
    using System;
    using System.Configuration;
    using System.ServiceProcess;
    using RALROVO.AlarmServer.Messaging.EngineV2;
    using RALROVO.Core.Access.Client;
    using RALROVO.Core.Access.Server;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.ComponentModel;

    class MessagingWinService : ServiceBase
    {
        /// <summary>
        /// Written by the background thread started in OnStart and read by the timer callback and
        /// OnStop. It stays null while construction is retrying, or for good when settings are
        /// missing.
        /// </summary>
        private EngineOrchestrator m_Engine2;
        private Timer m_EngineRunCheck;
        private string m_InstanceName;
        private bool m_ConfigFileSpecified;
        private IContainer components;

        internal static EngineOrchestrator CreateAndStartEngine2()
        {
            string host = null;
            string domainServiceHost = null;
            string password = null;
            string asUser = null;
            string provider = null;
            // Any exception while reading appSettings is swallowed, leaving the affected values
            // null so the check below reports them as missing.
            try
            {
                host = ConfigurationManager.AppSettings["asHost"];
                domainServiceHost = ConfigurationManager.AppSettings["dsHost"];
                password = ConfigurationManager.AppSettings["asAuthPasswd"];
                asUser = ConfigurationManager.AppSettings["asAuthUser"];
                provider = ConfigurationManager.AppSettings["messagingClientId"];
            }
            catch { }
# pragma warning disable RECS0090, RECS0017
            // All five keys are required. If any is absent, the expected configuration layout is
            // logged and null is returned without retrying, so every caller must cope with a null
            // engine.
            if (host == null || password == null || asUser == null || provider == null || domainServiceHost == null)
            {
                MessagingEngineTrace.LogError("ENGINE_HOST","Messaging client needs specified address of an alarm server.\r\nconfiguration file should contain at least:\r\n\r\n<?xml version=1.0 encoding=utf-8 ?>\r\n<configuration>\r\n  <appSettings>\r\n"
                    + "\t\t<add key=\"engineVersion\" value=\"2 or 1\" />\r\n"
                    + "\t\t<add key=asHost value=net.tcp://localhost:8510/JalmeDorAlarmServer />\r\n"
                    + "\t\t<add key=dsHost value=net.tcp://localhost:8501/JalmeDorDomainEditor />\r\n"
                    + "\t\t<add key=asAuthUser value=xxx />\r\n"
                    + "\t\t<add key=asAuthPasswd value=xxx />\r\n"
                    + "\t\t<add key=defineWcfChannel value=true />\r\n"
                    + "\t\t<add key=messagingClientId value=yyyy />\r\n"
                    + "  </appSettings>\r\n</configuration>");

                return null;
            }
# pragma warning restore RECS0090, RECS0017
            // The configured user and password are wrapped as clear text and used both for the
            // client credentials and for the alarm server identity.
            var asPass = new PasswordEntry(PasswordEncoding.ClearText, password);
            var clCred = new ServerCredentials(asUser, asPass);
            var asIden = new ServerIdentity(host, asUser, new PasswordEntry(PasswordEncoding.ClearText, password));
            // The domain service identity does not use the configured user; it is built from a
            // fixed admin account.
            var dsIden = new ServerIdentity(domainServiceHost, "admin", new PasswordEntry(PasswordEncoding.ClearText, "PASSWORD_PLACEHOLDER"));

            // Construction is retried without limit. Serialization failures and any other
            // exception are logged with a UTC timestamp and followed by a two-second pause, so
            // this call blocks until an engine is built.
            bool again = false;
            EngineOrchestrator result = null;
            do
            {
                try
                {
                    again = false;
                    // The engine's cached state is kept under the local application data folder,
                    // in JalmeDor\Messaging\stateCache.
                    var fileInfo = new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"JalmeDor\Messaging\stateCache"));
                    result = new EngineOrchestrator(asIden, dsIden, "AlarmServerAccess", clCred, provider, fileInfo);
                }
                catch (RalrovoSerializationException exc)
                {
                    again = true;
                    MessagingEngineTrace.LogError("ENGINE_HOST", string.Format("{0}, an error occured during reading of configuration .. \n{1}", DateTime.UtcNow, exc.Message));

                    // wait two seconds
                    System.Threading.Thread.Sleep(2000);
                }
                catch (Exception exc)
                {
                    again = true;
                    MessagingEngineTrace.LogError("ENGINE_HOST", string.Format("{0}, an error occured during engine construction, falling to sleep for a while .. \n{1}", DateTime.UtcNow, exc.Message));

                    // wait two seconds
                    System.Threading.Thread.Sleep(2000);
                }
            }
            while (again);

            // Reached only after the loop exits with a constructed engine, so result is not null
            // here.
            result.StartServer();
            MessagingEngineTrace.LogEvent(TraceEventType.Start, "ENGINE_HOST", "Alarm serever messaging client started.");
            return result;
        }

        /// <summary>
        /// ServiceBase.Run blocks until the service stops. The instance name and config flag are
        /// assigned before it so they are already set when OnStart runs.
        /// </summary>
        internal static void Lauch(string instanceName, bool configFileSpecified)
        {
            MessagingWinService service = new MessagingWinService();
            service.m_InstanceName = instanceName;
            service.m_ConfigFileSpecified = configFileSpecified;
            ServiceBase.Run(service);
        }

        public MessagingWinService()
        {
            this.InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Engine construction retries on a background thread, so OnStart returns at once and
            // m_Engine2 stays null until an engine is built.
            new Thread(() => this.m_Engine2 = CreateAndStartEngine2()) { IsBackground = true }.Start();

            // setup a timer that will monitor the state of the engine
            // and throw an exception if it quits working
            this.m_EngineRunCheck = new Timer(delegate
            {
# pragma warning disable RECS0090, RECS0017
                // The first check runs ten seconds after OnStart and then every ten seconds. A
                // null engine means construction is still retrying or settings were missing, so
                // there is nothing to check yet.
                if (this.m_Engine2 == null)
# pragma warning restore RECS0090, RECS0017
                {
                    return;
                }
                if (this.m_Engine2.CurrentState == EngineState.Error)
                {
                    // The exception is thrown on a thread-pool timer thread, where it goes
                    // unhandled and ends the process. This is how an engine in the Error state
                    // takes the service down.
                    throw new ApplicationException("the engine has exited unexpectedly");
                }
            }, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
        }

        protected override void OnStop()
        {
            // remove the timer
            this.m_EngineRunCheck.Dispose();

            // The engine can still be null if construction never finished, in which case there is
            // nothing to stop.
            if (this.m_Engine2 != null)
            {
                this.m_Engine2.StopServer();
                this.m_Engine2 = null;
                MessagingEngineTrace.LogEvent(TraceEventType.Stop, "ENGINE_HOST", "Server stopped");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) 
			{
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName is fixed here and does not depend on the instance name passed to Lauch.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "MessagingWinService";
        }
    }
}
