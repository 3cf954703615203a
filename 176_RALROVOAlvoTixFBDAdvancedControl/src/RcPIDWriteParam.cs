/*
 * Holds a destination string and two integers, RegCis and PidSet, as a plain settable data object
 * with no validation.
 */
namespace RALROVO.AlvoTix.FBDAdvancedControl
{
    public class RcPIDWriteParam
    {
        private string m_dest;
        private int m_reg_cis;
        private int m_pid_set;

        public string Dest
        {
            get { return m_dest; }
            set { m_dest = value; }
        }

        public int RegCis
        {
            get { return m_reg_cis; }
            set { m_reg_cis = value; }
        }

        public int PidSet
        {
            get { return m_pid_set; }
            set { m_pid_set = value; }
        }

        /// <summary>
        /// Assigns all three fields directly, and a null or empty dest is stored as given.
        /// </summary>
        public RcPIDWriteParam(string dest, int reg_cis, int pid_set)
        {
            m_dest = dest;
            m_reg_cis = reg_cis;
            m_pid_set = pid_set;
        }
    }
}
