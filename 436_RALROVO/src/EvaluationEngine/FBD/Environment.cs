using System;
using System.Runtime.CompilerServices;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.EvaluationEngine.FBD
{
    /// <summary>
    /// Execution environment.
    /// </summary>
    public class Environment
    {
        /// <summary>
        /// Time transformation tower.
        /// </summary>
        private TimeTransformations m_time_transformations;

        /// <summary>
        /// Current evaluation generation.
        /// </summary>
        private uint m_current_generation;

        /// <summary>
        /// Last enginge steps time.
        /// </summary>
        private double m_last_simulation_time;

        /// <summary>
        /// Current engine sequence time.
        /// </summary>
        private double m_current_simulation_time;

        /// <summary>
        /// Current delta_t of engine steps.
        /// </summary>
        private double m_simulation_delta_t;

        /// <summary>
        /// Current engine UTC time.
        /// </summary>
        private DateTime m_current_utc_time;

        /// <summary>
        /// Save request notifier.
        /// </summary>
        public event SetSaveRequestDelegate OnSaveRequest ;

        /// <summary>
        /// Time transformations access property.
        /// </summary>
        public TimeTransformations TimeTransformations
        {
            get { return m_time_transformations; }
        }
        
        /// <summary>
        /// Current generation access property
        /// </summary>
        public uint CurrentGeneration
        {
            // Unsigned, so incrementing past uint.MaxValue wraps to 0 in unchecked code.
            get { return m_current_generation; }
            set { m_current_generation = value; }
        }

        /// <summary>
        /// Last simulation step time
        /// </summary>
        public double LastSimulationStepTime
        {
            get { return m_last_simulation_time; }
            set 
            {
                m_last_simulation_time = value;
                // The delta is always current minus last, recomputed whichever of the two is set.
                // Example: current 10.5, last 10.0 gives 0.5.
                m_simulation_delta_t = m_current_simulation_time - m_last_simulation_time;
            }
        }

        /// <summary>
        /// Current simulation step time.
        /// </summary>
        public double CurrentSimulationTime
        {
            get { return m_current_simulation_time; }
            set 
            { 
                m_current_simulation_time = value;
                // Set current after last each step, or the delta is briefly computed against the
                // previous step's last time.
                m_simulation_delta_t = m_current_simulation_time - m_last_simulation_time;
            }
        }

        /// <summary>
        /// Delta t property.
        /// </summary>
        public double SimulationDeltaT
        {
            get { return m_simulation_delta_t; }
        }

        /// <summary>
        /// Current UTC time
        /// </summary>
        public DateTime CurrentUtcTime
        {
            get { return m_current_utc_time; }
            set { m_current_utc_time = value; }
        }

        /// <summary>
        /// Environment constructor
        /// </summary>
        public Environment( 
            TimeTransformations time_transformations,
            uint generation,
            double current_simulation_time,
            SetSaveRequestDelegate save_request)
        {
            m_time_transformations = time_transformations;
            if (m_time_transformations == null)
                m_time_transformations = TimeTransformations.CreateDefaultTransformation(2006, 2025);

            m_current_generation = generation;
            // Must be zeroed before setting CurrentSimulationTime, so the first delta equals the
            // start time itself.
            m_last_simulation_time = 0;
            // Uses the property, not the field, so the delta is computed at once.
            CurrentSimulationTime = current_simulation_time;
            m_current_utc_time = System.DateTime.UtcNow;

            // A null save_request adds nothing, and SetSaveRequest then does nothing.
            OnSaveRequest += save_request;
        }

        /// <summary>
        /// Request saving (after timeout).
        /// </summary>
        public void SetSaveRequest(TimeSpan save_delay)
        {
            if (OnSaveRequest != null)
                OnSaveRequest(save_delay);
        }
    } // end of Environment
}
