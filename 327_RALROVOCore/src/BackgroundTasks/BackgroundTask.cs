/*
 * Holds one cancellable asynchronous job: the delegate to run, its timeout and a generated id. It
 * also has settable slots for the running Task and its expiration time. The constructor fixes the
 * id, delegate and timeout, and leaves Task and Expiration for the caller to assign.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using RALROVO.Core.Persistence.Serialization;

using System.Xml;

namespace RALROVO.Core.BackgroundTasks
{
	public class BackgroundTask<T>
	{
		private readonly String m_Id;
		private readonly TimeSpan m_Timeout;
		private readonly Func<CancellationToken, Task<T>> m_TaskFunc;

		public String Id {
			get { return m_Id; }
		}

		public TimeSpan Timeout {
			get { return m_Timeout; }
		}

		public Func<CancellationToken, Task<T>> TaskFunc {
			get { return m_TaskFunc; }
		}

		public Task<T> Task { get; set; }

		public DateTime Expiration { get; set; }

		public BackgroundTask(Func<CancellationToken, Task<T>> taskFunc, TimeSpan timeout)
		{
			// The id is a new Guid rendered as text by XmlConvert, so every instance gets its own
			// value.
			m_Id = XmlConvert.ToString(Guid.NewGuid());
			m_TaskFunc = taskFunc;	
			m_Timeout = timeout;
		}
	}
}
