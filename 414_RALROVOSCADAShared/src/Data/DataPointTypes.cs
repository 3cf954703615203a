using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Control;
using RALROVO.Core.Collections.Groups;
using RALROVO.Core.Extensibility;
using System;

namespace RALROVO.SCADA.Shared.Data
{
	#region enums, struct

	/// <summary>
	/// Current blocks on a data point; flags combine, e.g. 0x3 is both permanent blocks.
	/// </summary>
	[Flags]
	public enum BlockState
	{
		NoBlock = 0,
		PermanentFunctionBlock = 0x1,
		PermanentAlarmBlock = 0x2,
		ConditionalFunctionBlock = 0x4,
		ConditionalAlarmBlock = 0x8,
		// the server's (292) full and memory blocks, which stop the core's run: no block
		// configuration sets them
		FullBlock = 0x10,
		MemoryBlock = 0x20,
	}

	[Flags]
	public enum BlockConfiguration
	{
		NoBlocks = 0,
		PermanentFunctionBlock = 0x1,
		PermanentAlarmBlock = 0x2,
		ConditionalFunctionBlock = 0x4,
		ConditionalAlarmBlock = 0x8,
	}

	[Flags]
	public enum BlockRestrictions
	{
		NoBlocksAllowed = 0,
		PermanentFunctionBlockAllowed = 0x1,
		PermanentAlarmBlockAllowed = 0x2,
		ConditionalFunctionBlockAllowed = 0x4,
		ConditionalAlarmBlockAllowed = 0x8,
		AllBlocksAllowed = PermanentFunctionBlockAllowed | PermanentAlarmBlockAllowed | ConditionalFunctionBlockAllowed | ConditionalAlarmBlockAllowed
	}

	public enum ConditionOperation
	{
		And = 0,
		Or = 1,
	}

	[Flags]
	public enum PropertyTypeSelector
	{
		Value = 0x1,
		Action = 0x2,
		/// <summary>
		/// Both is Value | Action, so test bits rather than comparing for equality.
		/// </summary>
		Both = 0x3,
	}

	public struct DeleteDataxOptions
	{
		public bool deleteDataX;
		public bool deleteDataXAlarms;
	}

	public struct LoadDataxOptions
	{
		public bool loadProps;
		public bool loadAlarms;
	}


	/// <summary>
	/// Bitmask
	/// 0		OK 
	/// 1		Active
	/// 2		Acknowledged
	/// 4		Standing in the memory
	/// </summary>
	[Flags]
	public enum AlarmState
	{
		/// <summary>
		/// Ok is zero, so test it by equality; HasFlag(Ok) is always true.
		/// </summary>
		Ok = 0x00,
		Active = 0x01,
		Acknowledged = 0x02,
		/// <summary>
		/// Flags combine: 0x03 is active and acknowledged, 0x06 is acknowledged and still in
		/// memory.
		/// </summary>
		Memory = 0x04
	}

	public enum AlarmOperation
	{
		Nothing = 0,
		Acknowledge = 1,
		Reset = 2
	}

	public struct ProjectStatRecord
	{
		/// <summary>
		/// Fields marked volatile can be read across threads; the nullable DateTime and struct
		/// fields are not volatile and can tear while written.
		/// </summary>
		public volatile ProjectStatus Status;
		public volatile RunCommand RunCommand;
		public volatile int DpCount;
		public DateTime? PropertiesLastChange;
		public DateTime? PropertiesLoadedAt;
		public volatile PropertiesStatus PropertiesStatus;
		public DateTime? DataLoadedAt;
		public volatile ProjectDataStatus DataStatus;
		/// <summary>
		/// Copied by value, so a read gives a snapshot of all counters at once.
		/// </summary>
		public DynamicProjectStats DynamicStats;
	}

