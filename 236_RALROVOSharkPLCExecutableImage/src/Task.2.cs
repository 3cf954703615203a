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
	}

	#endregion

	#endregion
}
