/*
 * Describes one external program for the driver to run: executable path, arguments, working
 * directory, a WaitBeforeKill value and an Order number. Clone copies all five fields into a new
 * object, and ToString prints the order number before the path, so Order 2 with path run.exe reads
 * '2. run.exe'.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MPC
{
    public class MPCDriverProcess
    {
        /// <summary>
        /// A process built by the XML load keeps these values for every field its XML omits or that
        /// fails to parse as a number.
        /// </summary>
        public MPCDriverProcess()
        {            
            m_ExecutablePath = "Unknown path";
            m_ExecutableArguments = "";
            m_WaitBeforeKill = 30000;
            m_WorkingDirectory = "";
            m_Order = 1;
        }

        private string m_ExecutablePath;
        public string ExecutablePath
        {
            get { return m_ExecutablePath; }
            set { m_ExecutablePath = value; }
        }

        private string m_ExecutableArguments;
        public string ExecutableArguments
        {
            get { return m_ExecutableArguments; }
            set { m_ExecutableArguments = value; }
        }

        private string m_WorkingDirectory;
        public string WorkingDirectory
        {
            get { return m_WorkingDirectory; }
            set { m_WorkingDirectory = value; }
        }

        private int m_WaitBeforeKill;
        public int WaitBeforeKill
        {
            get { return m_WaitBeforeKill; }
            set { m_WaitBeforeKill = value; }
        }

        private int m_Order;
        public int Order
        {
            get { return m_Order; }
            set { m_Order = value; }
        }

        public MPCDriverProcess Clone()
        {
            MPCDriverProcess p = new MPCDriverProcess();
            p.ExecutablePath = m_ExecutablePath;
            p.ExecutableArguments = m_ExecutableArguments;
            p.WorkingDirectory = m_WorkingDirectory;
            p.WaitBeforeKill = m_WaitBeforeKill;
            p.Order = m_Order;
            return p;
        }

        public override string ToString()
        {
            return string.Format("{0}. {1}", m_Order, m_ExecutablePath);
        }
    }
}
