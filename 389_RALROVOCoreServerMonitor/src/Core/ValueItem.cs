using System;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Base of all measurements. It holds the id, a boxed value, the unit and the UTC time of the
    /// last update.
    /// </summary>
    public class ValueItem
    {
        private string m_Id;

        private object m_Value;

        private string m_Unit;

        private DateTime m_LastTimeValueSet;

        public string Id
        {
            get
            {
                return m_Id;
            }
        }

        /// <summary>
        /// Setting the base value also stamps LastTimeValueSet. Subclasses that override Value with
        /// their own field do not stamp here; they call SetLastTimeValueSet from RateIt instead.
        /// </summary>
        public virtual object Value
        {
            get
            {
                return m_Value;
            }

            set
            {
                m_Value = value;
                SetLastTimeValueSet();
            }
        }

        public string Unit
        {
            get
            {
                return m_Unit;
            }

            set
            {
                m_Unit = value;
            }
        }

        public DateTime LastTimeValueSet
        {
            get
            {
                return m_LastTimeValueSet;
            }
        }

        protected void SetLastTimeValueSet()
        {
            m_LastTimeValueSet = DateTime.UtcNow;
        }

        /// <summary>
        /// Custom calculations, can be used day average, weekly trend etc
        /// </summary>
        /// <param name="id">Identifier</param>
        public ValueItem(string id) : this(id, string.Empty)
        {
        }

        /// <summary>
        /// Custom calculations, can be used day average, weekly trend etc
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItem(string id, string unit) : this(id, null, unit)
        {
        }

        /// <summary>
        /// Custom calculations, can be used day average, weekly trend etc
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="value">Value</param>
        public ValueItem(string id, double value) : this(id, value, string.Empty)
        {
        }

        /// <summary>
        /// Custom calculations, can be used day average, weekly trend etc
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItem(string id, double value, string unit) : this(id, (object)value, unit)
        {
        }

        private ValueItem(string id, object value, string unit)
        {
            m_Id = id;
            // Assigned through the virtual property, so a subclass override runs here, before the
            // subclass constructor body sets its own initial value.
            Value = value;
            m_Unit = unit;
        }
    }
}
