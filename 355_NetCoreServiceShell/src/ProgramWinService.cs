/*
 * Runs a .NET Core program, a dll started through dotnet or an executable, as a child process of a
 * Windows service, and ends it with Ctrl+C before falling back to a kill. OnStart and OnStop hand
 * their work to background threads and coordinate through the volatile m_Running and m_Stopping
 * flags. Once started, a one-second timer polls the child; if it is gone while no stop is under
 * way, UnexpectedProcessExited ends the process. A console-host mode runs the same start and stop
 * around a wait for Enter.
 */
using System;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace NetCoreServiceShell
{
    internal class ProgramWinService : System.ServiceProcess.ServiceBase
    {
        private bool m_Disposed = false;

        private Process m_NetCoreService;
        private FileInfo m_ServiceHostFile;
        private ServiceHostFileType m_ServiceHostFileType;
        private bool m_RunAsConsoleHost;
        private string m_InstanceName;
        /// <summary>
        /// Guards against overlapping poll callbacks when one tick runs longer than the one-second
        /// period.
        /// </summary>
        private volatile bool m_CheckProcesLifeCallbackRunning;
        /// <summary>
        /// Set by the start thread when it finishes, success or not; OnStop waits on it before
        /// stopping the child.
        /// </summary>
        private volatile bool m_Running;
        /// <summary>
        /// Set once a deliberate stop begins, so the poll callback no longer treats the child's
        /// exit as unexpected and OnStop acts only once.
        /// </summary>
        private volatile bool m_Stopping;
        private Timer m_Timer;
        private System.ComponentModel.IContainer components;

        public enum ServiceHostFileType
        {
            dll,
            exe,
            autodetect
        }

        private delegate bool ConsoleCtrlDelegate(CtrlTypes CtrlType);
        private enum CtrlTypes : uint
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GenerateConsoleCtrlEvent(CtrlTypes sigevent, int dwProcessGroupId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll")]
        static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern bool FreeConsole();

        [DllImport("User32.dll")]
        static extern int SetForegroundWindow(IntPtr point);

        public ProgramWinService()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Builds the service instance in service mode and hands it to the service dispatcher; Run
        /// blocks until the service has stopped.
        /// </summary>
        internal static void LaunchAsService(string instanceName, FileInfo serviceHostFile, ServiceHostFileType serviceHostFileType)
        {
            ProgramWinService programService = new ProgramWinService();
            programService.m_InstanceName = instanceName;
            programService.m_ServiceHostFile = serviceHostFile;
            programService.m_ServiceHostFileType = serviceHostFileType;
            programService.m_RunAsConsoleHost = false;

            System.ServiceProcess.ServiceBase.Run(new ProgramWinService[] { programService });
        }


        /// <summary>
        /// Runs the child in the foreground: start, wait for Enter, stop. The last ReadLine in
        /// finally keeps the console open so the logged outcome can be read.
        /// </summary>
        internal static void LaunchAsConsoleHost(FileInfo serviceHostFile, ServiceHostFileType serviceHostFileType)
        {
            try
            {
                ProgramWinService programService = new ProgramWinService();
                programService.m_ServiceHostFile = serviceHostFile;
                programService.m_ServiceHostFileType = serviceHostFileType;
                programService.m_RunAsConsoleHost = true;
                programService.StartProcess();
                ProgramTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Press enter to stop the Net.core process");
                Console.ReadLine();
                programService.m_Stopping = true;
                programService.StopProcess();
            }
            catch (Exception x)
            {
                ProgramTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "Net.core process ERROR: {0}", x);
            }
            finally
            {
                ProgramTraceSource.Engine.Flush();
                Console.ReadLine();
            }
        }


        private void StartProcess()
        {
            ProgramTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Net.core process is going to start");
            ProgramTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Net.core process -> File: {0}", m_ServiceHostFile.Name);
            ProgramTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Net.core process -> FileType: {0}", m_ServiceHostFileType);
            ProgramTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Net.core process -> Directory context: {0}", m_ServiceHostFile.DirectoryName);

            try
            {
                // Example: autodetect with App.EXE lowercases to .exe and runs the file directly,
                // while app.dll or any other extension runs as dotnet app.dll.
                bool asDLL = m_ServiceHostFileType == ServiceHostFileType.dll || (     m_ServiceHostFileType == ServiceHostFileType.autodetect
                                                                                    && m_ServiceHostFile.Extension.ToLower() != ".exe");

                Process netCoreProcess = new Process();

                if (asDLL)
                {
                    netCoreProcess.StartInfo.FileName = "dotnet";
                    netCoreProcess.StartInfo.Arguments = m_ServiceHostFile.Name;
                }
                else
                    netCoreProcess.StartInfo.FileName = m_ServiceHostFile.Name;

                netCoreProcess.StartInfo.WorkingDirectory = m_ServiceHostFile.DirectoryName;
                // Both events lead to Process_Exited; StopProcess removes them first so a
                // deliberate stop is not reported as an unexpected exit.
                netCoreProcess.Exited += Process_Exited;
                netCoreProcess.Disposed += Process_Exited;

                // Added on every start; UnexpectedProcessExited removes it before throwing, so its
                // own exception does not re-enter the handler.
                AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

                if (m_RunAsConsoleHost)
                {
                    netCoreProcess.StartInfo.CreateNoWindow = false;
                    netCoreProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                }

                netCoreProcess.Start();

                ProgramTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Net.core process has STARTED");

                // The child is stored before the timer starts, because the first tick fires at 0
                // ms and would treat a null child as an exit.
                m_NetCoreService = netCoreProcess;
                m_Timer = new Timer(new TimerCallback(CheckProcesLifeCallback), null, 0, 1000);
            }
            catch
            {
                throw;
            }
            finally
            {
                ProgramTraceSource.Engine.Flush();
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread every second. It does nothing while another tick runs,
        /// after disposal or during a stop; otherwise it reports exit code 3 when the child is
        /// missing or has exited.
        /// </summary>
        private void CheckProcesLifeCallback(object state)
        {
            if (m_CheckProcesLifeCallbackRunning || m_Disposed || m_Stopping) return;
            m_CheckProcesLifeCallbackRunning = true;

            try
            {
                if (m_NetCoreService == null || m_NetCoreService.HasExited)
                    UnexpectedProcessExited("Net.core process exited (3) (check)", 3, null);
            }
            finally
            {
                m_CheckProcesLifeCallbackRunning = false;
            }
        }

        private void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            UnexpectedProcessExited("Net.core process exited (1) (UnhandledException)", 1, (e.ExceptionObject as Exception));
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            UnexpectedProcessExited("Net.core process exited (2) (event)", 2, null);
        }

        /// <summary>
        /// Codes 1, 2 and 3 tell apart the unhandled-exception, event and polling paths. As a
        /// console host the process exits with that code; as a service the method throws, and the
        /// exception escapes the callback thread unhandled, which ends the service process.
        /// </summary>
        private void UnexpectedProcessExited(string logMessage, int exitCode, Exception exception)
        {
            if (m_RunAsConsoleHost)
            {
                ProgramTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, logMessage);
                Environment.Exit(exitCode);
            }
            else
            {
                AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
                throw new Exception(string.Format("NetCoreService exited unexpectedly, exitCode={0}, message={1}, UnhandledException={2}", exitCode, logMessage, exception));
            }
        }

        /// <summary>
        /// Detaches the exit handlers, asks the child to end if it is still running, then clears
        /// m_NetCoreService so a later start begins fresh.
        /// </summary>
        private void StopProcess()
        {
            if (m_NetCoreService != null)
            {
                try
                {
                    ProgramTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Net.core process is going to stop");

                    m_NetCoreService.Exited -= Process_Exited;
                    m_NetCoreService.Disposed -= Process_Exited;

                    if (!m_NetCoreService.HasExited)
                    {
                        CrackingProcessCleanKill();
                    }
                    else
                        ProgramTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Net.core process not running");

                    ProgramTraceSource.Engine.TraceEvent(TraceEventType.Information, 0, "Net.core process has STOPPED");
                    m_NetCoreService = null;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    ProgramTraceSource.Engine.Flush();
                }
            }
            else
                ProgramTraceSource.Engine.TraceEvent(TraceEventType.Warning, 0, "Net.core process IS NULL");
        }


        /// <summary>
        /// Work moves to a new thread so OnStart returns at once; a child left from an earlier
        /// start is stopped before a new one is launched.
        /// </summary>
        protected override void OnStart(String[] args)
        {
            ProgramTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "Starting NetCoreServiceShell Service.");
            m_Running = false;
            m_Stopping = false;
            
            new Thread(new ParameterizedThreadStart((state) =>
            {
                bool fail = true;

                try
                {
                    if (m_NetCoreService != null && !m_NetCoreService.HasExited)
                        StopProcess();

                    StartProcess();

                    fail = false;
                    ProgramTraceSource.Engine.TraceEvent(TraceEventType.Start, 0, "NetCoreServiceShell Service started.");
                }
                catch (System.ServiceModel.AddressAccessDeniedException axe)
                {
                    ProgramTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "NetCoreServiceShell Service ERROR - the process must have rights for HTTP server communication: {0}", axe.ToString());
                }
                catch (Exception x)
                {
                    ProgramTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "NetCoreServiceShell Service ERROR: {0}", x);
                }
                finally
                {
                    // Set even on failure, so a waiting OnStop is released.
                    m_Running = true;
                    ProgramTraceSource.Engine.Flush();
                }

                // A failed start ends the service process with exit code -100 instead of leaving
                // it running without a child.
                if (fail)
                    Environment.Exit(-100);
            })).Start();
        }

        /// <summary>
        /// Only the first call acts. It waits up to ten seconds (10 × 1000 ms) for the start thread
        /// to finish, then stops the child on another thread and returns without waiting for it.
        /// </summary>
        protected override void OnStop()
        {
            if (!m_Stopping)
            {
                m_Stopping = true;

                try
                {
                    for (int i = 0; !m_Running && i < 10; i++)
                        Thread.Sleep(1000);

                    Thread thread =
                    new Thread(new ParameterizedThreadStart((state) =>
                    {
                        try
                        {
                            StopProcess();
                            ProgramTraceSource.Engine.TraceEvent(TraceEventType.Stop, 0, "NetCoreServiceShell Service STOPPED, exitCode=" + this.ExitCode);
                        }
                        catch (Exception x)
                        {
                            ProgramTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0, "NetCoreServiceShell Service ERROR: {0}", x);
                            ProgramTraceSource.Engine.Flush();
                        }
                        finally
                        {
                            m_Running = false;
                            ProgramTraceSource.Engine.Flush();
                        }
                    }));

                    thread.Start();
                }
                finally
                {
                    ProgramTraceSource.Engine.Flush();
                }
            }
        }


        protected override void Dispose(bool disposing)
        {
            // Repeated calls return at once; the flag is set after base.Dispose, and the poll
            // callback stops acting once it is set.
            if (m_Disposed) return;

            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
            m_Disposed = true;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Zalnofen.NetCoreServiceShell Service";
        }

        /// <summary>
        /// Asks the child to end as if Ctrl+C were pressed: as console host by focusing its window
        /// and sending the keystroke, as a service by attaching to its console and raising the
        /// Ctrl+C event.
        /// </summary>
        private void CrackingProcessCleanKill(int waitForExitTimeout = 5000)
        {
            if (m_NetCoreService != null)
            {
                if (m_RunAsConsoleHost)
                {
                    SetForegroundWindow(m_NetCoreService.MainWindowHandle);
                    SendKeys.SendWait("^c");
                }
                else
                {
                    if (AttachConsole((UInt32)m_NetCoreService.Id))
                    {
                        // Passing null with true makes this process ignore Ctrl+C, so the event
                        // raised on the shared console does not end the shell itself.
                        SetConsoleCtrlHandler(null, true);

                        // Process group 0 sends the event to every process attached to the current
                        // console, which now includes the child.
                        GenerateConsoleCtrlEvent(CtrlTypes.CTRL_C_EVENT, 0);

                        // One-shot timer: after waitForExitTimeout (5000 ms by default) it kills a
                        // child still running; period -1 means no repeat.
                        using (Timer timer = new Timer(dummy =>
                        {
                            if (!m_NetCoreService.HasExited)
                            {
                                m_NetCoreService.Kill();
                            }
                        }, null, waitForExitTimeout, -1))
                        {
                            // Blocks until the child exits from Ctrl+C or the kill; disposing the
                            // timer then cancels a kill not yet due.
                            m_NetCoreService.WaitForExit();
                        }

                        // Detaches from the child's console, then restores Ctrl+C handling,
                        // undoing the earlier calls in reverse order.
                        FreeConsole();

                        SetConsoleCtrlHandler(null, false);
                    }
                }
            }
        }

    }
}
