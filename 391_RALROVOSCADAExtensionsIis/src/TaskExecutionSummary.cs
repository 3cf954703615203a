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
			// Blocks until the task completes; Result is read only when the task succeeded,
			// otherwise it is left as the default value and the exception is kept.
			this.Result = task.ContinueWith(t => t.Status == TaskStatus.RanToCompletion ? t.Result : default(T),
				System.Threading.CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default).Result;
			this.Exception = task.Exception;
		}
	}
}
