/*
 * Caches a two-way map between database project numbers and project Guids. One SemaphoreSlim
 * serializes every read and write, so async callers can await while holding it. Init loads known
 * pairs, GetOrAdd inserts a missing Guid through the caller's database callback, and Get resolves
 * a number back to its Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Engine
{
	public class Projects
	{
		public const ulong EmptyProjectId = 1;
		SemaphoreSlim m_SemaphoreSlim;
		Dictionary<ulong, Guid> m_ProjectsById;
		Dictionary<Guid, ulong> m_ProjectsByGuid;

		public Projects()
		{
			m_SemaphoreSlim = new SemaphoreSlim(1, 1);
			m_ProjectsById = new Dictionary<ulong, Guid>();
			m_ProjectsByGuid = new Dictionary<Guid, ulong>();
		}

		public async Task Init(List<Tuple<ulong, Guid>> projectList, CancellationToken cancellationToken)
		{
			await m_SemaphoreSlim.WaitAsync(cancellationToken);
			try
			{
				foreach (var ti in projectList)
				{
					m_ProjectsById.Add(ti.Item1, ti.Item2);
					m_ProjectsByGuid.Add(ti.Item2, ti.Item1);
				}
				return;
			}
			finally
			{
				m_SemaphoreSlim.Release();
			}
		}

		/// <summary>
		/// addToDb runs while the semaphore is held, so two callers with the same new Guid cannot
		/// both insert it.
		/// </summary>
		public async Task<ulong> GetOrAdd(Guid projectId, Func<Task<ulong>> addToDb, CancellationToken cancellationToken)
		{
			await m_SemaphoreSlim.WaitAsync(cancellationToken);
			try
			{
                ulong id;
				if (!m_ProjectsByGuid.TryGetValue(projectId, out id))
				{
					id = await addToDb();
					m_ProjectsById.Add(id, projectId);
					m_ProjectsByGuid.Add(projectId, id);
				}
				return id;
			}
			finally
			{
				m_SemaphoreSlim.Release();
			}
		}

		public async Task<Guid> Get(ulong id, CancellationToken cancellationToken)
		{
			// EmptyProjectId (1) is never looked up and throws just as an unknown id does.
			if (id != Projects.EmptyProjectId)
			{
				await m_SemaphoreSlim.WaitAsync(cancellationToken);
				try
				{
					Guid projectId;
					if (m_ProjectsById.TryGetValue(id, out projectId))
					{
						return projectId;
					}
				}
				finally
				{
					m_SemaphoreSlim.Release();
				}
			}
			throw new StructuredStorageServerException($"Project with database id={id} not found.");
		}
	}
}