	public struct DynamicProjectStats
	{
		/// <summary> Time of the last evaluation of the project. </summary>
		public DateTime LastRun;
		/// <summary> Duration of the evaluation, i.e. to the time when the project finished evaluation. </summary>
		public TimeSpan LastCycleDuration;
		/// <summary> Estimated count of how many datapoints were in communication error state or 0 if comm error was not estimated this cycle. </summary>
		public int ComErrorCount;
		/// <summary> Count of all datapoints actually in actv alarm state. </summary>
		public int AlarmActiveCount;
		/// <summary> Count of all datapoints actually in ackd alarm state. </summary>
		public int AlarmAckCount;
		/// <summary> Count of all datapoints actually in memorized alarm state. </summary>
		public int AlarmMemCount;
		/// <summary> Count of datapoints that ever in its evaluation got some error. For example communication or cyclic value changed too often. </summary>
		public int DpEvaluationProblemCount;
		/// <summary> Count of datapoints that have outputValueProperty that is older than the limit time. </summary>
		public int OutputValuePropertyOlderThanLimitTimeCount;
		/// <summary> Actual time of the newest value in this project. </summary>
		public DateTime NewestActTime;
		/// <summary> Actual time of the oldest value in this project. </summary>
		public DateTime OldestActTime;
		/// <summary> Datapoint id with the newest value in this project. </summary>
		public Guid NewestDpId;
		/// <summary> Datapoint id with the oldest value in this project. </summary>
		public Guid OldestDpId;
		/// <summary> Count of datapoints that have the script evaluating status in connected plugin that has any other status then "good". </summary>
		public int FailedScriptsCount;
		/// <summary> Datapoint id with the first script evaluation problem. </summary>
		public Guid FirstFailedScriptDpId;
		/// <summary> Datapoint id with the first evaluation problem. </summary>
		public Guid FirstEvalProblemDpId;
	}

	[Flags]
	public enum ProjectStatus
	{
		/// <summary>
		/// Stopped is zero; the run bit and the transient and health bits combine, e.g. 0x4401 is
		/// running, accepting data, with a warning.
		/// </summary>
		Stopped = 0,
		LocalRun = 0x1,
		Starting = 0x100,
		Stopping = 0x200,
		AcceptingNewData = 0x400,
		Warning = 0x4000,
		Error = 0x8000,
		// flag bits masked off by ProjectStats (a project that went fatal / whose start failed)
		Fatal = 0x10000,
		StartFailed = 0x20000,
		// the server's (292) message-CPU accept mode and history lists: flags nothing sets yet
		AcceptNewDataMode_MessageCpuBase = 0x40000,
		HistoryListsConfigured = 0x80000
	}

	public enum ProjectDataStatus
	{
		/// <summary>
		/// -1 marks a status not yet determined, apart from NotLoadedYet.
		/// </summary>
		Unknown = -1,
		NotLoadedYet = 0,
		LoadedOk = 1,
		FileNotFound = 2,
		BadFileFormat = 3,
		ConflictedMerge = 4,
		// the data of a project could not be loaded (server 292)
		Error = 5
	}

	public enum PropertiesStatus
	{
		Unknown = -1,
		LoadedOk = 0,
		ReloadFailed = 1,
	}

	public enum ProjectChangeType
	{
		NewProjectLoaded = 0,
		ProjectUnloaded = 1,
		ReloadedProjectProperties = 2,
		ReloadedProjectData = 3,
		// the plug-ins' names (263 alarm server, 234 schemas) for the same changes
		Create = NewProjectLoaded,
		Delete = ProjectUnloaded,
		Reload = ReloadedProjectData,
		ChangeProjectData = ReloadedProjectProperties,
		ChangeModuleData = ReloadedProjectData
	}

	public enum ProjectStartingPhase
	{
		BeforeDataPointsInitialization = 0,
		DataPointsInitialized = 1,
		DataPointsStarted = 2,
		EvaluationStarted = 3,
		// the server's (292) phases, in the order its project start runs them: the start request
		// (a phase of its own, no plug-in acts on it), then 414's phases under its names
		StartRequested = 4,
		Start_DataPoints_DataxFiles_Setup_And_Alarms = BeforeDataPointsInitialization,
		Start_Prepare_DataPoint_Evaluation_Timer_Setup_Behavior_Facility = DataPointsInitialized,
		Start_CorePlugins_PropertyPlugins_SystemModules_Setup_And_Starting_Tasks = DataPointsStarted,
		Start_CorePlugins_PropertyPlugins_SystemModules_Enabling_Timer_Of_Evaluation = EvaluationStarted,
		// the plug-ins' names for the phases they act in: engines are prepared before the points
		// initialize, drivers run once the points hold their values, the rest starts with them
		BeforeProjectStarted = BeforeDataPointsInitialization,
		StartAllServices = DataPointsInitialized,
		PostDataPointValues = DataPointsInitialized,
		ProjectStarted = DataPointsStarted,
		AfterProjectStarted = EvaluationStarted,
		StartAfterEnvironment = EvaluationStarted
	}

