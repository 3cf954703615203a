/*
 * Holds an optional project Guid and two optional bool flags, DeleteDataX and DeleteDataXAlarms.
 * HasAnySubValue is true if any of the three reports a sub-value. Reduce then rebuilds the request
 * from each reduced member, and otherwise returns NoValue. For example, a request with only
 * DeleteDataX set still reduces to an instance, which also carries the reduced ProjectId and
 * DeleteDataXAlarms.
 */
using System;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class ReloadProjectDataRequest : IReducible<ReloadProjectDataRequest>
    {
        public virtual NullableStruct<Guid> ProjectId {get; set;}

        public virtual NullableStruct<bool> DeleteDataX {get; set;}

        public virtual NullableStruct<bool> DeleteDataXAlarms {get; set;}

        public virtual bool HasAnySubValue => ProjectId.HasAnySubValue || DeleteDataX.HasAnySubValue || DeleteDataXAlarms.HasAnySubValue;

        public virtual NullableStruct<ReloadProjectDataRequest> Reduce()
        {
            if (HasAnySubValue)
            {
                return new ReloadProjectDataRequest
                {
                    ProjectId = this.ProjectId.Reduce(),
                    DeleteDataX = this.DeleteDataX.Reduce(),
                    DeleteDataXAlarms = this.DeleteDataXAlarms.Reduce()
                };
            }
            return NullableStruct<ReloadProjectDataRequest>.NoValue;
        }
    }
}
