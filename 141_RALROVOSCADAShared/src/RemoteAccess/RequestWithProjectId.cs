/*
 * Request scoped to a project; validation runs the base checks first, then reports Guid.Empty as a
 * missing ProjectId.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "requestWithProjectId")]
	public class RequestWithProjectId : RequestBase
	{
		[DataMember(Name = "projId")]
		public Guid ProjectId;

		public override void SimpleValidate(string path, SimpleValidator validator)
		{
			base.SimpleValidate(path, validator);
			if (ProjectId == Guid.Empty)
			{
				validator.Add("ProjectId cannot be empty.");
			}
		}
	}
}
