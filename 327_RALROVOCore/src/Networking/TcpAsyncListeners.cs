/*
 * Groups listeners of one type so they can be started together and stopped together.
 * StopAllListeners returns one task that completes when every listener's loop has ended.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking
{
	public class TcpAsyncListeners<T>
		where T : TcpAsyncListener
	{
		private readonly List<T> m_Listeners;

		public TcpAsyncListeners()
		{
			m_Listeners = new List<T>();
		}

		public void Add(T listener)
		{
			m_Listeners.Add(listener);
		}

		public void StartAllListeners()
		{
			m_Listeners.ForEach(i => i.Start());
		}

		public Task StopAllListeners()
		{
			List<Task> tasksToStop = new List<Task>();
			m_Listeners.ForEach(i => tasksToStop.Add(i.Stop()));

			return Task.WhenAll(tasksToStop);
		}
	}
}
