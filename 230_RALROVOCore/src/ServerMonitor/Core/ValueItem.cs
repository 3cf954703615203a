/*
 * Holds one named monitored value: an identifier fixed at construction, a value stored as an
 * object, and a unit string. Constructors without a unit set it to an empty string, and those
 * without a value leave it null.
 */
namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItem
    {
        private string m_Id;
        private object m_Value;
        private string m_Unit;

        public string Id
        {
            get { return m_Id; }
        }

        /// <summary>
        /// Virtual so that subclasses can compute the value on each read instead of returning the
        /// stored field.
        /// </summary>
        public virtual object Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        public string Unit
        {
            get { return m_Unit; }
            set { m_Unit = value; }
        }

        public ValueItem(string id)
        {
            m_Id = id;
            m_Unit = string.Empty;
        }

        public ValueItem(string id, string unit)
        {
            m_Id = id;
            m_Unit = unit;
        }

        public ValueItem(string id, double value)
        {
            m_Id = id;
            m_Value = value;
            m_Unit = string.Empty;
        }

        public ValueItem(string id, double value, string unit)
        {
            m_Id = id;
            m_Value = value;
            m_Unit = unit;
        }
    }
}
