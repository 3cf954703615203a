/*
 * Project request that carries two delete flags, one for datax and one for datax alarms.
 */
using RALROVO.SCADA.Shared.Data;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "requestWithProjectIdAndDeletingDatax")]
    public class RequestWithProjectIdAndDeletingDatax : RequestWithProjectId
    {
        [DataMember(Name = "deleteDataX")]
        public bool DeleteDataX;

        [DataMember(Name = "deleteDataXAlarms")]
        public bool DeleteDataXAlarms;

        /// <summary>
        /// Each call copies both flags into a new DeleteDataxOptions, so later changes to the
        /// request's fields do not alter options already returned.
        /// </summary>
        public DeleteDataxOptions GetDeleteDataxOptions()
        {
            return new DeleteDataxOptions { deleteDataX = DeleteDataX, deleteDataXAlarms = DeleteDataXAlarms };
        }
    }
}
