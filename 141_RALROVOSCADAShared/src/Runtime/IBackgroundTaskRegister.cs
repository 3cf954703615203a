/*
 * Registers a task together with a text that describes it.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Asynchronity;

namespace RALROVO.SCADA.Shared.Runtime
{
	public struct BackgroundTaskItem
	{
		public Task Task;
		public string TaskDescription;
	}
	public interface IBackgroundTaskRegister
	{
		void Register(BackgroundTaskItem item);
	}
}
