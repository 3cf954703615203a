/*
 * Project-scoped request listing the data point ids to fetch; the ProjectId check comes from
 * RequestWithProjectId.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "getProjectDataRequest")]
	public class GetProjectDataRequest : RequestWithProjectId
	{
		[DataMember(Name = "dpIds")]
		public Guid[] DpIds;
	}
}
