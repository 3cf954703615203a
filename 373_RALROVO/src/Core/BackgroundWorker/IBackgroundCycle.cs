/*
 * Contract for one cancellable asynchronous pass of background work.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.BackgroundWorker
{
	public interface IBackgroundCycle
	{
		Task ProcessCycleAsync(CancellationToken cancellationToken);
	}
}
