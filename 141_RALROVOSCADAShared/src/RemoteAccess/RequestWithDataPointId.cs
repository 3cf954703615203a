/*
 * Abstract request naming one data point inside a project; unlike ProjectId, DpId gets no
 * validation here.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "requestWithDataPointId")]
	public abstract class RequestWithDataPointId : RequestWithProjectId
	{
		[DataMember(Name = "dpId")]
		public Guid DpId;
	}
}
