using System;

namespace RALROVO.SharkPLC.ExecutableImage
{
	#region Task
	
	#region Enums

	/// <summary> Type of a task. </summary>
	public enum TaskType : byte
	{
		/// <summary> Free running tasks. </summary>
		Freewheeling,
		/// <summary> Cyclic tasks with configurable cycle time or frequency. </summary>
		Cyclic,
		/// <summary> Tasks with specific fire condition. (event-driven) </summary>
		Event,
	}

	/// <summary> Task category. </summary>
	[Flags]
	public enum TaskCategory
	{
		/// <summary> Normal operation </summary>
		NormalOperationTask = 0,

		/// <summary> Infrastructure error task </summary>
		InfrastructureError = 1 << 0,

		/// <summary> Built-in error task </summary>
		BuiltInError = 1 << 1,

		/// <summary> Execution error task </summary>
		ExecutionError = 1 << 2,

		/// <summary> the start-up, shutdown and suspend tasks 340's deploy check counts (one shutdown task;
		/// start-up and suspend refused "at the moment"); new values, the next free bits (no reader names them) </summary>
		Startup = 1 << 3,
		Shutdown = 1 << 4,
		Suspend = 1 << 5,
	}

	#endregion

	#endregion
}
