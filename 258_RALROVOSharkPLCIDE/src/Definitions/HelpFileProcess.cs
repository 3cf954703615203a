/*
 * Opens compiled HTML help files, preferring the Windows hh.exe viewer and falling back to
 * WinForms Help when it is absent. A lazily created singleton tracks at most one viewer process,
 * closing the previous one before each launch and again in the finalizer. With ShowOnTop set, the
 * new viewer's main window is reparented under the IDE's main window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public class HelpFileProcess
    {
        private const string HH_FilePath = "%SystemRoot%\\hh.exe";

        [DllImport("User32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndParent);

        private System.Windows.Forms.Control m_ChmHelpParent;

        /// <summary>
        /// The hidden Control serves only as the parent for Help.ShowHelp in the fallback path.
        /// </summary>
        private HelpFileProcess() 
        {
            m_ChmHelpParent = new System.Windows.Forms.Control();
        }

        private static HelpFileProcess m_instance = null;

        /// <summary>
        /// Created on the first call and reused afterwards; the null check and the assignment are
        /// not synchronized.
        /// </summary>
        public static HelpFileProcess GetInstance() 
        {
            if (m_instance == null)
            {
                m_instance = new HelpFileProcess();
            }
            return m_instance;
        }

        private Process m_actualProcess = null;
        public Boolean ShowOnTop = false;

        /// <summary>
        /// Show help for an item
        /// </summary>
        /// <param name="helpFile">Help file to be shown</param>
        /// <param name="topic">Topic in the help file. Provide null if you want to see first topic in the help file. </param>
        public void ShowHelp(string helpFile, string topic) 
        {
            string hh = System.Environment.ExpandEnvironmentVariables(HH_FilePath);
            if (File.Exists(hh))
            {
                // hh.exe takes "file::topic". For example, file "C:\App\Help\plc_en.chm" with
                // topic "en\timer.htm" gives "C:\App\Help\plc_en.chm::en\timer.htm", while an
                // empty topic passes the file alone.
                var startInfo = new ProcessStartInfo(hh, helpFile + (String.IsNullOrEmpty(topic) ? "" : "::" + topic));
                startInfo.UseShellExecute = false;

                // Closing the previous viewer first means repeated help requests never leave more
                // than one tracked viewer.
                DisposeProcessIfExists();
                m_actualProcess = Process.Start(startInfo);
                if (ShowOnTop)
                {
                    // The 100 ms wait gives the viewer time to create its window; if
                    // MainWindowHandle is still zero, the window is left unparented.
                    System.Threading.Thread.Sleep(100);
                    IntPtr hWnd2 = m_actualProcess.MainWindowHandle;
                    if (hWnd2 != IntPtr.Zero)
                    {

                        IntPtr hWnd1 = Process.GetCurrentProcess().MainWindowHandle;
                        SetParent(hWnd2, hWnd1);
                    }
                }
            }
            else
            {
                // Without hh.exe the topic goes to HelpNavigator.Topic unchanged, including an
                // empty string.
                System.Windows.Forms.Help.ShowHelp(m_ChmHelpParent, helpFile, System.Windows.Forms.HelpNavigator.Topic, topic);
            }
        }

        public void ShowHelp(string helpFile)
        {
            ShowHelp(helpFile, "");
        }
        /// <summary>
        /// Asks a still-running viewer to close its main window, then releases the Process handle
        /// and clears the field so the next launch starts fresh.
        /// </summary>
        private void DisposeProcessIfExists()
        {
            if (m_actualProcess != null)
            {
                if (!m_actualProcess.HasExited)
                {
                    m_actualProcess.CloseMainWindow();
                }
                m_actualProcess.Close();
                m_actualProcess.Dispose();
                m_actualProcess = null;
            }
        }

        ~HelpFileProcess()
        {
            DisposeProcessIfExists();
        }


    }
}