	public enum ProjectStoppingPhase
	{
		BeforeStoppingEvaluation = 0,
		EvaluationStopped = 1,
		DataPointsFinished = 2,
		// the server's (292) phases, in the order its project stop runs them: the stop request (a
		// phase of its own), then 414's phases under its names
		StopRequested = 3,
		Stop_Evaluation_Timer_And_Alarms = BeforeStoppingEvaluation,
		Stop_CorePlugins_Stopping_Tasks = EvaluationStopped,
		Stop_Behavior_Facility_DP_Evaluation_Variables = DataPointsFinished,
		// the plug-ins' names: they prepare to stop before the evaluation stops and stop their
		// engines and drivers once the points are finished
		BeforeProjectStopped = BeforeStoppingEvaluation,
		BeforeStopAllServices = BeforeStoppingEvaluation,
		BeforeModuleStopping = BeforeStoppingEvaluation,
		ProjectStopped = DataPointsFinished,
		AfterProjectStopped = DataPointsFinished,
		StopAllServices = DataPointsFinished,
		StopAndFinishProject = DataPointsFinished
	}

	[Flags]
	public enum RunCommand
	{
		Stop = 0,
		LocalStart = 1,
		// The steps of a start the plug-ins test; a project start (StartProject) carries
		// them all. Stop and LocalStart are written by name (project behaviours), so the plug-ins'
		// Run/RunRuntime are LocalStart at their callers (136's alarm server tests bit 1 where its
		// newer copy 263 tests Run).
		Init = 0x2,
		Load = 0x4,
		Start = 0x8,
		ProcessData = 0x10,
		ProcessVariables = 0x20,
		Continue = 0x40,
		DataPointType_ScadaServer = 0x80,
		RunStart = LocalStart | Start,
		StartProject = LocalStart | Init | Load | Start | ProcessData | ProcessVariables | Continue | DataPointType_ScadaServer,
		StartFullInit = StartProject,
		// the server's (292) restart after a data upload: a bit of its own (the project runtime
		// starts on LocalStart only)
		ScheduledUTC = 0x100
	}


	[Flags]
	public enum ValuePropertyQuality : int
	{
		/// <summary>
		/// Unknown is zero, so it cannot be tested with HasFlag.
		/// </summary>
		Unknown = 0,
		Good = 1,
		Bad = 2,
		CommError = 4, // Is meant to indicated temporary problem with communication.
	}

	public enum TagValueType
	{
		Bool = 0,
		String = 1,
		Number = 2,
		NotSpecified = 3,
	}

	#endregion


	#region AlarmStatus class

	public delegate void AlarmStatusChangedDelegate(DataPoint dp, AlarmStatus alarmStatus);

	#endregion


	#region BlockStatus class

	public delegate void BlockStatusChangedDelegate(BlockStatus blockStatus);

	#endregion

	#region DPActionProperty class

	public delegate bool ActionExecutedDelegate(DPActionProperty action, object parameter);

	#endregion

	#region data points filter / register

	/// <summary>
	/// Extend this interface if you want your interface to be used as a filter in IDataFilterProvider.
	/// </summary>
	public interface IDataFilter
	{
		/// <summary>
		/// A data point may yield several results, each tied to the reference id given to
		/// CreateFilter.
		/// </summary>
		ISuitabilityResult[] IsSuitable(DataPoint dp);
	}

	public interface ISuitabilityResult
	{
		int? ReferenceId { get; }
	}

	public interface IDataFilterProvider
	{
		IDataFilter CreateFilter(DataFilterParameter parameter, int? referenceId);
	}

	public interface IDataFilterRegister
	{
		/// <summary>Adds new provider of filter for specified descriptor.</summary>
		void Add(DataFilterDescriptor descriptor, IDataFilterProvider provider);
	}

	#endregion

	#region delayed actions manager / register

	public interface IActionsRegister {
		/// <summary>
		/// The bool reports whether the action was accepted for the data point.
		/// </summary>
		bool AddAction(System.Action action, DataPoint dp);
	}

	public interface IPendingActionManager
	{
		/// <summary>
		/// Takes the current UTC time so callers decide the clock.
		/// </summary>
		bool StillActive(DateTime utcNow, string actionName);
	}

	#endregion

	public delegate void OnDPPropertyChangedEventHandler(DPProperty property);
}
