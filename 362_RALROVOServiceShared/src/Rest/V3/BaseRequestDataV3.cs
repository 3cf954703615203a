/*
 * Base types for V3 request payloads: an empty root, an abstract request carrying several project
 * ids, and an abstract request carrying one id, which the last class keeps in a public field.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Service.Shared.Rest.V3
{
	public class BaseRequestDataV3
	{
		public BaseRequestDataV3()
		{
		}
	}

	public abstract class ProjectIdsIncludedRequest : BaseRequestDataV3
	{
		public abstract List<Guid> GetProjectIdsFromData();
		/// <summary>
		/// Returns a request restricted to the given project ids, whose concrete type T must have a
		/// parameterless constructor.
		/// </summary>
		public abstract ProjectIdsIncludedRequest GetFilteredRequestByProject<T>(List<Guid> projectIds) where T: BaseRequestDataV3, new();
	}

	public abstract class ProjectIdIncludedRequest : BaseRequestDataV3
	{
		public abstract Guid GetProjectId();
	}

	public class BaseRequestV3DataWithProjectId: ProjectIdIncludedRequest
	{
		public Guid ProjectId;

		public override Guid GetProjectId()
		{
			return ProjectId;
		}
	}
}
