/*
 * Keeps a two-way in-memory map between project database ids and project Guids, and serializes
 * every async caller through a single-slot SemaphoreSlim. AddMultiple bulk-fills both
 * dictionaries, as LoadProjectsAsync does at startup. GetOrAdd resolves a Guid and runs a
 * caller-supplied insert only when the Guid is missing. Get resolves the reverse direction.
 */
using RALROVO.StructuredStorage.Shared;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.StructuredStorage.Engine
{
	#region internal class Projects

	/// <summary>
	/// Provides project id by project Guid, thread safety.
	/// </summary>
	internal class Projects
	{
		private SemaphoreSlim m_SemaphoreSlim;
		private Dictionary<ulong, Guid> m_ProjectsById;
		private Dictionary<Guid, ulong> m_ProjectsByGuid;

		#region Constructor

		public Projects()
		{
			// Initial and maximum count of 1, so the semaphore works as an async mutex over both
			// dictionaries.
			m_SemaphoreSlim = new SemaphoreSlim(1, 1);
			m_ProjectsById = new Dictionary<ulong, Guid>();
			m_ProjectsByGuid = new Dictionary<Guid, ulong>();
		}

		#endregion

		internal async Task AddMultiple(List<Tuple<ulong, Guid>> projectList, CancellationToken cancellationToken)
		{
			await m_SemaphoreSlim.WaitAsync(cancellationToken);
			try
			{
				foreach(var projectItem in projectList)
				{
					// Dictionary.Add throws on a duplicate id or Guid, and pairs added before the
					// failing one stay in the maps.
					m_ProjectsById.Add(projectItem.Item1, projectItem.Item2);
					m_ProjectsByGuid.Add(projectItem.Item2, projectItem.Item1);
				}
			}
			finally
			{
				m_SemaphoreSlim.Release();
			}
		}

		internal async Task<ulong> GetOrAdd(Guid projectId, Func<Task<ulong>> addToDb, CancellationToken cancellationToken)
		{
			await m_SemaphoreSlim.WaitAsync(cancellationToken);
			try
			{
				if(!m_ProjectsByGuid.TryGetValue(projectId, out var dbId))
				{
					// addToDb runs while the semaphore is held, so two concurrent callers with the
					// same new Guid cannot both insert; the second finds the first one's entry.
					dbId = await addToDb();
					m_ProjectsById.Add(dbId, projectId);
					m_ProjectsByGuid.Add(projectId, dbId);
				}
				return dbId;
			}
			finally
			{
				m_SemaphoreSlim.Release();
			}
		}

		internal async Task<Guid> Get(ulong id, CancellationToken cancellationToken)
		{
			await m_SemaphoreSlim.WaitAsync(cancellationToken);
			try
			{
				if(m_ProjectsById.TryGetValue(id, out var projectId))
				{
					return projectId;
				}
				throw new StructuredStorageServerException($"Project with database id={id} not found.");
			}
			finally
			{
				m_SemaphoreSlim.Release();
			}
		}

	}

	#endregion

}
