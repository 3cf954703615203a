namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Project's activation phase when just starting the "local" evaluation.
	/// </summary>
	public enum ProjectStartingPhase
	{
		/// <summary>
		/// No Datapoint has been started/initialized yet.
		/// </summary>
        BeforeDataPointsInitialization,

		/// <summary>
		/// All the Datapoints have been started/initialized, but not in new synchronous run yet - i.e. only during the <em>start</em> phase.
		/// </summary>
		DataPointsInitialized,

		/// <summary>
		/// Datapoint activation is in progress, but waiting/synchronization for finished activation of all Datapoints.
		/// </summary>
		DataPointsStarted,

		/// <summary>
		/// Evaluation of the project has just been started right now (and is running on in a new <see cref="System.Threading.Thread"/>). If gives evidence the project is up within few milliseconds because the project evaluation task has a *very* high priority.
		/// </summary>
		EvaluationStarted
	}
}
