using System;

namespace RALROVO.SCADA.Shared.Data
{
	/// <summary>
	/// A structure containing the dynamic part of project statistics.
	/// </summary>
	public struct DynamicProjectStats
	{
		/// <summary>
		/// Last start time of the project's evaluation loop.
		/// </summary>
		public DateTime LastRun;

		/// <summary>
		/// Project evaluation loop's duration.
		/// </summary>
		public TimeSpan LastCycleDuration;

		/// <summary>
		/// Number of data points in the project having one or more properties being in the detected <see cref="ScadaErrors"/> error - also according to special conditions.
		/// </summary>
		public int ComErrorCount;

		/// <summary>
		/// Number of data points in the project with active alarms (special conditions do *not* apply).
		/// </summary>
		public int AlarmActiveCount;

		/// <summary>
		/// Number of data points in the project with acknowledged alarms (special conditions do *not* apply).
		/// </summary>
		public int AlarmAckCount;

		/// <summary>
		/// Number of data points in the project with alarm memories (special conditions do *not* apply).
		/// </summary>
		public int AlarmMemCount;

		/// <summary>
		/// Number of data points having a property with <see cref="ScadaErrors.EvalError"/>.
		/// </summary>
		public int DpEvaluationProblemCount;

		/// <summary>
		/// Number of data points whose output value has older act-time than specified.
		/// </summary>
		public int OutputValuePropertyOlderThanLimitTimeCount;

		/// <summary>
		/// Date and time of the most recent <see cref="DataPoint"/>'s data.
		/// </summary>
		public DateTime NewestActTime;
		/// <summary>
		/// Date and time of the oldest <see cref="DataPoint"/>'s data.
		/// </summary>
		public DateTime OldestActTime;

		/// <summary>
		/// A unique ID of the <see cref="DataPoint"/> that has the most recent data among all data points; can be <see cref="Guid.Empty"/> if <see cref="NewestActTime"/> is <c>default(DateTime)</c>.
		/// </summary>
		public Guid NewestDpId;
		/// <summary>
		/// A unique ID of the <see cref="DataPoint"/> that has the oldest data among all data points; can be <see cref="Guid.Empty"/> if <see cref="NewestActTime"/> is <c>default(DateTime)</c>.
		/// </summary>
		public Guid OldestDpId;
	}
}
