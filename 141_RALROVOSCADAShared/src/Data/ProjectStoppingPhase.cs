namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// Current state of the project stopping or freezing process.
	/// (First Datapoins' real-time evaluation is ended, then all Datapoints are stopped and finally the whole process "Stopping" is ended).
	/// </summary>
	public enum ProjectStoppingPhase
	{
		/// <summary>
		/// Project is being stopped - Evaluation is stopped.
		/// </summary>
        BeforeStoppingEvaluation,

		/// <summary>
		/// Project is being stopped - Evaluation stopped, data points being stopped.
		/// </summary>
        EvaluationStopped,

		/// <summary>
		/// Project is being stopped - datapoints are stopped.
		/// </summary>
		DataPointsFinished
	}
}
