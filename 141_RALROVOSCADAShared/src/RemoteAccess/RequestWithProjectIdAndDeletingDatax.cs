/*
 * Project request with two deletion flags, which GetDeleteDataxOptions copies into a new
 * DeleteDataxOptions on each call, so changing the result does not change the request.
 */
using System.Runtime.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
	[DataContract(Name = "requestWithProjectIdAndDeletingDatax")]
	public class RequestWithProjectIdAndDeletingDatax : RequestWithProjectId
	{
		[DataMember(Name = "deleteDataX")]
		public bool DeleteDataX;

		[DataMember(Name = "deleteDataXAlarms")]
		public bool DeleteDataXAlarms;

		public DeleteDataxOptions GetDeleteDataxOptions()
		{
			return new DeleteDataxOptions
			{
				deleteDataX = DeleteDataX,
				deleteDataXAlarms = DeleteDataXAlarms
			};
		}
	}
}
