/*
 * Wraps an optional project Guid. HasAnySubValue is ProjectId's own. Reduce returns a request
 * holding the reduced ProjectId when it has a sub-value, and NoValue otherwise.
 */
using System;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;
using RALROVO.Service.Shared.SerializationStj;

namespace RALROVO.SCADA.Shared
{
    public partial class GetAlarmSettingsRequest : IReducible<GetAlarmSettingsRequest>
    {
        public virtual NullableStruct<Guid> ProjectId {get; set;}

        public virtual bool HasAnySubValue => ProjectId.HasAnySubValue;

        public virtual NullableStruct<GetAlarmSettingsRequest> Reduce()
        {
            if (HasAnySubValue)
            {
                return new GetAlarmSettingsRequest
                {
                    ProjectId = this.ProjectId.Reduce()
                };
            }
            return NullableStruct<GetAlarmSettingsRequest>.NoValue;
        }
    }
}
