using System;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Extensions.Iis
{
	/// <summary>
	/// Captures a finished task's result and exception together.
	/// </summary>
	public struct TaskExecutionSummary<T>
	{
		public T Result;
		public Exception Exception;

		public TaskExecutionSummary(Task<T> task)
		{
			// Reading Result blocks until the task completes and rethrows a fault as
			// AggregateException, so the task must have succeeded.
			this.Result = task.Result;
			this.Exception = task.Exception;
		}
	}
}
