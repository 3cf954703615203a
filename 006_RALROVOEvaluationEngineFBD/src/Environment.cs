using System;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.EvaluationEngine.FBD
{
    /// <summary>
    /// Describes the environment for a function block evaluation.
    /// </summary>
    public class Environment
    {
        /// <summary>
        /// The time transformations for converting between various time zones.
        /// </summary>
        private TimeTransformations m_time_transformations;

        /// <summary>
        /// The current generation, used by the SCADA control.
        /// </summary>
        private uint m_current_generation;

        /// <summary>
        /// The local simulation time in seconds since system start.
        /// </summary>
        private double m_last_simulation_time;

        /// <summary>
        /// The current simulation time in seconds since system start.
        /// </summary>
        private double m_current_simulation_time;

        /// <summary>
        /// The delta time between the current and the last simulation time in seconds.
        /// </summary>
        private double m_simulation_delta_t;

        /// <summary>
        /// The current UTC time.
        /// </summary>
        private DateTime m_current_utc_time;

        /// <summary>
        /// Occurs when a save request must be set.
        /// </summary>
        public event SetSaveRequestDelegate OnSaveRequest;

        /// <summary>
        /// Gets the time transformation information for time zone compensation.
        /// </summary>
        /// <value>The time transformation.</value>
        public TimeTransformations TimeTransformations => m_time_transformations;

        /// <summary>
        /// Gets or sets the current generation.
        /// </summary>
        /// <value>The current generation.</value>
        public uint CurrentGeneration
        {
            get => m_current_generation;
            set => m_current_generation = value;
        }

        /// <summary>
        /// Gets the last simulation step time.
        /// </summary>
        /// <value>The last simulation step time.</value>
        public double LastSimulationStepTime => m_last_simulation_time;

        /// <summary>
        /// Sets the new simulation step.
        /// </summary>
        public void UpdateSimulationTime(double newTime)
        {
            // newTime and the last time are in seconds since system start.
            m_simulation_delta_t = newTime - m_last_simulation_time;
            // Steps that go backwards, are close to zero, or jump by more than 100 s are replaced
            // by a fixed 0.1 s step. For example, last=10 and new=250 gives current=current+0.1.
            if (m_simulation_delta_t < 0.00000001
				|| m_simulation_delta_t > 100 // restart situation blocks CPU for 5 and more seconds in GDF loading, so extend to 100 seconds
               )
            {
                m_simulation_delta_t = 0.1;
                // Clamped steps advance by the substitute delta and do not jump to newTime, so the
                // simulation time never goes backwards.
                m_current_simulation_time += m_simulation_delta_t;
            }
            else
            {
                m_current_simulation_time = newTime;
            }
            // The next delta is measured from the raw newTime, so the simulation time resyncs.
            m_last_simulation_time = newTime;
        }

        /// <summary>
        /// Gets the current simulation time.
        /// </summary>
        /// <value>The current simulation step time.</value>
        public double CurrentSimulationTime => m_current_simulation_time;

        /// <summary>
        /// Gets the evaluation delta T in seconds (this is
        /// the difference between the last simulation time
        /// and the current simulation time).
        /// </summary>
        public double SimulationDeltaT => m_simulation_delta_t;

        /// <summary>
        /// Gets or sets the current UTC time.
        /// </summary>
        /// <value>The current UTC time.</value>
        public DateTime CurrentUtcTime
        {
            get => m_current_utc_time;
            set => m_current_utc_time = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <param name="time_transformations">The time transformations.</param>
        /// <param name="generation">The generation.</param>
        /// <param name="current_simulation_time">The last simulation step time.</param>
        /// <param name="save_request">Save request event delegate.</param>
        public Environment(TimeTransformations time_transformations, uint generation, double current_simulation_time, SetSaveRequestDelegate save_request)
        {
            m_time_transformations = time_transformations;
            // The year window runs from last year (but no earlier than 2006) to 40 years ahead. In
            // 2030, for example, that is 2029 to 2070.
            if (m_time_transformations == null)
            {
                // default value for first calculations... is checked in EE
                m_time_transformations = TimeTransformations.CreateDefaultTransformation(
                    Math.Max(2006, DateTime.UtcNow.Year - 1), DateTime.UtcNow.Year + 40);
            }
            else
            {
                TimeTransformations tt = TimeTransformations.CheckAndProlongTransformation(m_time_transformations,
                    Math.Max(2006, DateTime.UtcNow.Year - 1), DateTime.UtcNow.Year + 40, true);
                m_time_transformations = tt;
            }
            m_current_generation = generation;
			// Starting the last time at 0 means the first update measures from zero. A large first
			// newTime then falls into the 0.1 s clamp.
			m_last_simulation_time = 0;
            m_current_simulation_time = current_simulation_time;
            m_simulation_delta_t = 0;
            m_current_utc_time = DateTime.UtcNow;
            
            // Adding a null delegate leaves the event without subscribers, and SetSaveRequest then
            // does nothing.
            OnSaveRequest += save_request;
        }


		/// <summary>
		/// Signals a strongly related save request to all participating writers.
		/// Unlinke <see cref="M:Environment.ApplicationData.SetStorageChangedRequest"/>,
		/// the save is not restricted by the model's last save time, but by
		/// the <paramref name="save_delay"/> value.
		/// The strength of 'strongly related' is specific to the meaning of
		/// the writer(graph, funch, function).
		/// </summary>
		public void SetSaveRequest(TimeSpan save_delay)
		{
			if (OnSaveRequest != null) OnSaveRequest(save_delay);
		}
	}
}
